using System;
using Newtonsoft.Json;

namespace AppTrainer.VOs
{
    /// <summary>
    /// A resource booked for an event, grouped by its kind.
    /// </summary>
    public class Resource
    {
        [JsonProperty("id")]
        public Guid Key { get; set; }

        [JsonProperty("kind")]
        public string Kind { get; set; }

        [JsonProperty("name")]
        public string ResourceName { get; set; }
    }
}
