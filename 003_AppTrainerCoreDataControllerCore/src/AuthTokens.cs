namespace AppTrainer.Core.DataControllerCore
{
    using System;

    /// <summary>
    /// Access and refresh token with the times until which they are valid; stored in the cache.
    /// </summary>
    public class AuthTokens
    {
        public string AccessToken { get; set; }

        public DateTimeOffset AccessTokenGueltigBis { get; set; }

        public string RefreshToken { get; set; }

        public DateTimeOffset RefreshTokenGueltigBis { get; set; }
    }
}
