/*
 * Holds a facility's address and contact data read from JSON. The JSON fields map onto the
 * properties as named, for example "zip" to PLZDienstlich and "linkedSubstitutionId" to
 * AdresseESID.
 */
using Newtonsoft.Json;

namespace AppTrainer.VOs
{
    public class Facility
    {
        [JsonProperty("id")]
        public string ESID { get; set; }

        [JsonProperty("linkedSubstitutionId")]
        public string AdresseESID { get; set; }

        #region Address
        [JsonProperty("street")]
        public string StrasseDienstlich { get; set; }

        [JsonProperty("zip")]
        public string PLZDienstlich { get; set; }

        [JsonProperty("city")]
        public string OrtDienstlich { get; set; }

        [JsonProperty("phone")]
        public string TelefonDienstlich { get; set; }

        [JsonProperty("country")]
        public string LandDienstlich { get; set; }

        [JsonProperty("eMail")]
        public string EMailDienstlich { get; set; }

        [JsonProperty("homepage")]
        public string Internet { get; set; }
        #endregion
    }
}
