/*
 * Holds the optional sections of a death certificate record: autopsy, fetal or infant death,
 * manner of death, maternal death and surgery, plus the computed result class UCComputed. Each
 * class follows one pattern. A private InitializeEmpty sets every member to its empty value, and
 * the parameterless constructor calls it. A copy constructor copies member by member, or falls
 * back to InitializeEmpty when given null. UCComputed starts with empty strings, false flags, a
 * current UTC timestamp and empty conditions, copies its conditions deeply, and can also be built
 * from the Doris-namespace result.
 */
using System;
using DorisRuleEngine.DeathCertificate.Standard;
using Newtonsoft.Json;

namespace DorisRuleEngine.DeathCertificate.Standard
{
    /// <summary>
    /// Both members are nullable integers; a null value is omitted from the JSON output.
    /// </summary>
    [Serializable]
    public class Autopsy
    {
        [JsonProperty("WasRequested", NullValueHandling = NullValueHandling.Ignore)]
        public int? WasRequested { get; set; }

        [JsonProperty("Findings", NullValueHandling = NullValueHandling.Ignore)]
        public int? Findings { get; set; }

        public Autopsy()
        {
            InitializeEmpty();
        }
        /// <summary>
        /// Shared by both constructors, so a null copy source gives the same state as a new object.
        /// </summary>
        private void InitializeEmpty()
        {
            WasRequested = null;
            Findings = null;
        }
        public Autopsy(Autopsy copy)
        {
            if(copy == null){
                InitializeEmpty();
                return;
            }

            WasRequested = copy.WasRequested;
            Findings = copy.Findings;
        }
    }

    /// <summary>
    /// Six nullable integers and one string, with no range checks, so any weight, week count or age
    /// value is stored as given.
    /// </summary>
    [Serializable]
    public class FetalOrInfantDeath
    {   
        [JsonProperty("MultiplePregnancy", NullValueHandling = NullValueHandling.Ignore)]
        public int? MultiplePregnancy { get; set; }

        [JsonProperty("Stillborn", NullValueHandling = NullValueHandling.Ignore)]
        public int? Stillborn { get; set; }

        [JsonProperty("DeathWithin24h", NullValueHandling = NullValueHandling.Ignore)]
        public int? DeathWithin24h { get; set; }

        [JsonProperty("BirthWeight", NullValueHandling = NullValueHandling.Ignore)]
        public int? BirthWeight { get; set; }

        [JsonProperty("PregnancyWeeks", NullValueHandling = NullValueHandling.Ignore)]
        public int? PregnancyWeeks { get; set; }

        [JsonProperty("AgeMother", NullValueHandling = NullValueHandling.Ignore)]
        public int? AgeMother { get; set; }

        [JsonProperty("PerinatalDescription", NullValueHandling = NullValueHandling.Ignore)]
        public string PerinatalDescription { get; set; }

        public FetalOrInfantDeath()
        {
            InitializeEmpty();
        }
        private void InitializeEmpty()
        {
            MultiplePregnancy = null;
            Stillborn = null;
            DeathWithin24h = null;
            BirthWeight = null;
            PregnancyWeeks = null;
            AgeMother = null;
            PerinatalDescription = null;
        }
        /// <summary>
        /// Every member is an int? or a string, so the copy shares nothing with the source that can
        /// later change.
        /// </summary>
        public FetalOrInfantDeath(FetalOrInfantDeath copy)
        {
            if(copy == null){
                InitializeEmpty();
                return;
            }

            MultiplePregnancy = copy.MultiplePregnancy;
            Stillborn = copy.Stillborn;
            DeathWithin24h = copy.DeathWithin24h;
            BirthWeight = copy.BirthWeight;
            PregnancyWeeks = copy.PregnancyWeeks;
            AgeMother = copy.AgeMother;
            PerinatalDescription = copy.PerinatalDescription;
        }
    }   

    /// <summary>
    /// Manner and place are integer codes, while the date and description stay as unparsed strings.
    /// </summary>
    [Serializable]
    public class MannerOfDeathStandard
    {
        [JsonProperty("MannerOfDeath", NullValueHandling = NullValueHandling.Ignore)]
        public int? MannerOfDeath { get; set; }

        [JsonProperty("DateOfExternalCauseOrPoisoning", NullValueHandling = NullValueHandling.Ignore)]
        public string DateOfExternalCauseOrPoisoning { get; set; }

        [JsonProperty("DescriptionExternalCause", NullValueHandling = NullValueHandling.Ignore)]
        public string DescriptionExternalCause { get; set; }

        [JsonProperty("PlaceOfOccuranceExternalCause", NullValueHandling = NullValueHandling.Ignore)]
        public int? PlaceOfOccuranceExternalCause { get; set; }

        public MannerOfDeathStandard()
        {
            InitializeEmpty();
        }
        private void InitializeEmpty()
        {
            MannerOfDeath = null;
            DateOfExternalCauseOrPoisoning = null;
            DescriptionExternalCause = null;
            PlaceOfOccuranceExternalCause = null;
        }
        public MannerOfDeathStandard(MannerOfDeathStandard copy)
        {
            if(copy == null){
                InitializeEmpty();
                return;
            }

            MannerOfDeath = copy.MannerOfDeath;
            DateOfExternalCauseOrPoisoning = copy.DateOfExternalCauseOrPoisoning;
            DescriptionExternalCause = copy.DescriptionExternalCause;
            PlaceOfOccuranceExternalCause = copy.PlaceOfOccuranceExternalCause;
        }
    }

    /// <summary>
    /// TimeFromPregnancy is a plain int?, and this class attaches no unit to it.
    /// </summary>
    [Serializable]
    public class MaternalDeath
    {
        [JsonProperty("WasPregnant", NullValueHandling = NullValueHandling.Ignore)]
        public int? WasPregnant { get; set; }

        [JsonProperty("TimeFromPregnancy", NullValueHandling = NullValueHandling.Ignore)]
        public int? TimeFromPregnancy { get; set; }

        [JsonProperty("PregnancyContribute", NullValueHandling = NullValueHandling.Ignore)]
        public int? PregnancyContribute { get; set; }

        public MaternalDeath()
        {
            InitializeEmpty();
        }
        private void InitializeEmpty()
        {
            WasPregnant = null;
            TimeFromPregnancy = null;
            PregnancyContribute = null;
        }
        public MaternalDeath(MaternalDeath copy)
        {
            if(copy == null){
                InitializeEmpty();
                return;
            }

            WasPregnant = copy.WasPregnant;
            TimeFromPregnancy = copy.TimeFromPregnancy;
            PregnancyContribute = copy.PregnancyContribute;
        }
    }

    /// <summary>
    /// Date is kept as a string and is neither parsed nor validated here.
    /// </summary>
    [Serializable]
    public class Surgery
    {
        [JsonProperty("WasPerformed", NullValueHandling = NullValueHandling.Ignore)]
        public int? WasPerformed { get; set; }

        [JsonProperty("Reason", NullValueHandling = NullValueHandling.Ignore)]
        public string Reason { get; set; }

        [JsonProperty("Date", NullValueHandling = NullValueHandling.Ignore)]
        public string Date { get; set; }

        public Surgery()
        {
            InitializeEmpty();
        }
        private void InitializeEmpty()
        {
            WasPerformed = null;
            Reason = null;
            Date = null;
        }
        public Surgery(Surgery copy)
        {
            if(copy == null){
                InitializeEmpty();
                return;
            }

            WasPerformed = copy.WasPerformed;
            Reason = copy.Reason;
            Date = copy.Date;
        }
    }

    /// <summary>
    /// Unlike the other sections, an empty state means empty strings and false flags rather than
    /// null, so a fresh instance still writes these members to JSON.
    /// </summary>
    [Serializable]
    public class UCComputed
    {
        [JsonProperty("RuleEngine", NullValueHandling = NullValueHandling.Ignore)]
        public string RuleEngine { get; set; }

        [JsonProperty("Reject", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Reject { get; set; }

        [JsonProperty("Validate", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Validate { get; set; }
        
        [JsonProperty("Timestamp", NullValueHandling = NullValueHandling.Ignore)]
        public string Timestamp { get; set; }

        [JsonProperty("UC", NullValueHandling = NullValueHandling.Ignore)]
        public Condition UC { get; set; }
        
        [JsonProperty("UCComplete", NullValueHandling = NullValueHandling.Ignore)]
        public Condition UCComplete { get; set; }
        
        [JsonProperty("Report", NullValueHandling = NullValueHandling.Ignore)]
        public string Report { get; set; }
        
        [JsonProperty("Errors", NullValueHandling = NullValueHandling.Ignore)]
        public string Errors { get; set; }
        
        [JsonProperty("Warnings", NullValueHandling = NullValueHandling.Ignore)]
        public string Warnings { get; set; }

        public UCComputed()
        {
            InitializeEmpty();
        }

        /// <summary>
        /// Timestamp is not compared, so a default instance counts as empty. A null Reject or
        /// Validate fails the check, because null == false is false. A Report, Errors or Warnings
        /// set to null, as the Doris conversion does for empty input, also makes the instance
        /// non-empty. UC and UCComplete are dereferenced, so both must be set.
        /// </summary>
        public bool IsEmpty()
        {
            if(RuleEngine == "" && Reject == false && Validate == false && Report == "" 
            && Errors == "" && Warnings == "" && UC.IsEmpty() && UCComplete.IsEmpty()) 
                return true;

            return false;
        }

        private void InitializeEmpty()
        {
            RuleEngine = "";
            Reject = false;
            Validate = false;
            // Records the creation time in UTC, formatted as year-month-day, a literal T, then
            // hours, minutes and seconds, with no offset suffix.
            Timestamp = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss");
            Report = "";
            Errors = "";
            Warnings = "";
            // Empty conditions rather than null let IsEmpty and the copy constructor dereference
            // UC and UCComplete.
            UC = new Condition();
            UCComplete = new Condition();
        }
        public UCComputed(UCComputed copy)
        {
            if(copy == null){
                InitializeEmpty();
                return;
            }

            RuleEngine = copy.RuleEngine;
            Reject = copy.Reject;
            Validate = copy.Validate;
            Report = copy.Report;
            Errors = copy.Errors;
            Warnings = copy.Warnings;
            Timestamp = copy.Timestamp;
            // The conditions are rebuilt through the Condition copy constructor, so the new
            // instance shares no condition objects with the source. The timestamp is carried over,
            // not renewed.
            UC = new Condition(copy.UC);
            UCComplete = new Condition(copy.UCComplete);
        }
        public UCComputed(DorisRuleEngine.DeathCertificate.Doris.UCComputed doris)
        {
            if(doris == null){
                InitializeEmpty();
                return;
            }

            // RuleEngine and Timestamp are copied as they are, while empty Report, Errors and
            // Warnings become null and drop out of the JSON.
            RuleEngine = doris.RuleEngine;
            Reject = doris.Reject;
            Validate = doris.Validate;
            Report = doris.Report != "" ? doris.Report : null;
            Errors = doris.Errors != "" ? doris.Errors : null;
            Warnings = doris.Warnings != "" ? doris.Warnings : null;
            Timestamp = doris.Timestamp;
            // The Doris Condition constructor returns early on null, which gives a condition with
            // every member null rather than a null UC.
            UC = new Condition(doris.UC);
            UCComplete = new Condition(doris.UCComplete);
        }   
    }
}
