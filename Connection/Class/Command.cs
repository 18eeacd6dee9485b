namespace Connection.Class
{
    /// <summary>A decoded reply: the device byte, the command it answers and the decoded data.</summary>
    public class Command
    {
        public byte Device { get; set; }

        public byte CMD { get; set; }

        public object Data { get; set; }
    }
}
