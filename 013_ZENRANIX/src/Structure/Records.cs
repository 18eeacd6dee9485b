namespace ZENRANIX.Structure
{
    /// <summary>
    /// Holder for record structures of the O3 monitor. The program imports it statically and
    /// names nothing from it yet, so it is empty.
    /// </summary>
    public static class Records
    {
    }
}
