/*
 * Defines the JSON shape of a foundation entity: JSON-LD context and id, language-tagged texts,
 * hierarchy links as string arrays, and Term arrays for synonyms, narrower terms, inclusions and
 * exclusions.
 */
using System.Text.Json.Serialization;

namespace ICDAPI.Swagger
{
    public class FoundationEntity
    {
        [JsonPropertyName("@context")] 
        public string context;

        [JsonPropertyName("@id")] 
        public string id;
        /// <summary>
        /// default! only silences nullable warnings; every property still starts as null until it
        /// is set.
        /// </summary>
        public LanguageSpecificText title { get; set; } = default!;
        public LanguageSpecificText? definition { get; set; } = default!;
        public LanguageSpecificText? longDefinition { get; set; } = default!;
        public LanguageSpecificText fullySpecifiedName { get; set; } = default!;
        public LanguageSpecificText diagnosticCriteria { get; set; } = default!;
        public string[]? child { get; set; } = default!;
        public string[]? parent { get; set; } = default!;
        public string[]? ancestor { get; set; } = default!;
        public string[]? descendant { get; set; } = default!;
        public Term[] synonym { get; set; } = default!;
        public Term[] narrowerTerm { get; set; } = default!;
        public Term[] inclusion { get; set; } = default!;
        public Term[] exclusion { get; set; } = default!;
        public string? browserUrl { get; set; } = default!;
    }
}
