/*
 * Describes the XML update feed after it is converted to JSON: a top-level item holding a version,
 * a download url, a changelog, a mandatory flag, a more-changelog link and toast text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace BriveLix.VersionChecker
{
    //version message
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

            /// <summary>
            /// XML-converted values arrive as strings, so Mandatory goes through
            /// ParseStringConverter rather than plain bool parsing.
            /// </summary>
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
