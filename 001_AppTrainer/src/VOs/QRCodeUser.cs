using System;
using Newtonsoft.Json;

namespace AppTrainer.VOs
{
    /// <summary>
    /// Content of a participant's QR code.
    /// </summary>
    public class QRCodeUser
    {
        [JsonProperty("contactId")]
        public Guid contactId { get; set; }
    }
}
