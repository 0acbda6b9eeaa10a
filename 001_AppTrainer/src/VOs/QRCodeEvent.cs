using System;
using Newtonsoft.Json;

namespace AppTrainer.VOs
{
    /// <summary>
    /// Content of an event's QR code.
    /// </summary>
    public class QRCodeEvent
    {
        [JsonProperty("eventId")]
        public Guid eventId { get; set; }

        [JsonProperty("eventName")]
        public string eventName { get; set; }
    }
}
