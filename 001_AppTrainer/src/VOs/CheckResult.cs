/*
 * Holds a text and an integer result read from the JSON fields "text" and "result".
 */
using Newtonsoft.Json;

namespace AppTrainer.VOs
{
    public class CheckResult
    {
        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("result")]
        public int Result { get; set; }
    }
}
