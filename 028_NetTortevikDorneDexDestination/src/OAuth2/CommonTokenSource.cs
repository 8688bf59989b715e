/*
 * Supplies OAuth2 tokens to destinations through two replaceable static delegates, one that gets a
 * token and one that resets it. InitializeSource installs defaults that ask a local WCF service,
 * keyed by the configuration Id. GetToken and ResetToken only log around whichever delegate is
 * current and tolerate a null one. Because initialization runs only once, a custom handler
 * assigned before the first InitializeSource call is overwritten, while one assigned after it
 * stays in place.
 */
using System;
using NLog;
using Net.Tortevik.Client.Common.Auth;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Log.Communication;
using Net.Tortevik.DorneDex.Log.OAuth;
using Net.Tortevik.DorneDex.Tools.Wcf;

namespace Net.Tortevik.DorneDex.Destination.OAuth2 {
    /// <summary>
    /// Источник токена для <see cref="OAuth2Authorization"/> аутентификации.
    /// </summary>
    public static class CommonTokenSource {
        #region Init

        /// <summary>
        /// Set once the defaults are assigned, so any later InitializeSource call returns at once.
        /// </summary>
        private static Boolean _isInitialized;

        /// <summary>
        /// Инициализация источника. Делегаты получения и сброса токена назначаются по умолчанию.
        /// </summary>
        public static void InitializeSource() {
            if (_isInitialized)
                return;
            RequestToken = config => {
                TokenInfo token = WcfExtensions.UsingF<IOAuth2Source, TokenInfo>(
                    LocalChannels.CreateOAuth2SourceChannelFactory(),
                    f => f.GetToken(config.Id), true, 3, 1000);
                // A null reply from the service is passed on as null rather than wrapped.
                if (token == null)
                    return null;
                // Copies only these four fields into a new SimpleTokenInfo instead of returning
                // the service's object.
                return new SimpleTokenInfo
                {
                    AccessToken = token.AccessToken,
                    CreatedAt = token.CreatedAt,
                    ExpiresAt = token.ExpiresAt,
                    TokenType = token.TokenType
                };
            };
            RequestResetToken = config => WcfExtensions.UsingA<IOAuth2Source>(
                LocalChannels.CreateOAuth2SourceChannelFactory(),
                f => f.ResetToken(config.Id), true, 3, 1000);
            _isInitialized = true;
        }

        #endregion

        #region Get token

        /// <summary>
        /// Метод получения токена.
        /// Может быть перехвачен через присвоение <see cref="RequestToken"/>.
        /// </summary>
        public static Func<IConfiguration, ITokenInfo> RequestToken { get; set; }

        /// <summary>
        /// Метод получения токена.
        /// По умолчанию возвращает результат <see cref="RequestToken"/>.
        /// Может быть перехвачен через присвоение <see cref="RequestToken"/>.
        /// </summary>
        /// <param name="configuration">
        /// Конфигурация, передающая запрос.
        /// </param>
        public static ITokenInfo GetToken(IConfiguration configuration) {
            // Reads the logger once, since the Log property asks LogManager on every access.
            Logger l = Log;
            // Reads configuration here, before any handler runs, so configuration must not be
            // null.
            l.Debug(
                "{0}. Begin. DestinationTypeId: \"{1}\"; DestinationId: \"{2}\".",
                nameof(GetToken), configuration.DestinationTypeId, configuration.Id);
            ITokenInfo result;
            // Copies the delegate to a local so that the null check and the call use the same
            // handler even if it is reassigned meanwhile.
            Func<IConfiguration, ITokenInfo> del = RequestToken;
            if (del == null) {
                l.Warn("{0}. RequestToken handler is null.", nameof(GetToken));
                result = null;
            } else {
                l.Debug("{0}. Running RequestToken handler...", nameof(GetToken));
                result = del(configuration);
            }
            // Logs only lengths and times, never the token text; with a null result every value
            // logs as empty.
            l.Debug(
                "{0}. Return. AccessToken.Length: \"{1}\"; RefreshToken.Length: \"{2}\"; CreatedAt: \"{3}\"; ExpiresAt: \"{4}\".",
                nameof(GetToken), result?.AccessToken?.Length, result?.RefreshToken?.Length,
                result?.CreatedAt, result?.ExpiresAt);
            return result;
        }

        #endregion

        #region Reset token

        /// <summary>
        /// Вызывается для сброса токена.
        /// </summary>
        public static Action<IConfiguration> RequestResetToken { get; set; }

        /// <summary>
        /// Может быть вызван для сброса токена.
        /// По умолчанию вызывает текущий обработчик <see cref="RequestResetToken"/>.
        /// </summary>
        /// <param name="configuration">
        /// Конфигурация, передающая запрос.
        /// </param>
        public static void ResetToken(IConfiguration configuration) {
            Logger l = Log;
            l.Debug(
                "{0}. Begin. DestinationTypeId: \"{1}\"; DestinationId: \"{2}\".",
                nameof(ResetToken), configuration.DestinationTypeId, configuration.Id);
            // With no handler, only a warning is logged and nothing is reset.
            Action<IConfiguration> del = RequestResetToken;
            if (del == null)
                l.Warn("{0}. ResetToken handler is null.", nameof(ResetToken));
            else {
                l.Debug("{0}. Running ResetToken handler...", nameof(ResetToken));
                del(configuration);
            }
            l.Debug("{0}. Return.", nameof(ResetToken));
        }

        #endregion

        #region Log

        private static Logger Log {
            get {
                // GetCurrentClassLogger names the logger after this class.
                return LogManager.GetCurrentClassLogger();
            }
        }

        #endregion
    }
}
