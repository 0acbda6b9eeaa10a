/*
 * Manages the app's login state. It gets token pairs from the web service through DataManagerCore
 * and keeps the tokens, username, server and per-user profiles in Akavache's UserAccount cache. It
 * also serves a current access token, refreshing it with the refresh token once it has lapsed. The
 * fields _authTokens and _authUser mirror the cache and are reloaded when null, while LogoutAsync
 * clears both the cache entries and the fields. GetAuthUserAsync needs a server URL, a cached
 * username and a valid refresh token before it returns a profile, fetching it from the server once
 * and from cache afterwards. The Check methods return an empty string on success and a localized
 * message when offline.
 */
namespace AppTrainer.Core.DataControllerCore
{
    using System;
    using Akavache;
    using DtoModelsCore;
    using System.Threading.Tasks;
    using System.Reactive;
    using System.Reactive.Linq;
    using Exceptions;
    using Resources;

    public class AuthManager
    {
        /// <summary>
        /// In-memory copy of the cached token pair. Null means it is not loaded yet or the user
        /// logged out, and GetAuthTokenAsync and GetRefreshTokenAsync then reload it from cache.
        /// </summary>
        private AuthTokens _authTokens;
        private AuthUser _authUser;

        /// <summary>
        /// True while one caller runs a token refresh, so concurrent callers wait instead of
        /// starting a second refresh.
        /// </summary>
        private bool _isRefreshingAuthToken;

        private readonly object _refreshLock = new object();

        /// <summary>
        /// When true, GetAuthUserAsync reads the profile from cache instead of asking the server.
        /// It is set after a successful server fetch and cleared on logout or when the server
        /// returns no user.
        /// </summary>
        private bool _freshUserRequested;

        /// <summary>
        /// These three fixed keys address the token pair, username and server entries, while
        /// per-user profiles use keys built by GetCacheKeyAuthUserInfo.
        /// </summary>
        private const string AuthTokensCacheKey = "21B54921-20A4-4963-7777-BBCAFCF28847";
        private const string AuthUsernameCacheKey = "21B54921-20A4-4963-8888-BBCAFCF28847";
        private const string AuthServerCacheKey = "21B54921-20A4-4963-9999-BBCAFCF28847";

        /// <summary>
        /// Fetches a token pair for the settings, caches it, then stores the server URL through the
        /// data manager. Errors from these calls are not caught here and reach the caller as
        /// exceptions.
        /// </summary>
        public async Task<string> CheckAuthSettingsAsync(AuthSettings authSettings)
        {
            var dataManager = DataManagerCore.Instance;
            if (!DataManagerCore.IsConnected())
            {
                return TextResources.PrüfungNichtMöglichInternetVerbindungPrüfen;
            }

            var dtoToken = await dataManager.EsWSManager.GetAuthTokenAsync(authSettings).ConfigureAwait(false);
            _authTokens = MapDtoToken2Lokal(dtoToken);
            await SaveAuthTokensAsync(_authTokens).ConfigureAwait(false);

            await dataManager.SaveServerUrlAsync(authSettings.ServerUrl).ConfigureAwait(false);

            return string.Empty;
        }

        public async Task<string> CheckActiveInternetConnectionAsync()
        {
            if (!DataManagerCore.IsConnected())
            {
                return TextResources.PrüfungNichtMöglichInternetVerbindungPrüfen;
            }

            return string.Empty;
        }

        /// <summary>
        /// Passing false makes the next online GetAuthUserAsync fetch the profile from the server
        /// again, and true makes it read from cache.
        /// </summary>
        public void FreshUserRequested(bool freshUserRequested)
        {
            this._freshUserRequested = freshUserRequested;
        }

        /// <summary>
        /// Only the offline case yields a message, since the result of the service call is not
        /// inspected and any failure must surface as an exception.
        /// </summary>
        public async Task<string> CheckServerUrlAsync(string user, string serverUrl)
        {
            var dataManager = DataManagerCore.Instance;
            if (!DataManagerCore.IsConnected())
            {
                return TextResources.PrüfungNichtMöglichInternetVerbindungPrüfen;
            }

            await dataManager.EsWSManager.CheckServerUrlAsync(user, serverUrl).ConfigureAwait(false);

            return string.Empty;
        }

        /// <summary>
        /// Turns relative lifetimes into absolute UTC expiry times, shortened by 120 seconds so
        /// tokens count as expired two minutes early. Example: ExpiresIn 3600 at 10:00:00 UTC gives
        /// AccessTokenGueltigBis 10:58:00.
        /// </summary>
        private static AuthTokens MapDtoToken2Lokal(DtoAuthToken dtoToken)
        {
            return new AuthTokens
            {
                AccessToken = dtoToken.AccessToken,
                AccessTokenGueltigBis = DateTimeOffset.UtcNow.AddSeconds(dtoToken.ExpiresIn - 120),
                RefreshToken = dtoToken.RefreshToken,
                RefreshTokenGueltigBis = DateTimeOffset.UtcNow.AddSeconds(dtoToken.RefreshTokenLifetime - 120),
            };
        }

        /// <summary>
        /// Also resets the refresh flag, so a refresh can run after the next login.
        /// </summary>
        public async Task LogoutAsync()
        {
            await SaveAuthTokensAsync(null).ConfigureAwait(false);
            await BlobCache.UserAccount.InsertObject<bool>(
                "token_sent",
                false);

            await this.SaveAuthUsernameAsync(null).ConfigureAwait(false);

            this._authTokens = null;
            this._authUser = null;
            this._freshUserRequested = false;
            this._isRefreshingAuthToken = false;
        }

        /// <summary>
        /// The expiry twenty years ahead keeps the entry until it is overwritten, and LogoutAsync
        /// passes null here to blank the username.
        /// </summary>
        public async Task<Unit> SaveAuthUsernameAsync(string authUsername)
        {
            return await BlobCache.UserAccount.InsertObject(AuthUsernameCacheKey, authUsername, DateTime.Now.AddYears(20));
        }

        public async Task<Unit> SaveAuthServerAsync(string authServer)
        {
            return await BlobCache.UserAccount.InsertObject(AuthServerCacheKey, authServer, DateTime.Now.AddYears(20));
        }

        /// <summary>
        /// Null removes the entry and tolerates a missing key. Otherwise the entry expires at the
        /// later of the two expiry times, so the pair stays cached while the refresh token is
        /// usable. Example: access until 10:58 and refresh until 23:58 gives a cache expiry of
        /// 23:58.
        /// </summary>
        private static async Task<Unit> SaveAuthTokensAsync(AuthTokens authTokens)
        {
            if (authTokens == null)
            {
                try
                {
                    return await BlobCache.UserAccount.Invalidate(AuthTokensCacheKey);
                }
                catch (System.Collections.Generic.KeyNotFoundException)
                {
                    return Unit.Default;
                }
            }

            return await BlobCache.UserAccount.InsertObject(AuthTokensCacheKey, authTokens,
                authTokens.AccessTokenGueltigBis > authTokens.RefreshTokenGueltigBis ? authTokens.AccessTokenGueltigBis : authTokens.RefreshTokenGueltigBis);
        }

        /// <summary>
        /// Akavache throws KeyNotFoundException for a missing key, which is turned into null here
        /// and in the getters below.
        /// </summary>
        private static async Task<AuthTokens> GetAuthTokensAsync()
        {
            try
            {
                return await BlobCache.UserAccount.GetObject<AuthTokens>(AuthTokensCacheKey);
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                return null;
            }
        }

        public async Task<string> GetAuthUsernameAsync()
        {
            try
            {
                return await BlobCache.UserAccount.GetObject<string>(AuthUsernameCacheKey);
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                return null;
            }
        }

        public async Task<string> GetAuthServerAsync()
        {
            try
            {
                return await BlobCache.UserAccount.GetObject<string>(AuthServerCacheKey);
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Lower-casing makes lookups case-insensitive, so "UserA" and "usera" share one entry. A
        /// null userName throws here.
        /// </summary>
        private static string GetCacheKeyAuthUserInfo(string userName)
        {
            return $"cache_usr_info_{userName.ToLower()}";
        }

        internal async Task<AuthUser> GetAuthUserInfoFromCacheAsync(string userName)
        {
            try
            {
                return await BlobCache.UserAccount.GetObject<AuthUser>(GetCacheKeyAuthUserInfo(userName));
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                return null;
            }
        }

        internal async Task<Unit> SaveAuthUserInfoInCacheAsync(AuthUser authUser)
        {
            return await BlobCache.UserAccount.InsertObject(GetCacheKeyAuthUserInfo(authUser.Username), authUser, DateTime.Now.AddYears(20));
        }

        /// <summary>
        /// Loads the tokens from cache on first use, then returns the refresh token only if it is
        /// non-empty and not past its already shortened expiry. Otherwise it returns an empty
        /// string.
        /// </summary>
        internal async Task<string> GetRefreshTokenAsync()
        {
            if (this._authTokens == null)
            {
                var lokAuthTokens = await GetAuthTokensAsync().ConfigureAwait(false);
                this._authTokens = lokAuthTokens;
            }

            if (this._authTokens == null)
                return string.Empty;

            if (!string.IsNullOrEmpty(this._authTokens.RefreshToken) &&
                this._authTokens.RefreshTokenGueltigBis >= DateTimeOffset.UtcNow)
            {
                return this._authTokens.RefreshToken;
            }

            return string.Empty;
        }

        /// <summary>
        /// An empty result means no usable token: nothing is cached, refreshing is disallowed, the
        /// refresh token has expired, or the service returned null.
        /// </summary>
        public async Task<string> GetAuthTokenAsync(bool useRefreshTokenIfRequired = true)
        {
            if (this._authTokens == null)
            {
                var lokAuthTokens = await GetAuthTokensAsync().ConfigureAwait(false);
                this._authTokens = lokAuthTokens;
            }

            if (this._authTokens == null)
                return string.Empty;

            if (!string.IsNullOrEmpty(this._authTokens.AccessToken) &&
                this._authTokens.AccessTokenGueltigBis >= DateTimeOffset.UtcNow)
            {
                return this._authTokens.AccessToken;
            }

            // With false, a caller learns whether a valid access token exists without a network
            // refresh.
            if (!useRefreshTokenIfRequired)
                return string.Empty;

            // _authTokens is already loaded above, so this reads the field rather than the cache.
            var refreshToken = await GetRefreshTokenAsync().ConfigureAwait(false);
            if (string.IsNullOrEmpty(refreshToken))
                return string.Empty;

            // The flag admits only one caller to the refresh request. It is checked and set under
            // a lock, so only one thread can start a refresh at a time.
            var ownsRefresh = false;
            lock (this._refreshLock)
            {
                if (this._isRefreshingAuthToken == false)
                {
                    this._isRefreshingAuthToken = true;
                    ownsRefresh = true;
                }
            }

            try
            {
                if (ownsRefresh)
                {
                    var newAuthTokens = await DataManagerCore.Instance.EsWSManager.RefreshAuthTokenAsync(refreshToken).ConfigureAwait(false);

                    if (newAuthTokens != null)
                    {
                        this._authTokens = MapDtoToken2Lokal(newAuthTokens);
                        // Saving to cache matters because waiting callers reread the cache, not
                        // the field.
                        await SaveAuthTokensAsync(this._authTokens).ConfigureAwait(false);

                        return this._authTokens.AccessToken;
                    }
                }
                else
                {
                    // Callers that did not start the refresh wait five seconds and then take
                    // whatever the cache holds at that moment, which may still be the old token.
                    await Task.Delay(5000).ConfigureAwait(false);

                    var lokAuthTokens = await GetAuthTokensAsync().ConfigureAwait(false);
                    this._authTokens = lokAuthTokens;

                    return this._authTokens == null ? string.Empty : this._authTokens.AccessToken;
                }
            }
            finally
            {
                // Only the caller that started the refresh clears the flag, once its refresh ends.
                if (ownsRefresh)
                {
                    this._isRefreshingAuthToken = false;
                }
            }

            // Reached only when the refresh owner got null from the service.
            return string.Empty;
        }

        /// <summary>
        /// Gets the current user synchronous.
        /// </summary>
        /// <returns>The current user synchronous.</returns>
        public AuthUser GetAuthUserSync()
        {
            try
            {
                // Runs the async version on the thread pool and blocks for the result. It rethrows
                // the inner exception so callers see the original exception type rather than
                // AggregateException.
                return Task.Run(async () => await GetAuthUserAsync().ConfigureAwait(false)).Result;
            }
            catch (AggregateException ae)
            {
                throw ae.InnerException;
            }
        }

        /// <summary>
        /// Throws esUnauthorizedAccessException with the username in the message when no profile is
        /// cached. Otherwise it calls SetShortValidationBreak on the profile before returning it.
        /// </summary>
        private async Task<AuthUser> ReadAuthUserFromCacheAsync(string userName)
        {
            var lokAuthUser =await GetAuthUserInfoFromCacheAsync(userName).ConfigureAwait(false);
            this._authUser = lokAuthUser;
            if (this._authUser == null)
            {
                throw new esUnauthorizedAccessException(string.Format(TextResources.MeldungEsUserAusCache, userName));
            }
            this._authUser.SetShortValidationBreak();

            return this._authUser;
        }

        /// <summary>
        /// Gets the current user asynchronously.
        /// </summary>
        /// <returns>The current user asynchronous.</returns>
        public async Task<AuthUser> GetAuthUserAsync()
        {
            // Checks run in order: server URL, username, then refresh token. Each failure throws,
            // but the outer catch turns every exception into a null result.
            try
            {
                var dataManager = DataManagerCore.Instance;
                var serverUrl = await dataManager.GetServerUrlAsync().ConfigureAwait(false);
                if (string.IsNullOrEmpty(serverUrl))
                {
                    throw new esConfigException(TextResources.MeldungGetAuthUserAsyncEsConfigException);
                }

                var authUsername = await GetAuthUsernameAsync().ConfigureAwait(false);
                if (string.IsNullOrEmpty(authUsername))
                {
                    throw new esUnauthorizedAccessException(TextResources.MeldungGetAuthUserAsyncEsUnauthorizedAccessException);
                }

                var refreshToken = await GetRefreshTokenAsync().ConfigureAwait(false);
                if (string.IsNullOrEmpty(refreshToken))
                {
                    throw new esUnauthorizedAccessException(TextResources.MeldungGetAuthUserAsyncGetRefreshToken);
                }

                // When offline, returns the cached profile or null and leaves _freshUserRequested
                // unchanged.
                if (!DataManagerCore.IsConnected())
                {
                    var tempUser = await GetAuthUserInfoFromCacheAsync(authUsername).ConfigureAwait(false);
                    this._authUser = tempUser;
                    if (this._authUser == null)
                    {
                        return null;
                    }

                    return this._authUser;
                }

                try
                {
                    // The first online call after logout or FreshUserRequested(false) asks the
                    // server, and later calls use the cache.
                    if (!this._freshUserRequested)
                    {
                        // This may trigger a refresh, and an empty token is still passed on to
                        // GetUserAsync.
                        var authToken = await GetAuthTokenAsync().ConfigureAwait(false);

                        var dtoUser = await dataManager.EsWSManager.GetUserAsync(serverUrl, authToken, authUsername).ConfigureAwait(false);

                        if (dtoUser != null)
                        {
                            this._authUser = new AuthUser()
                            {
                                Username = dtoUser.Username,
                                Eskey = dtoUser.ESKEY,
                                KontaktEskey = dtoUser.KontaktESKEY,
                                ContactId = dtoUser.ContactId,
                                ActiveDirectory = dtoUser.ActiveDirectory,
                                ContactAdressExistent = dtoUser.ContactAdressExistent,
                                ContactAdress = dtoUser.ContactAdress,
                                PasswordChangeNeeded = dtoUser.PasswordChangeNeeded,
                            };

                            // Caching lets offline calls and later calls return this profile.
                            await SaveAuthUserInfoInCacheAsync(this._authUser).ConfigureAwait(false);
                            this._freshUserRequested = true;

                            return this._authUser;
                        }

                        // Keeping the flag false makes the next call try the server again.
                        this._freshUserRequested = false;

                        return null;
                    }

                    // Returns null if no profile was ever cached for this username.
                    var tempUser = await GetAuthUserInfoFromCacheAsync(authUsername).ConfigureAwait(false);
                    this._authUser = tempUser;
                    return this._authUser;
                }
                catch (esServerNotFoundException)
                {
                    // A missing server yields null here, and every other exception reaches the
                    // outer catch, which also yields null.
                    return null;
                }
            }
            catch (Exception)
            {
                // hier muss der Aufrufer sich selbst in Resolve-Funktion um den weiteren Ablauf kümmern
            }


            return null;
        }
    }
}
