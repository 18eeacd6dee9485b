namespace Connection.Class.GATT
{
    public static class Enums
    {
        /// <summary>What a watched entry is; a Bluetooth LE monitor is an association endpoint.</summary>
        public enum DeviceKind
        {
            Unknown = 0,
            AssociationEndpoint = 5,
        }
    }
}
