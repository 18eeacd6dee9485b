/*
 * Extends the standard administrative record with a numeric sex code and a parsed age duration,
 * filled by one of three constructors: empty, copied from another instance, or converted from the
 * base record. GetSexCode maps the base record's integer sex to the enum and is used by both the
 * converting constructor and ToString.
 */
using DorisRuleEngine.DeathCertificate.Standard;
using Expressions.DurationNS;
using Newtonsoft.Json;

namespace DorisRuleEngine.DeathCertificate.Doris
{
    public class AdministrativeData : Standard.AdministrativeData
    {
        /// <summary>
        /// Member values equal the integers GetSexCode accepts, so a cast and the mapping agree;
        /// any other integer has no member.
        /// </summary>
        public enum SexCode : int
        {
            Male = 1,
            Female = 2,
            Unknown = 9
        }

        public Duration Age { get; set; }

        /// <summary>
        /// Null when the source sex is missing or is not 1, 2 or 9.
        /// </summary>
        public SexCode? SexDoris { get; set; }

        public AdministrativeData()
        {
            InitializeEmpty();
        }

        private void InitializeEmpty() 
        {
            this.SexDoris = null;
            DateDeath = "";
            DateBirth = "";
            EstimatedAge = "";
            Age = new Duration();
        } 
        /// <summary>
        /// A null source yields the empty state. Age is rebuilt through Duration's copy
        /// constructor, and both sex fields are carried over as stored, without remapping.
        /// </summary>
        public AdministrativeData(AdministrativeData copy)
        {
            if (copy == null)
            {
                InitializeEmpty();
                return;
            }
            SexDoris = copy.SexDoris;
            Sex = copy.Sex;
            DateDeath = copy.DateDeath;
            DateBirth = copy.DateBirth;
            EstimatedAge = copy.EstimatedAge;
            Age = new Duration(copy.Age);
        }

        /// <summary>
        /// Age is parsed from the EstimatedAge string and SexDoris is derived from Sex: Sex 2 gives
        /// Female, while Sex 5 gives null.
        /// </summary>
        public AdministrativeData(Standard.AdministrativeData standard)
        {
            if (standard == null)
            {
                InitializeEmpty();
                return;
            }
            Sex = standard.Sex;
            DateDeath = standard.DateDeath;
            DateBirth = standard.DateBirth;
            EstimatedAge = standard.EstimatedAge;
            Age = new Duration(standard.EstimatedAge);
            SexDoris = GetSexCode(standard.Sex);
        }

        public static SexCode? GetSexCode(int? sex)
        {
            if(!sex.HasValue)
                return null;
            switch (sex)
            {
                case 1:
                    return SexCode.Male;
                case 2:
                    return SexCode.Female;
                case 9:
                    return SexCode.Unknown;
            }
            return null;
        }

        public override string ToString()
        {
            var ret = $"Admininstrative Data: \r\n";
            ret += $"\tSex: { GetSexCode(Sex).ToString()}";
            // Age is appended only when the parsed estimate has at least one whole year, so an
            // estimate that parses to zero years is left out.
            if (new Duration(EstimatedAge).Years > 0)
                ret += $"\tAge: {new Duration(EstimatedAge).Years.ToString()}";
            return ret;
        }
    }
}
