namespace AppTrainer.Core.DataControllerCore
{
    /// <summary>
    /// Sign-in data entered on the login page: user, password and server address.
    /// </summary>
    public class AuthSettings
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string ServerUrl { get; set; }
    }
}
