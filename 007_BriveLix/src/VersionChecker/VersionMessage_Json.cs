/*
 * Fields of the JSON version list. Each JsonProperty key, including "NewstVersion" and
 * "MoreChangelogRUL", must match the list text exactly. The checker and dialog read NewstVersion,
 * DownloadLink, Changelog and MoreChangelogRul.
 */
using Newtonsoft.Json;

namespace BriveLix.VersionChecker
{
    public class VersionMessage_Json
    {
        [JsonProperty("AppName")]
        public string AppName { get; set; }

        [JsonProperty("NewstVersion")]
        public string NewstVersion { get; set; }

        [JsonProperty("UpdateDate")]
        public long UpdateDate { get; set; }

        [JsonProperty("DownloadLink")]
        public string DownloadLink { get; set; }

        [JsonProperty("Changelog")]
        public string Changelog { get; set; }

        [JsonProperty("MoreChangelogRUL")]
        public string MoreChangelogRul { get; set; }

        [JsonProperty("Toast")]
        public string Toast { get; set; }
    }
}
