/*
 * Describes one message attachment by file system id, file name, size and checksum, mapped from
 * JSON field names.
 */
using Newtonsoft.Json;

namespace AppTrainer.VOs
{
    public class MessageAttachment
    {
        [JsonProperty("fileSystemId")]
        public string Key { get; set; }

        [JsonProperty("fileName")]
        public string Name { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }

        [JsonProperty("checksum")]
        public string Checksum { get; set; }
    }
}
