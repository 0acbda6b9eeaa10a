namespace AppTrainer.Core.DataControllerCore.DtoModelsCore
{
    using Newtonsoft.Json;

    /// <summary>
    /// Answer of the token endpoint (password and refresh_token grant); lifetimes in seconds.
    /// </summary>
    public class DtoAuthToken
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public long ExpiresIn { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("refresh_token_lifetime")]
        public long RefreshTokenLifetime { get; set; }
    }
}
