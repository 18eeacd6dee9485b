using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace DorisRuleEngine.DeathCertificate.Standard
{
    /// <summary>
    /// The certificate as exchanged in files (JSON, and CSV/Excel through DeathCertificateFlat). It
    /// must stay faithful to the standard; the engine works on a DeathCertificateDoris built from
    /// it and copies its results back with CopyOutput.
    /// </summary>
    [Serializable]
    public class DeathCertificateStandard
    {
        [JsonProperty("CertificateKey", NullValueHandling = NullValueHandling.Ignore)]
        public string CertificateKey { get; set; }

        [JsonProperty("Issuer", NullValueHandling = NullValueHandling.Ignore)]
        public string Issuer { get; set; }

        [JsonProperty("Comments", NullValueHandling = NullValueHandling.Ignore)]
        public string Comments { get; set; }

        [JsonProperty("FreeText", NullValueHandling = NullValueHandling.Ignore)]
        public string FreeText { get; set; }

        [JsonProperty("ICDVersion", NullValueHandling = NullValueHandling.Ignore)]
        public string ICDVersion { get; set; }

        [JsonProperty("ICDMinorVersion", NullValueHandling = NullValueHandling.Ignore)]
        public string ICDMinorVersion { get; set; }

        // Underlying cause stated by the certifier or coder.
        [JsonProperty("UCStated", NullValueHandling = NullValueHandling.Ignore)]
        public Condition UCStated { get; set; }

        // Underlying cause computed by the engine.
        [JsonProperty("UCComputed", NullValueHandling = NullValueHandling.Ignore)]
        public UCComputed UCComputed { get; set; }

        [JsonProperty("AdministrativeData", NullValueHandling = NullValueHandling.Ignore)]
        public AdministrativeData AdministrativeData { get; set; }

        // Lines a, b, c, ... of Part 1, the first being the direct cause.
        [JsonProperty("Part1", NullValueHandling = NullValueHandling.Ignore)]
        public List<Line> Part1 { get; set; }

        [JsonProperty("Part2", NullValueHandling = NullValueHandling.Ignore)]
        public Line Part2 { get; set; }

        [JsonProperty("Surgery", NullValueHandling = NullValueHandling.Ignore)]
        public Surgery Surgery { get; set; }

        [JsonProperty("Autopsy", NullValueHandling = NullValueHandling.Ignore)]
        public Autopsy Autopsy { get; set; }

        [JsonProperty("MannerOfDeath", NullValueHandling = NullValueHandling.Ignore)]
        public MannerOfDeathStandard MannerOfDeath { get; set; }

        [JsonProperty("FetalOrInfantDeath", NullValueHandling = NullValueHandling.Ignore)]
        public FetalOrInfantDeath FetalOrInfantDeath { get; set; }

        [JsonProperty("MaternalDeath", NullValueHandling = NullValueHandling.Ignore)]
        public MaternalDeath MaternalDeath { get; set; }

        /// <summary>
        /// Reports and other values outside the standard (tabular report, diagrams, processed lines,
        /// CodEdit checks), keyed by name.
        /// </summary>
        [JsonProperty("ExtraFields", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, object> ExtraFields { get; set; }

        public DeathCertificateStandard()
        {
            UCStated = new Condition();
            UCComputed = new UCComputed();
            AdministrativeData = new AdministrativeData();
            Part1 = new List<Line>();
            Part2 = new Line();
            ExtraFields = new Dictionary<string, object>();
        }

        /// <summary>
        /// True when a stated underlying cause is given by code or URI.
        /// </summary>
        public bool HasUCConceptStated()
        {
            return UCStated != null && (!string.IsNullOrWhiteSpace(UCStated.Code) || !string.IsNullOrWhiteSpace(UCStated.LinearizationURI));
        }

        /// <summary>
        /// Copies the results of a run on the Doris form back: the computed cause and its reports,
        /// and every extra field the engine set. The input parts are left as they were read.
        /// </summary>
        public void CopyOutput(Doris.DeathCertificateDoris doris)
        {
            if (doris == null) return;
            UCComputed = new UCComputed(doris.UCComputed);
            if (ExtraFields == null)
                ExtraFields = new Dictionary<string, object>();
            if (doris.ExtraFields != null)
            {
                foreach (var kv in doris.ExtraFields)
                    ExtraFields[kv.Key] = kv.Value;
            }
        }
    }
}
