/*
 * Carries a user as the web service sends it in JSON. Each attribute binds a fixed camel-case
 * field name to its property, so the C# names, such as ESKEY and KontaktESKEY, can differ in case
 * from the wire names and be renamed without breaking deserialization.
 */
namespace AppTrainer.Core.DataControllerCore.DtoModelsCore
{
    using Newtonsoft.Json;

    /// <summary>
    /// A user as the web service returns it.
    /// </summary>
    public class DtoUser
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("eskey")]
        public string ESKEY { get; set; }

        [JsonProperty("kontaktEskey")]
        public string KontaktESKEY { get; set; }

        [JsonProperty("contactId")]
        public string ContactId { get; set; }

        [JsonProperty("activeDirectory")]
        public bool ActiveDirectory { get; set; }

        [JsonProperty("contactAdressExistent")]
        public bool ContactAdressExistent { get; set; }

        [JsonProperty("contactAdress")]
        public string ContactAdress { get; set; }

        [JsonProperty("passwordChangeNeeded")]
        public bool PasswordChangeNeeded { get; set; }
    }
}
