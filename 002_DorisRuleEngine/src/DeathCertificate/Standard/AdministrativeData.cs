/*
 * Stores a sex code plus date and age strings. ParseSex and GetSexCode turn text or numbers into
 * the sex codes 1, 2 and 9, and GetSexString reads the code back as a word. GetComputedAge prefers
 * the interval between the birth and death dates; otherwise it falls back on EstimatedAge as
 * normalised by ParseAge.
 */
using Expressions.DurationNS;
using System;
using Newtonsoft.Json;
using DorisRuleEngine.DeathCertificate.Standard;

namespace DorisRuleEngine.DeathCertificate.Standard
{
    [Serializable]
    public class AdministrativeData
    {
        [JsonProperty("Sex", NullValueHandling = NullValueHandling.Ignore)]
        public int? Sex { get; set; }

        [JsonProperty("DateDeath", NullValueHandling = NullValueHandling.Ignore)]
        public string DateDeath { get; set; }

        [JsonProperty("DateBirth", NullValueHandling = NullValueHandling.Ignore)]
        public string DateBirth { get; set; }

        [JsonProperty("EstimatedAge", NullValueHandling = NullValueHandling.Ignore)]
        public string EstimatedAge { get; set; }

        /// <summary>
        /// Both dates must be non-empty and accepted by Duration.IsValidInterval; otherwise the
        /// estimated age is used, so "45" becomes "P45Y" before the Duration is built.
        /// </summary>
        public Duration GetComputedAge()
        {
            if (DateBirth != null && DateBirth != "" && DateDeath != null && DateDeath != "" 
                && Duration.IsValidInterval(DateBirth, DateDeath))
                return new Duration(Duration.GetInterval(DateBirth, DateDeath));
            else
                return new Duration(ParseAge(EstimatedAge));
        }
        
        public AdministrativeData()
        {
            Sex = null;
            DateDeath = "";
            DateBirth = "";
            EstimatedAge = "";
        }

        public AdministrativeData(AdministrativeData copy){
            
            // A null source leaves all properties null, unlike the parameterless constructor,
            // which sets the strings to "".
            if (copy == null) return;

            this.Sex = copy.Sex;
            this.DateDeath = copy.DateDeath;
            this.DateBirth = copy.DateBirth;
            this.EstimatedAge = copy.EstimatedAge;
        }

        /// <summary>
        /// Only null, 1, 2 and 9 pass; values such as 0 or 3 fail.
        /// </summary>
        public static bool IsValidSexCode(int? sex)
        {
            if (!sex.HasValue) return true;
            if (sex == 1) return true;
            if (sex == 2) return true;
            if (sex == 9) return true;
            return false;
        }

        public static int? GetSexCode(string sex)
        {
            if (sex == null) return null;
            switch (sex.Trim().ToLower())
            {
                case "male": return 1;
                case "female": return 2;
                case "unknown": return 9;
                case "m": return 1;
                case "f": return 2;
                case "u": return 9;
                // Any other text must be an integer: Int32.Parse throws on "x", whereas ParseSex
                // returns null for it.
                default: return Int32.Parse(sex.Trim().ToLower());
            }
        }

        /// <summary>
        /// A string of two or more characters starting with P or p is returned unchanged, and a
        /// plain integer such as "7" becomes "P7Y". Anything else, including "", is returned as is.
        /// </summary>
        public static string ParseAge(string obj)
        {
            if (obj == null) return null;
            else if (obj.Length >= 2 && char.ToLower(obj[0]) == 'p') return obj;
            else if (int.TryParse(obj, out int result)) return "P" + result.ToString() + "Y";
            else return obj;
        }
        /// <summary>
        /// Words and letters are matched case-insensitively after trimming. Numeric strings, boxed
        /// ints and enums come back as numbers and are not checked against 1, 2 and 9. Anything
        /// else, including null, gives null.
        /// </summary>
        public static int? ParseSex(object obj)
        {
            if (obj is string parsedString)
            {
                parsedString = parsedString.Trim();
                if (parsedString.ToLower() == "male" || parsedString.ToLower() == "female" || parsedString.ToLower() == "unknown" ||
                    parsedString.ToLower() == "m" || parsedString.ToLower() == "f" || parsedString.ToLower() == "u")
                {
                    return GetSexCode(parsedString);
                }
                else if (int.TryParse(parsedString, out int parsedInt)) return parsedInt;
            }
            else if (obj is int parsedInt) return parsedInt;
            else if (obj is Enum) return (int?)obj;
            return null;
        }

        public string GetSexString()
        {
            switch (this.Sex)
            {
                case 1: return "Male"; 
                case 2: return "Female"; 
                case 9: return "Unknown"; 
                default: return "Not stated";
            }
        }
        public override string ToString()
        {
            string result = "Admininstrative Data: \r\n";
            result += "\tSex: " + GetSexString();
            // Reads EstimatedAge directly rather than GetComputedAge, and adds the age only when
            // its Years is above zero.
            Duration age = new Duration(EstimatedAge);
            if (age.Years > 0)
            {
                result += "\tAge: " + age.ToString();
            }
            return result;
        }
    }
}
