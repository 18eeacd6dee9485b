/*
 * A text paired with its language tag, written in JSON-LD form as "@language" and "@value".
 */
using System.Text.Json.Serialization;

namespace ICDAPI.Swagger
{
    public class LanguageSpecificText
    {
        [JsonPropertyName("@language")]
        public string language { get; set; } = default!;

        [JsonPropertyName("@value")]
        public string value { get; set; } = default!;
    }
}
