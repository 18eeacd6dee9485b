using Hl7.Fhir.Model;
using OCT.Base;

namespace ICDTextAnalyzers
{
    /// <summary>A FHIR CodeSystem and the ontology or linearization it is made from.</summary>
    public class CodeSystemInfo
    {
        public IOntology TheOntology { get; set; }

        public CodeSystem TheCodeSystem { get; set; }
    }
}
