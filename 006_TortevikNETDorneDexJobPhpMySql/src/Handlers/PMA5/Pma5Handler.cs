/*
 * Adapts PmaHandlerBase to phpMyAdmin 5.x. It logs in here and passes the base class's Token and
 * InstanseIndex to Pma5Helper for scripts, uploads, database lists and exports. Login fetches the
 * endpoint with basic credentials and picks the server index. It then reads the session cookie and
 * page token, submits the login form and checks the reply for a captcha or login errors before
 * taking the new token. A 401 falls back to basic authentication alone, and upload errors are
 * parsed with the PMA4 helper.
 */
using Newtonsoft.Json;
using NLog;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Common.Helper;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.PMA3.Helpers;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.PMA4.Helpers;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.PMA5.Helpers;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping;
using Tortevik.NET.DorneDex.Job.PhpMySql.Scraping.Export;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.PMA5
{
    internal class Pma5Handler : PmaHandlerBase
    {
        #region public
        public Pma5Handler(string endPoint)
            : base(endPoint)
        {
        }

        #region Public methonds

        /// <summary>
        /// The helper's reply is JSON, and a false Success raises InvalidOperationException
        /// carrying the inner XML of its Error field.
        /// </summary>
        public override void ExecuteScript(string script, CancellationToken cancellationToken)
        {
            var scriptResult = Pma5Helper.ExecuteScript(Token, script, cancellationToken);
            ExecuteScriptResponse response = JsonConvert.DeserializeObject<ExecuteScriptResponse>(scriptResult);
            if (!response.Success)
            {
                throw new System.InvalidOperationException(ExportHelper.ExtractInnerXml(response.Error));
            }
        }

        /// <summary>
        /// Each key/value pair from VersionHelper becomes a child element named by its key under
        /// PhpMyAdminVersionInfo.
        /// </summary>
        public override XElement GetLongVersion(CancellationToken cancellationToken)
        {
            var logger = Log;
            logger.Debug("{0}. Begin.", nameof(GetLongVersion));
            var result = new XElement("PhpMyAdminVersionInfo");
            var versions = VersionHelper.GetVersion(Token, GetAuthQuery());
            foreach (var version in versions)
            {
                result.Add(new XElement(version.Key, version.Value));
            }
            logger.Debug("{0}. Return: \"{1}\".", nameof(GetLongVersion), result);
            return result;
        }

        /// <summary>
        /// The upload's response text is passed to the PMA4 parser, which decides whether it
        /// reports an error.
        /// </summary>
        public override void UploadZip(FileInfo commpressedFile, CancellationToken cancellationToken)
        {
            string result = Pma5Helper.ExecuteUploadBackup(Token, commpressedFile, cancellationToken);
            Pma4ErrorParseHelper.CheckUploadBackupError(result);
        }

        public override string VersionRange() => "5.*";

        public override string[] GetDatabases(CancellationToken cancellationToken)
        {
            return Pma5Helper.GetDatabases(Token, InstanseIndex, cancellationToken);
        }
        
        public override void ExportBackup(string dbName, ExportOption exportOption, Impl.PhpMyAdminBackupOptions phpMyAdminBackupOptions, CancellationToken cancellationToken)
        {
            Pma5Helper.ExportBackup(Token, dbName, InstanseIndex, exportOption, phpMyAdminBackupOptions, cancellationToken);
        }
        #endregion

        #endregion
        #region protected

        /// <summary>
        /// Both out values are assigned before the try, so the 401 fallback in the catch block can
        /// still return them. The login page is fetched, the login query sent twice and the second
        /// reply inspected. A captcha or a returned login form ends in InvalidOperationException,
        /// and otherwise the token comes from the post-login page.
        /// </summary>
        protected override void DoAuthenticate(string login, string password, string mySqlInstanceName, out string token, out int instanseIndex, out Scraper scraper, CancellationToken cancellationToken)
        {
            var logger = Log;
            // Only the login length and the password's hash code are logged, not the values.
            logger.Debug("{0}. Begin. Login: \"{1}\"; Password.HashCode: \"{2}\".", nameof(DoAuthenticate), login.Length, password?.GetHashCode());
            scraper = new Scraper();
            // Index 1 is the default, which GetAuthQuery sends without a server parameter. It
            // stays 1 if a failure comes before GetInstanseIndex.
            instanseIndex = 1;
            try
            {
                // The same credentials serve both HTTP basic authentication and the phpMyAdmin
                // login form.
                scraper.BasicUser = login;
                scraper.BasicPassword = password;

                logger.Trace("{0}. EndPoint: \"{1}\".", nameof(DoAuthenticate), EndPoint);
                var content = scraper.Get(EndPoint, cancellationToken);
                logger.Debug("{0}. Content.Length: \"{1}\".", nameof(DoAuthenticate), content.Data?.Length);
                logger.Trace("{0}. Content: {1}", nameof(DoAuthenticate), content);

                instanseIndex = HttpWebHelper.GetInstanseIndex(content, mySqlInstanceName);

                logger.Debug("{0}. Parse session.", nameof(DoAuthenticate));
                // The session is the value of the first cookie named phpMyAdmin or
                // phpMyAdmin_https, matched without regard to case, and is null when neither
                // exists.
                var session = scraper.Cookies.GetCookies(new System.Uri(EndPoint)).Cast<System.Net.Cookie>().FirstOrDefault(cookie => cookie.Name.Equals("phpMyAdmin", System.StringComparison.InvariantCultureIgnoreCase) || cookie.Name.Equals("phpMyAdmin_https", System.StringComparison.InvariantCultureIgnoreCase))?.Value;
                logger.Debug("{0}. Parse session compleate. Session: \"{1}\".", nameof(DoAuthenticate), session);

                logger.Debug("{0}. Extracting token...", nameof(DoAuthenticate));
                var extractToken = HttpWebHelper.ExtractToken(content.ToString());
                logger.Debug("{0}. Token value: \"{1}\".", nameof(DoAuthenticate), extractToken);

                logger.Debug("{0}. Prepare auth query.", nameof(DoAuthenticate));
                // ParseQueryString(string.Empty) yields a collection whose ToString produces a
                // URL-encoded query string.
                var queryCol = System.Web.HttpUtility.ParseQueryString(string.Empty);
                queryCol.Add("pma_username", login);
                queryCol.Add("pma_password", password);
                queryCol.Add("set_session", session);
                queryCol.Add("target", "index.php");
                queryCol.Add("server", instanseIndex.ToString());

                if (string.IsNullOrEmpty(extractToken))
                {
                    logger.Debug("{0}. Token not found.", nameof(DoAuthenticate));
                }
                else
                {
                    // The token is read from page markup, so HTML entities in it are decoded
                    // before it is sent.
                    var decodeToken = System.Web.HttpUtility.HtmlDecode(extractToken);
                    logger.Debug("{0}. Token.Length: \"{1}\".", nameof(DoAuthenticate), decodeToken.Length);
                    queryCol.Add("token", decodeToken);
                }

                var authQuery = queryCol.ToString();
                logger.Trace("{0}. Request authorized cookie. Query.Length: \"{1}\".", nameof(DoAuthenticate), authQuery.Length);
                // The first reply is discarded, and only the reply to the repeated request is
                // inspected below.
                scraper.Get(EndPoint, authQuery, cancellationToken);

                logger.Trace("{0}. Authorize.", nameof(DoAuthenticate));
                content = scraper.Get(EndPoint, authQuery, cancellationToken);
                var refreshData = content.ToString();
                logger.Debug("{0}. Complete. Content.Length: \"{1}\".", nameof(DoAuthenticate), refreshData.Length);
                logger.Trace($"{{0}}. Complete. Content:{System.Environment.NewLine}{{1}}", nameof(DoAuthenticate), refreshData);
                // Seeing the login form again means the login failed. At most the last two "error"
                // divs are kept, so three divs give the second and third, and their tags are
                // stripped and joined with newlines.
                if (refreshData.Contains("recaptcha"))
                {
                    throw new System.InvalidOperationException(global::Net.Tortevik.DorneDex.Client.Resources.Data.Strings.Dst_PhpMyAdminRecapchaError);
                }
                else if (refreshData.Contains(@"name=""login_form"""))
                {
                    {
                        System.Collections.Generic.IEnumerable<HtmlContent> error = content.GetTagContentsByAttrVal("div", "class", "error");
                        if (error.Count() > 2)
                        {
                            error = error.Skip(error.Count() - 2);
                        }
                        throw new System.InvalidOperationException(error.Any() ? string.Join(System.Environment.NewLine, error.Select(x => System.Text.RegularExpressions.Regex.Replace(x.ToString(), "<.*?>", string.Empty).Trim())) : "Unexpected response.");
                    }
                }

                logger.Debug($"{{0}}. Extracting token...");
                // The token on the post-login page replaces the pre-login one and is the one
                // handed back.
                var extractTokenAuth = HttpWebHelper.ExtractToken(refreshData);
                logger.Debug("{0}. Token: \"{1}\".", nameof(DoAuthenticate), extractTokenAuth);
                token = System.Web.HttpUtility.HtmlDecode(extractTokenAuth);
                logger.Debug("{0}. OutToken: \"{1}\"; OutScraper: \"{2}\".", nameof(DoAuthenticate), token, scraper);
            }
            catch (System.Net.WebException webExc)
            {
                logger.Error(webExc, nameof(DoAuthenticate));
                // A 401 is recognised by "401" in the message or a protocol-error response with
                // status Unauthorized. The page is then fetched again with basic credentials and
                // its token used. instanseIndex keeps whatever value it had reached before the
                // failure.
                if (webExc.Message.Contains("401") ||
                    (webExc.Status == System.Net.WebExceptionStatus.ProtocolError && ((System.Net.HttpWebResponse)webExc.Response).StatusCode == System.Net.HttpStatusCode.Unauthorized))
                {
                    scraper.BasicUser = login;
                    scraper.BasicPassword = password;
                    var content = scraper.Get(EndPoint, cancellationToken);
                    var extractTokenAuth = HttpWebHelper.ExtractToken(content.ToString());
                    logger.Debug("{0}. Token: \"{1}\".", nameof(DoAuthenticate), extractTokenAuth);
                    token = System.Web.HttpUtility.HtmlDecode(extractTokenAuth);
                }
                else
                {
                    logger.Debug("{0}. Unknow error. Rethrow the exception.", nameof(DoAuthenticate));
                    // Other web errors are rethrown with their stack. Exceptions of other types,
                    // such as the captcha and login errors above, pass through this handler
                    // untouched.
                    throw;
                }
            }
            logger.Debug("{0}. Return.", nameof(DoAuthenticate));
        }

        #endregion

        #region private
        private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();

        #endregion
    }
}
