namespace AppTrainer.VOs
{
    /// <summary>
    /// Content of a push notification: its kind ("messages", "calendar") and a comma-separated payload.
    /// </summary>
    public class PushData
    {
        public string Type { get; set; }

        public string Payload { get; set; }
    }
}
