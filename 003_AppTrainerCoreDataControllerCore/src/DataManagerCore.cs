namespace AppTrainer.Core.DataControllerCore
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using Akavache;

    /// <summary>
    /// Base of the app's data manager: holds the web-service manager, the one AuthManager and the
    /// server address in use.
    /// </summary>
    public class DataManagerCore
    {
        private const string ServerUrlCacheKey = "cache_server_url";
        private const string FirstExecutionCacheKey = "cache_first_execution_done";

        private readonly AuthManager _esAuthManager = new AuthManager();

        protected static DataManagerCore _instance;

        protected WsManagerCore _esWSManager;

        private string _serverUrl;

        public static void Initialize()
        {
            _instance = new DataManagerCore();
        }

        /// <summary>
        /// Never creates an instance itself, so a subclass that initialized first stays in place.
        /// </summary>
        public static DataManagerCore Instance => _instance;

        public WsManagerCore EsWSManager
        {
            get
            {
                InitializeEsWSManager();
                return _esWSManager;
            }
        }

        public WsManagerCore EsWsManager => EsWSManager;

        protected virtual void InitializeEsWSManager()
        {
            if (_esWSManager == null)
                _esWSManager = new WsManagerCore();
        }

        public AuthManager EsAuthManager => _esAuthManager;

        /// <summary>
        /// True while a network interface is up; the loopback counts, so a server on this machine is
        /// reachable.
        /// </summary>
        public static bool IsConnected()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
        }

        public static DateTimeOffset GetCacheMaxValidationTime()
        {
            return DateTimeOffset.Now.AddDays(7);
        }

        public static DateTimeOffset GetMaxPicValidation()
        {
            return DateTimeOffset.Now.AddDays(30);
        }

        /// <summary>
        /// The server address saved at the last successful sign-in, or "" when there is none.
        /// </summary>
        public async Task<string> GetServerUrlAsync()
        {
            if (string.IsNullOrEmpty(_serverUrl))
            {
                try
                {
                    _serverUrl = await BlobCache.UserAccount.GetObject<string>(ServerUrlCacheKey);
                }
                catch (KeyNotFoundException)
                {
                    return string.Empty;
                }
            }

            return _serverUrl ?? string.Empty;
        }

        public string GetServerUrlSync()
        {
            return Task.Run(async () => await GetServerUrlAsync().ConfigureAwait(false)).Result;
        }

        public async Task SaveServerUrlAsync(string serverUrl)
        {
            _serverUrl = serverUrl;
            await BlobCache.UserAccount.InsertObject(ServerUrlCacheKey, serverUrl, DateTimeOffset.Now.AddYears(20));
        }

        /// <summary>
        /// True only on the very first call (the app's first start); each call records that the
        /// first run is over, also when it is called again after a logout.
        /// </summary>
        public async Task<bool> IsFirstExecution()
        {
            try
            {
                await BlobCache.UserAccount.GetObject<bool>(FirstExecutionCacheKey);
                return false;
            }
            catch (KeyNotFoundException)
            {
                await BlobCache.UserAccount.InsertObject(FirstExecutionCacheKey, true, DateTimeOffset.Now.AddYears(20));
                return true;
            }
        }
    }
}
