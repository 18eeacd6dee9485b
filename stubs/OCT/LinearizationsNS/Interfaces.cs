// Stand-in for the ontology library (OCT): linearizations (e.g. ICD-11 MMS) and their concepts.
using OCT.Base;

namespace OCT.LinearizationsNS
{
    public enum ClassKind
    {
        chapter,
        block,
        category,
        window,
    }

    /// <summary>An ontology that has linearizations (the ICD-11 foundation).</summary>
    public interface ILinearizableOntology : IOntology
    {
        IEnumerable<ILinearization> Linearizations { get; }

        /// <summary>The linearization with the id (e.g. "MMS", case-insensitive), or null.</summary>
        ILinearization GetLinearization(string linearizationId);
    }

    /// <summary>A foundation concept that may be projected into linearizations.</summary>
    public interface ILinearizableConcept : IConcept
    {
    }

    /// <summary>A linearization of a foundation, with codes (e.g. ICD-11 MMS).</summary>
    public interface ILinearization : IOntology
    {
        string LinearizationID { get; }

        /// <summary>The release id used in URIs, e.g. "2025-01".</summary>
        string MinorVersion { get; set; }

        /// <summary>e.g. http://id.who.int/icd/release/11/mms</summary>
        string URIWithoutMinorVersion { get; }

        /// <summary>The foundation the linearization is drawn from.</summary>
        IOntology TheOntology { get; }

        IEnumerable<Language> PrereleaseLanguages { get; }

        /// <summary>By linearization URI (with or without release id), concept id, or foundation id with an optional /other or /unspecified.</summary>
        ILinearizationConcept GetLinearizationConcept(string id);

        /// <summary>By code, e.g. "BA41.Z"; a missing dot is inserted after the fourth character.</summary>
        ILinearizationConcept GetLinearizationConceptByCode(string code);

        /// <summary>By release-specific linearization URI.</summary>
        ILinearizationConcept GetLinearizationConceptByLinUri(string uri);

        /// <summary>By linearization URI without the release id.</summary>
        ILinearizationConcept GetLinearizationConceptByVersionlessLinUri(string uri);

        /// <summary>The stem code of a (postcoordinated) code string: the part before the first '&amp;' or '/'.</summary>
        string GetStemCode(string codeString);
    }

    /// <summary>A concept of a linearization.</summary>
    public interface ILinearizationConcept : IConcept
    {
        /// <summary>The code, e.g. "1A00"; empty for blocks.</summary>
        string TheCode { get; }

        ILinearization TheLinearization { get; }

        /// <summary>The foundation concept behind it (for residual categories: the parent's).</summary>
        IConcept TheConcept { get; }

        ILinearizationConcept Parent { get; }

        bool IsResidualOther { get; }

        bool IsResidualUnspecified { get; }

        ClassKind TheClassKind { get; }

        string UriWithoutMinorVersion { get; }

        /// <summary>Foundation children that have no entity of their own in the linearization (folded into this one).</summary>
        IEnumerable<IConcept> SubclassInclusions { get; }

        /// <summary>For blocks and chapters the first and last category codes below, e.g. "BA40-BA6Z"; else the code.</summary>
        string GetRangeString();

        string GetCodingNote(Language language);
    }

    /// <summary>Extension helpers on linearization concepts.</summary>
    public static partial class LinearizationConceptExtensions
    {
        /// <summary>The chapter the concept belongs to (itself for a chapter), or null.</summary>
        internal static ILinearizationConcept GetChapter(this ILinearizationConcept concept)
        {
            var c = concept;
            while (c != null && c.TheClassKind != ClassKind.chapter)
            {
                c = c.Parent;
            }

            return c;
        }
    }
}
