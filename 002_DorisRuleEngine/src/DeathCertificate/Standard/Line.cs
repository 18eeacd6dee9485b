/*
 * Holds the list of conditions written on one certificate line. It is built either from a Doris
 * field, converting each of its conditions, or from comma-separated code, URI, text and interval
 * strings that are split and matched up by position.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DorisRuleEngine.DeathCertificate.Standard;
using System.Linq;
using System;

namespace DorisRuleEngine.DeathCertificate.Standard
{
    [Serializable]
    public class Line
    {
        [JsonProperty("Conditions", NullValueHandling = NullValueHandling.Ignore)]
        public List<Condition> Conditions { get; set; }

        public Line() : base()
        {
            Conditions = new List<Condition>();
        }
        public Line(Doris.Field field) : base()
        {
            if (field == null || field.Conditions == null || field.Conditions.Count == 0)
            {
                Conditions = new List<Condition>();
                return;
            }
            Conditions = field.Conditions.Select(c => new Condition(c)).ToList();
        }
        public Line(string Code, string LinearizationURI, string Text, string Interval)
        {
            Conditions = new List<Condition>();
            // When code, URI and text are all empty the line has no conditions, even if an
            // interval is given.
            if (string.IsNullOrEmpty(Code) && string.IsNullOrEmpty(LinearizationURI) && string.IsNullOrEmpty(Text)) return;
            List<string> Codes = Code != null ? Code.Split(",").ToList() : new();
            List<string> LinearizationURIs = LinearizationURI != null ? LinearizationURI.Split(",").ToList() : new();
            List<string> Texts = Text != null ? Text.Split(",").ToList() : new();
            List<string> Intervals = Interval != null ? Interval.Split(",").ToList() : new();
            string fillValue = null;
            // The count comes from the longest of the code, URI and text lists, and intervals
            // never add entries. Example: codes "A,B,C" with texts "t1,t2" give three conditions,
            // the third with no text.
            for (int i = 0; i < Math.Max(Math.Max(Codes.Count, LinearizationURIs.Count), Texts.Count); i++)
            {
                Condition condition = new();
                if (i < Codes.Count && Codes[i] != "")
                    condition.Code = Codes[i];
                if (i < LinearizationURIs.Count && LinearizationURIs[i] != "")
                    condition.LinearizationURI = LinearizationURIs[i];
                if (i < Texts.Count && Texts[i] != "")
                    condition.Text = Texts[i];
                // A missing interval repeats the last one given, so interval "5" with three codes
                // gives every condition "5". An empty interval piece is stored as "", unlike an
                // empty code, URI or text.
                if (i < Intervals.Count)
                {
                    condition.Interval = Intervals[i];
                    fillValue = Intervals[i];
                }
                else if (fillValue != null)
                {
                    condition.Interval = fillValue;
                }
                Conditions.Add(condition);
            }
        }
    }
}
