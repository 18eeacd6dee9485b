/*
 * Flat update manifest whose JsonProperty names match its keys. The second
 * CheckVersionAndShowDialog overload compares NewstVersion, and the window shows Changelog and
 * opens DownloadLink or MoreChangelogRUL.
 */
using Newtonsoft.Json;

namespace BriveLix.Services.VersionChecker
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
