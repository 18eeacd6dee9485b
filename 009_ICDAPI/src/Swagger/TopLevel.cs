/*
 * Defines the JSON shapes of root resources. An abstract base holds context, id, title,
 * definition, children and release data. The foundation form adds languages, supported
 * linearizations and all releases; the linearization form adds available and prerelease languages.
 */
using System.Text.Json.Serialization;

namespace ICDAPI.Swagger
{
    public abstract class TopLevel
    {
        [JsonPropertyName("@context")] 
        public string context { get; set; } = default!;

        [JsonPropertyName("@id")] 
        public string id { get; set; } = default!;
        public LanguageSpecificText title { get; set; } = default!;

        public LanguageSpecificText? definition { get; set; } = default!;
        public string[] child { get; set; } = default!;
        public string? releaseDate { get; set; } = default!;
        public string? releaseId { get; set; } = default!;
        
        public string? browserUrl { get; set; } = default!;
    }

    public class TopLevelFoundation : TopLevel
    {
        /// <summary>
        /// Declared as IEnumerable&lt;string&gt;, so any string sequence can be assigned, and it is
        /// written as a JSON array.
        /// </summary>
        public IEnumerable<string> availableLanguages { get; set; } = default!;
        public IEnumerable<string> supportedLinearizations  { get; set; } = default!;
        public IEnumerable<string> allReleases {get;set;} = default!;
    }
    
    public class TopLevelLinearization : TopLevel
    {
        public IEnumerable<string> availableLanguages { get; set; } = default!;
        public IEnumerable<string> prereleaseLanguages { get; set; } = default!;
    }
}
