/*
 * Carries the engine's computed result: flags, report texts, rule logs, substitutions, code
 * modifications, and the UC condition with its completed form, UCComplete. An instance can be
 * built empty, copied from another instance, or converted from the standard result type, and each
 * path fills the fields differently. UpdateUCComplete derives UCComplete from UC, so it only has
 * an effect once UC holds a concept.
 */
using DorisRuleEngine.DeathCertificate.Standard;
using DorisRuleEngine.Engine;
using DorisRuleEngine.Rules;
using DorisRuleEngine.Utils;

namespace DorisRuleEngine.DeathCertificate.Doris
{
    /// <summary>
    /// This class replicates the structure of the one defined in the standard
    /// but is used in the doris implementation, which might
    /// differ significantly from standard. This class may change over time
    /// while the other must remain faithful to the standard
    /// </summary>
    public class UCComputed
    {
		public string RuleEngine { get; set; }
		public bool Reject { get; set; }
		public bool Validate { get; set; }
		public string Timestamp { get; set; }
		public string Report { get; set; }
		public string Errors { get; set; }

		public string Warnings { get; set; }
		public string RuleId { get; set; }

        public Condition UC { get; set; }
		public Condition UCComplete { get; set; }
		public string MultipleCauseCoding { get; set; }

        public List<SubstituteCode> SubCodes { get; set; }
        public List<SubstituteCode> TempSubCodes { get; set; }
		public List<RuleCallBack> TempAdditionalInstructionMessage { get; set; }
		public List<MultipleCodeModification> MultipleCodeModifications { get; set; }
		public List<RuleLogger> RuleLogger { get; set; }
		public string ReportOverview { get; set; }
		public string ReportShort { get; set; }
		public string ReportFull { get; set; }
		public string ReportMarkdown { get; set; }

		public UCComputed() 
		{
			InitializeEmpty();
		}

        /// <summary>
        /// Leaves RuleId, MultipleCauseCoding, TempSubCodes and TempAdditionalInstructionMessage
        /// null. Timestamp is the current UTC time to the second, with no zone suffix.
        /// </summary>
        private void InitializeEmpty()
        {
            RuleEngine = "";
            Reject = false;
            Validate = false;
            Timestamp = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss");
            Report = "";
            Errors = "";
            Warnings = "";
            UC = new Condition();
            UCComplete = new Condition();
            RuleLogger = new List<RuleLogger>();
            ReportOverview = "";
            ReportShort = "";
            ReportFull = "";
            ReportMarkdown = "";
            SubCodes = new List<SubstituteCode>();
            MultipleCodeModifications = new List<MultipleCodeModification>();
        }

        /// <summary>
        /// A null copy gives the empty state. Otherwise, UC and UCComplete are rebuilt through the
        /// Condition copy constructor, and RuleLogger becomes a new list holding the same logger
        /// objects. MultipleCodeModifications keeps the same list instance, so changes to it show
        /// in both objects. SubCodes starts empty, and Timestamp, RuleId, MultipleCauseCoding and
        /// the temporary lists are left null.
        /// </summary>
        public UCComputed(UCComputed? copy)
        {
			if(copy == null)
			{
				InitializeEmpty();
				return;
			}
			UC = new Condition(copy.UC);
			UCComplete = new Condition(copy.UCComplete);
			RuleEngine = copy.RuleEngine;
            Reject = copy.Reject;
			Validate = copy.Validate;
			Report = copy.Report == null ? "" : copy.Report;
			Errors = copy.Errors == null ? "" : copy.Errors;
			Warnings = copy.Warnings == null ? "" : copy.Warnings;
			RuleLogger = copy.RuleLogger == null ? null : copy.RuleLogger.ToArray().ToList();
			ReportOverview = copy.ReportOverview;
			ReportShort = copy.ReportShort;
			ReportFull = copy.ReportFull;
			ReportMarkdown = copy.ReportMarkdown;
			SubCodes = new List<SubstituteCode>();
			MultipleCodeModifications = copy.MultipleCodeModifications;
		}

		/// <summary>
		/// A missing Reject or Validate becomes false, and null report strings become empty.
		/// Timestamp is taken as is, while report texts, logs, substitutions and code modifications
		/// start empty.
		/// </summary>
		public UCComputed(DeathCertificate.Standard.UCComputed? standard)
		{
			if (standard == null)
            {
                InitializeEmpty();
                return;
            }
			RuleEngine = standard.RuleEngine;
			Reject = standard.Reject.HasValue ? standard.Reject.Value : false;
			Validate = standard.Validate.HasValue ? standard.Validate.Value : false;
			Report = standard.Report == null ? "" : standard.Report;
			Errors = standard.Errors == null ? "" : standard.Errors;
			Warnings = standard.Warnings == null ? "" : standard.Warnings;
			Timestamp = standard.Timestamp;
			UC = new Condition(standard.UC);
			UCComplete = new Condition(standard.UCComplete);
			RuleLogger = new List<RuleLogger>();
			ReportOverview = "";
			ReportShort = "";
			ReportFull = "";
			ReportMarkdown = "";
			SubCodes = new List<SubstituteCode>();
			MultipleCodeModifications = new List<MultipleCodeModification>();
		}

		// This method is no more used in Doris, since the output of the step has already been written
		public void ReduceNotUsed()
        {
        }

        /// <summary>
        /// Acts only when UC has a concept from an ontology whose major version is 11; otherwise
        /// UCComplete is left untouched. It copies UC, then replaces the code, linearization id and
        /// label with values taken from the postcoordination code, with the label in the engine's
        /// language.
        /// </summary>
        public void UpdateUCComplete(EngineSupport engineSupport)
        {
            if (UC != null && UC.Concept != null && UC.Concept.TheOntology.MajorVersion == "11")
            {
                this.UCComplete = new Condition(this.UC); // p.e. mor7
                this.UCComplete.Code = this.UCComplete.PostcoordinationCode.GetTheCodeString(false);                
                this.UCComplete.LinearizationURI = ICD11Handler.UriToId(this.UCComplete.PostcoordinationCode.GetTheURIString(true,false));
                this.UCComplete.Text = this.UCComplete.PostcoordinationCode.GetLabel(engineSupport.Language,true,false);
             
			}
        }



	}
}
