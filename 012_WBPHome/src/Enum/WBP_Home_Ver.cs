namespace WBP_Home.Enum
{
    /// <summary>
    /// Models told apart by the version read (0x3E). BT011 and WN001 store years without an
    /// offset; the others need the offset from setting 2.
    /// </summary>
    public enum WBP_Home_Ver
    {
        none = 0x00,
        BT011 = 0x01,
        WN001 = 0x02,
        BT012 = 0x04,
        WN002 = 0x08,
        BT014 = 0x10,
        WN004 = 0x20,
    }
}
