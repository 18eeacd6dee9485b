/*
 * Holds a person's sex, date and age fields as read from JSON, and turns loosely typed sex and age
 * inputs into normalized values. The raw sex number uses the JSON key "Sex" and is stored in
 * SexOriginal. The enum Sex and the Duration Age are excluded from JSON, so deserialization leaves
 * them at their constructor values. GetSexCode(int?), IsValidSexCode and ParseSex accept the same
 * three codes: 1, 2 and 9.
 */
using Newtonsoft.Json;
using System;

namespace DorisRuleEngine
{
    [Serializable]
    public class AdministrativeData
    {
        public enum SexCode
        {
            Male = 1,
            Female = 2,
            Unknown = 9
        }

        [JsonProperty("Sex", NullValueHandling = NullValueHandling.Ignore)]
        public int? SexOriginal { get; set; }
        [JsonProperty("DateDeath", NullValueHandling = NullValueHandling.Ignore)]
        public string DateDeath { get; set; }
        [JsonProperty("DateBirth", NullValueHandling = NullValueHandling.Ignore)]
        public string DateBirth { get; set; }
        [JsonIgnore()]
        public Duration Age { get; set; }
        [JsonProperty("EstimatedAge", NullValueHandling = NullValueHandling.Ignore)]
        public string EstimatedAge { get; set; }
        [JsonIgnore()]
        public SexCode? Sex { get; set; }

        /// <summary>
        /// Strings start empty rather than null, so NullValueHandling.Ignore still writes them,
        /// while the unset SexOriginal is omitted.
        /// </summary>
        public AdministrativeData()
        {
            Sex = null;
            DateDeath = "";
            DateBirth = "";
            EstimatedAge = "";
            Age = new Duration();
        }

        public AdministrativeData(AdministrativeData copy)
        {
            // A null source leaves every property at its type default, including a null Age,
            // unlike the parameterless constructor.
            if (copy is null)
            {
                return;
            }
            Sex = copy.Sex;
            SexOriginal = copy.SexOriginal;
            DateDeath = copy.DateDeath;
            DateBirth = copy.DateBirth;
            EstimatedAge = copy.EstimatedAge;
            Age = new Duration(copy.Age);
        }

        /// <summary>
        /// Null and any number other than 1, 2 or 9 both yield null, so a missing code and an
        /// unknown number look alike here.
        /// </summary>
        public static SexCode? GetSexCode(int? sex)
        {
            if (sex is null)
            {
                return null;
            }
            else
            {
                switch (sex)
                {
                    case 1:
                        return SexCode.Male;

                    case 2:
                        return SexCode.Female;

                    case 9:
                        return SexCode.Unknown;
                }
            }
            return null;
        }

        /// <summary>
        /// Null counts as valid; among actual numbers only 1, 2 and 9 pass.
        /// </summary>
        public static bool IsValidSexCode(int? sex)
        {
            if (sex is null)
            {
                return true;
            }
            else
            {
                switch (sex)
                {
                    case 1:
                        return true;

                    case 2:
                        return true;

                    case 9:
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matching is case-insensitive and accepts full words or single letters. Any other text
        /// must parse as an integer, so "x" throws a FormatException, and numbers such as "5" are
        /// returned without checking them against the enum.
        /// </summary>
        public static int? GetSexCode(string sex)
        {
            if (sex.ToLower() == "male")
            {
                return (int?)SexCode.Male;
            }
            else if (sex.ToLower() == "female")
            {
                return (int?)SexCode.Female;
            }
            else if (sex.ToLower() == "unknown")
            {
                return (int?)SexCode.Unknown;
            }
            else if (sex.ToLower() == "m")
            {
                return (int?)SexCode.Male;
            }
            else if (sex.ToLower() == "f")
            {
                return (int?)SexCode.Female;
            }
            else if (sex.ToLower() == "u")
            {
                return (int?)SexCode.Unknown;
            }
            else
            {
                return (int)int.Parse(sex);
            }
        }

        /// <summary>
        /// "P3M" (two or more characters starting with P) passes through unchanged, "12" becomes
        /// "P12Y" and null stays null; any other text, including a lone "P", becomes "P".
        /// </summary>
        public static string ParseAge(string obj)
        {
            if (obj is null)
            {
                return null;
            }
            if ((obj.Length >= 2) && obj[0] == 'P')
            {
                return obj;
            }
            if (int.TryParse(obj, out int num))
            {
                return "P" + num.ToString() + "Y";
            }
            return "P";
        }

        /// <summary>
        /// Only the exact capitalized words are mapped by name, so "male" fails int.TryParse and
        /// the method returns null, as it does for any unhandled type.
        /// </summary>
        public static int? ParseSex(object obj)
        {
            if (obj is string s)
            {
                if (s == "Male" || s == "Female" || s == "Unknown")
                {
                    return (int?)GetSexCode(s);
                }
                else
                {
                    if (int.TryParse(s, out int num))
                    {
                        return (int?)num;
                    }
                }
            }
            if (obj is int i)
            {
                return (int?)i;
            }
            if (obj is Enum)
            {
                return (int?)obj;
            }
            return null;
        }

        public override string ToString()
        {
            string str = "Admininstrative Data: \r\n";
            // A missing or unrecognized SexOriginal prints as an empty string.
            str += "\tSex: " + AdministrativeData.GetSexCode(SexOriginal).ToString();
            // The age line comes from EstimatedAge, not the Age property, and appears only when
            // its Years value is positive.
            if ((new Duration(EstimatedAge)).Years > 0)
            {
                str += "\tAge: " + (new Duration(EstimatedAge)).Years.ToString();
            }
            return str;
        }
    }
}
