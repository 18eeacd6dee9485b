/*
 * FHIR resource type that carries the list of available version strings and the default one,
 * written as repeated version elements in XML and a versions array in JSON.
 */
using OCT.Base;
using OCT.InMemory;
using System.Xml.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ICDAPI.Fhir
{
    [XmlRoot("versions")]
    public class Versions : Hl7.Fhir.Model.Resource
    {
        [XmlElement("version")]
        [JsonPropertyName("versions")]
        public string[]? VersionList { get; set; }

         [XmlElement("default")]
        [JsonPropertyName("default")]
        public string? DefaultVersion { get; set; }
    }
}
