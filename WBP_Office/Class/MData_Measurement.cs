namespace WBP_Office.Class
{
    /// <summary>
    /// The single record a remote measurement reports; it is read like a stored record.
    /// </summary>
    public class MData_Measurement : MData
    {
    }
}
