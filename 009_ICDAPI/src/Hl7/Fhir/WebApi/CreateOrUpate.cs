namespace Hl7.Fhir.WebApi
{
    /// <summary>
    /// Specifies how to create/update information on the server
    /// </summary>
    public enum CreateOrUpate
    {
        Create,
        Update
    }
}
