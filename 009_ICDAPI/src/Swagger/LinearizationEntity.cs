/*
 * Defines the JSON shape of a linearization entity: JSON-LD context and id, language-tagged texts,
 * code, block and range data, hierarchy links, Term arrays, related-entity links and
 * postcoordination scales.
 */
using System.Text.Json.Serialization;

namespace ICDAPI.Swagger
{
    public class LinearizationEntity
    {
        [JsonPropertyName("@context")]
        public string context { get; set; } = default!;
        [JsonPropertyName("@id")] 
        public string id { get; set; } = default!;
        
        public LanguageSpecificText title { get; set; } = default!;
        public LanguageSpecificText? definition { get; set; } = default!;
        public LanguageSpecificText? longDefinition { get; set; } = default!;
        public LanguageSpecificText fullySpecifiedName { get; set; } = default!;
        public LanguageSpecificText? diagnosticCriteria { get; set; } = default!;
        public string source { get; set; } = default!;
        public string code { get; set; } = default!;
        public LanguageSpecificText? codingNote { get; set; } = default!;
        /// <summary>
        /// blockId and codeRange are nullable strings, so an entity can carry a code, a block id, a
        /// code range or none of these.
        /// </summary>
        public string? blockId { get; set; } = default!;
        public string? codeRange { get; set; } = default!;
        public string? classKind { get; set; } = default!;
        public string[]? child { get; set; } = default!;
        public string[]? parent { get; set; } = default!;
        public string[]? ancestor { get; set; } = default!;
        public string[]? descendant { get; set; } = default!;
        /// <summary>
        /// foundationChildElsewhere, indexTerm, inclusion and exclusion are nullable Term arrays,
        /// each Term holding a label and optional references.
        /// </summary>
        public Term[]? foundationChildElsewhere { get; set; } = default!;
        public Term[]? indexTerm { get; set; } = default!;
        public Term[]? inclusion { get; set; } = default!;
        public Term[]? exclusion { get; set; } = default!;
        public string[]? relatedEntitiesInMaternalChapter { get; set; } = default!;
        public string[]? relatedEntitiesInPerinatalChapter { get; set; } = default!;
        /// <summary>
        /// Each PostcoordinationScaleInfo entry names one axis, its required and multiple-value
        /// settings, and its allowed scale entities.
        /// </summary>
        public PostcoordinationScaleInfo[]? postcoordinationScale { get; set; } =  default!;
        
        public string? browserUrl { get; set; } = default!;
    }
}
