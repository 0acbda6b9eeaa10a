namespace AppTrainer.Core.DataControllerCore
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// The signed-in user as the web service describes it; cached per user name.
    /// </summary>
    public class AuthUser
    {
        public string Username { get; set; }

        public string Eskey { get; set; }

        public string KontaktEskey { get; set; }

        public string ContactId { get; set; }

        public bool ActiveDirectory { get; set; }

        public bool ContactAdressExistent { get; set; }

        public string ContactAdress { get; set; }

        public bool PasswordChangeNeeded { get; set; }

        /// <summary>
        /// Time until which a user read from the cache counts as valid without asking the server.
        /// </summary>
        [JsonIgnore]
        public DateTime ValidUntil { get; private set; }

        public void SetShortValidationBreak()
        {
            ValidUntil = DateTime.Now.AddMinutes(1);
        }
    }
}
