/*
 * Holds status, reject and coding strings and three lists of code strings on a serializable class.
 * Every property carries JsonIgnore, so Newtonsoft.Json skips all of them when writing or reading
 * JSON.
 */
using DorisRuleEngine.DeathCertificate.Doris;
using System.Collections.Generic;
using System;

namespace DorisRuleEngine.DeathCertificate.Other
{
    [Serializable]
    public class AdditionalIris
    {  
        [Newtonsoft.Json.JsonIgnore]
        public string Status { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string Reject { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string Coding { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public List<string> SubstitutedCodes { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public List<string> ErnCodes { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public List<string> AcmeCodes { get; set; }
    }
}
