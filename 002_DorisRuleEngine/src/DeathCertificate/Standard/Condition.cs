/*
 * Represents one coded cause entry: free text, a code, linearization and foundation URIs, and an
 * interval, serialized with Newtonsoft.Json, which omits null members. Converting from the
 * Doris-namespace condition turns empty strings into null so they are dropped from JSON. A
 * condition is identified by its code, or by its linearization URI when the code is blank, in both
 * ToString and IsEmpty.
 */
using System;
using Newtonsoft.Json;
using DorisRuleEngine.DeathCertificate.Standard;

namespace DorisRuleEngine.DeathCertificate.Standard
{
    [Serializable]
    public class Condition
    {
        [JsonProperty("Text", NullValueHandling = NullValueHandling.Ignore)]
        public string Text { get; set; }

        [JsonProperty("Code", NullValueHandling = NullValueHandling.Ignore)]
        public string Code { get; set; }

        [JsonProperty("LinearizationURI", NullValueHandling = NullValueHandling.Ignore)]
        public string LinearizationURI { get; set; }

        [JsonProperty("FoundationURI", NullValueHandling = NullValueHandling.Ignore)]
        public string FoundationURI { get; set; }

        [JsonProperty("Interval", NullValueHandling = NullValueHandling.Ignore)]
        public string Interval { get; set; }

        public override string ToString()
        {
            // Example: Code "" with LinearizationURI "x" gives "x"; when both are null the result
            // is null.
            return (Code != null && Code != "") ? Code : LinearizationURI;
        }

        public Condition()
        {
            Code = null;
            Text = null;
            LinearizationURI = null;
            FoundationURI = null;
            Interval = null;
        }
        public Condition(string code = null, string text = null, string linearizationURI = null, string foundationURI = null, string interval = null)
        {
            Code = code;
            Text = text;
            LinearizationURI = linearizationURI;
            FoundationURI = foundationURI;
            Interval = interval;
        }
        public Condition(Condition cond)
        {
            Code = cond.Code;
            Text = cond.Text;
            LinearizationURI = cond.LinearizationURI;
            FoundationURI = cond.FoundationURI;
            Interval = cond.Interval;
        }
        public Condition(DorisRuleEngine.DeathCertificate.Doris.Condition doris)
        {
            if (doris == null) return;
            // Interval is copied as it is, so an empty interval stays "" while the other four
            // members become null.
            Code = doris.Code != "" ? doris.Code : null;
            Text = doris.Text != "" ? doris.Text : null;
            LinearizationURI = doris.LinearizationURI != "" ? doris.LinearizationURI : null;
            FoundationURI = doris.FoundationURI != "" ? doris.FoundationURI : null;
            Interval = doris.Interval;
        }
        /// <summary>
        /// Text, FoundationURI and Interval are ignored, so a condition with only text counts as
        /// empty. A code or URI made only of whitespace counts as blank.
        /// </summary>
        public virtual bool IsEmpty()
        {
            if (Code == null || Code.Trim() == "")
                if (LinearizationURI == null || LinearizationURI.Trim() == "")
                    return true;
            return false;
        }
    }
}
