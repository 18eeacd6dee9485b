/*
 * Target shape for the update manifest after its XML has been converted to JSON; the window reads
 * Item's version, url, changelog and MoreChangelogRUL. The conversion yields text values, so
 * Mandatory is read through ParseStringConverter.
 */
using Newtonsoft.Json;

namespace BriveLix.Services.VersionChecker
{
    public class VersionMessage 
    {
        [JsonProperty("item")]
        public Class_Item Item { get; set; }
        public class Class_Item 
        {
            [JsonProperty("version")]
            public string Version { get; set; }
            [JsonProperty("url")]
            public string Url { get; set; }
            [JsonProperty("changelog")]
            public string Changelog { get; set; }
            [JsonProperty("mandatory")]
            [JsonConverter(typeof(ParseStringConverter))]
            public bool Mandatory { get; set; }
            [JsonProperty("MoreChangelogRUL")]
            public string MoreChangelogRul { get; set; }
            [JsonProperty("Toast")]
            public string Toast { get; set; }
        }
    }
}
