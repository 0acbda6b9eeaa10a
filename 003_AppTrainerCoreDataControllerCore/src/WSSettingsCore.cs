namespace AppTrainer.Core.DataControllerCore
{
    /// <summary>
    /// Settings of the web-service connection (API path, client id and secret, app id); the app
    /// overrides them.
    /// </summary>
    public class WSSettingsCore
    {
        protected static WSSettingsCore _instance;

        protected static void Initialize<T>() where T : WSSettingsCore, new()
        {
            _instance = new T();
        }

        /// <summary>
        /// The settings in use; the defaults until the app initializes its own.
        /// </summary>
        public static WSSettingsCore Current => _instance ?? (_instance = new WSSettingsCore());

        public virtual string AppGuid => string.Empty;

        public virtual string UrlPathAPI { get; set; } = "api";

        public virtual string AuthWSClientId { get; set; } = string.Empty;

        public virtual string AuthWSClientSecret { get; set; } = string.Empty;
    }
}
