namespace Hl7.Fhir.WebApi
{
    /// <summary>
    /// Specifies which resource parameter
    /// to be returned as results
    /// </summary>
    public static class FhirParameter
    {
        public const string SUMMARY = "_summary";
        public const string COUNT = "_count";
        public const string SINCE = "_since";
        public const string SORT = "_sort";

    }
}
