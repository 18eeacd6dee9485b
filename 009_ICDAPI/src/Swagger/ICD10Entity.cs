/*
 * Defines the JSON shape of an ICD10 entity: JSON-LD context and id, language-tagged texts, code,
 * class kind, note and coding hint, and Term arrays.
 */
using System.Text.Json.Serialization;

namespace ICDAPI.Swagger
{
    public class ICD10Entity
    {
        [JsonPropertyName("@context")] 
        public string context;

        [JsonPropertyName("@id")] 
        public string id;
        public LanguageSpecificText title { get; set; } = default!;
        public LanguageSpecificText? definition { get; set; } = default!;
        public LanguageSpecificText? longDefinition { get; set; } = default!;
        public LanguageSpecificText fullySpecifiedName { get; set; } = default!;
        public string source { get; set; } = default!;
        public string code { get; set; } = default!;
        public LanguageSpecificText? note { get; set; } = default!;
        public LanguageSpecificText? codingHint { get; set; } = default!;
        public string? classKind { get; set; } = default!;
        public string[]? child { get; set; } = default!;
        /// <summary>
        /// parent is a single string here, not an array as in the foundation and linearization
        /// shapes.
        /// </summary>
        public string? parent { get; set; } = default!;
        public Term[] indexTerm { get; set; } = default!;
        public Term[] inclusion { get; set; } = default!;
        public Term[] exclusion { get; set; } = default!;
        public string browserUrl { get; set; } = default!;
    }
}
