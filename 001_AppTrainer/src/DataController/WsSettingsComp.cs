/*
 * Persists web-service settings (API path, client id and client secret) in the platform settings
 * store returned by CrossSettings.Current. Each value sits under a fixed key and has a fallback in
 * a readonly field. The properties override members of WSSettingsCore and read the store on every
 * access, so a value once set stays until it is overwritten. The shared object lives in the base
 * field _instance, and Instance creates it on demand by calling Initialize.
 */
#region Usings

using Plugin.Settings;
using Plugin.Settings.Abstractions;
using AppTrainer.Core.DataControllerCore;

#endregion

namespace AppTrainer.DataController
{
    public class WsSettingsComp : WSSettingsCore
    {
        #region Methods

        public static void Initialize()
        {
            Initialize<WsSettingsComp>();
        }

		#endregion

		#region Properties

		public static WsSettingsComp Instance
		{
			get
			{
                // Initialize runs whenever _instance is null or holds another type. The "as" cast
                // then returns null if _instance is still not a WsSettingsComp.
                if (!(_instance is WsSettingsComp))
                {
                    Initialize();
                }
                return _instance as WsSettingsComp;
			}
		}

		public static WsSettingsComp VererberbteSettings
		{
			get
			{
				// No initialization happens here, so this is null until Instance or Initialize has
				// set _instance.
				return _instance as WsSettingsComp;
			}
		}

		static ISettings AppSettings
		{
			get
			{
				return CrossSettings.Current;
			}
		}

		/// <summary>
		/// Renaming a key makes earlier saved values unreachable, and the getter falls back to its
		/// default.
		/// </summary>
		private const string UrlPathApiKey = "ws_url_path_api_key1";
        private const string AuthWsClientIdKey = "ws_auth_client_id_key";
        private const string AuthWsClientSecretKey = "ws_auth_client_secret_key";

		public override string AppGuid => "YOUR_APP_GUID";

		readonly string UrlPathAPIDefault = "api";
		public override string UrlPathAPI
		{
			get
			{
				// Returns the stored value, or "api" when nothing has been saved under the key.
				return AppSettings.GetValueOrDefault(UrlPathApiKey, UrlPathAPIDefault);
			}
			set
			{
				AppSettings.AddOrUpdateValue(UrlPathApiKey, value);
			}
		}

		readonly string AuthWSClientIdDefault = "appTrainer";
        public override string AuthWSClientId
        {
            get
            {
                return AppSettings.GetValueOrDefault(AuthWsClientIdKey, AuthWSClientIdDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(AuthWsClientIdKey, value);
            }
        }

		readonly string AuthWSClientSecretDefault = "YOUR_CLIENT_SECRET";
        public override string AuthWSClientSecret
        {
            get
            {
                return AppSettings.GetValueOrDefault(AuthWsClientSecretKey, AuthWSClientSecretDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(AuthWsClientSecretKey, value);
            }
        }

        #endregion
    }
}
