/*
 * Wraps the msparser HTTP layer so the rest of the API can reach a search server over HTTP.
 * UrlHelper is stateless. It builds ms_connection_settings from three things: a session id, a
 * proxy (taken from the server's settings or found for the URL), and HTTP credentials from
 * PurifierPasswordManager. It also has plain HttpWebRequest download and URI-building helpers.
 * MascotConnection holds one server's settings, client and session. It creates them in Login or
 * SetSessionID, checks them in checkSession, and frees them in Dispose. Failures are reported
 * through ErrorCode and ErrorMessage rather than exceptions, so callers should check IsValid or
 * the returned LastLoginResultCode after each call.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Collections.Generic;
using System.Collections.Specialized;
using quasanix.msparser;
using quasanix.purifier_api.settings;
using quasanix.purifier_api.resources;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using PurifierApiExtensionMethods;


namespace quasanix.purifier_api.web
{
    /// <summary>
    /// Static helpers only; no state is kept between calls, so each call builds fresh settings and
    /// helpers.
    /// </summary>
    public class UrlHelper
    {
        /// <summary>
        /// The returned helper carries the settings from GetConnectionSettings for the same uri,
        /// session id and server, so its proxy and authentication match that lookup.
        /// </summary>
        public static ms_http_helper GetHTTPHelper(Uri uri, string sessionid = null, MascotServer server = null)
        {
            return new ms_http_helper(uri.ToString(), GetConnectionSettings(uri, sessionid, server));
        }

        /// <summary>
        /// When a server is given, its own proxy settings are used and no proxy is looked up for
        /// the uri. Only when server is null is the proxy discovered through GetProxy. HTTP
        /// credentials are looked up in both cases, keyed by the server URL without the CGI part,
        /// or by the full uri when there is no server.
        /// </summary>
        public static ms_connection_settings GetConnectionSettings(Uri uri, string sessionid = null, MascotServer server = null)
        {
            VectorString vProxies, vUsernames, vPasswords;

            ms_connection_settings connection_settings = new ms_connection_settings();
            // A null, empty or whitespace session id leaves the settings without a session id.
            if (!string.IsNullOrWhiteSpace(sessionid))
            {
                connection_settings.setSessionID(sessionid);
            }

            if (server != null)
            {
                // The server's proxy type is copied first, so a non-manual type still reaches the
                // settings when the manual block below is skipped.
                connection_settings.setProxyServerType(server.ProxyType);

                string proxy_url;
                string proxy_username;
                string proxy_password;
                // Short-circuit order matters: GetProxy fills proxy_url only when the type is
                // manual, and the null/blank check runs only after it returns true. Blank
                // usernames and passwords are not applied.
                if (server.ProxyType == ms_connection_settings.PROXY_TYPE.Use_Proxy_Manual &&
                    server.GetProxy(out proxy_url, out proxy_username, out proxy_password) &&
                    !proxy_url.IsNullOrWhiteSpace())
                {
                    ErrorCodes_e.DB1_PROXY_SERVER.LogMessage(ms_loggingmonitor.Source_e.PURIFIER_LOG, proxy_url);
                    connection_settings.setProxyServer(proxy_url);
                    if (!proxy_username.IsNullOrWhiteSpace())
                    {
                        connection_settings.setProxyUsername(proxy_username);
                    }
                    if (!proxy_password.IsNullOrWhiteSpace())
                    {
                        connection_settings.setProxyPassword(proxy_password);
                    }

                    connection_settings.setProxyServerType(ms_connection_settings.PROXY_TYPE.Use_Proxy_Manual);
                }
            }
            else if (GetProxy(uri.ToString(), out vProxies, out vUsernames, out vPasswords) && vProxies.Count > 0)
            {
                connection_settings.setProxyServer(vProxies[0]);
                ErrorCodes_e.DB1_PROXY_SERVER.LogMessage(ms_loggingmonitor.Source_e.PURIFIER_LOG, vProxies[0]);
                if (vUsernames.Count > 0)
                {
                    connection_settings.setProxyUsername(vUsernames[0]);
                }
                if (vPasswords.Count > 0)
                {
                    connection_settings.setProxyPassword(vPasswords[0]);
                }
            }

            // An empty username is passed, so the lookup depends only on the type and the key
            // string.
            PurifierPasswordManager.PurifierPassword password = PurifierPasswordManager.GetPasswordManager().GetPassword(
                PasswordType_e.HTTP_AUTHENTICATION, (server != null) ? server.ServerWithoutCGI() : uri.ToString(), "", true);
            // The username is set whenever a stored entry exists, even if it is blank; the
            // password only when it is not blank.
            if (password != null)
            {
                connection_settings.setHttpUsername(password.Username);
                if (!password.Password.IsNullOrWhiteSpace())
                    connection_settings.setHttpPassword(password.Password);
            }

            return connection_settings;
        }

        /// <summary>
        /// Runs one GET through ms_http_helper and returns its status object; the body comes back
        /// through sResponse even when the status is not OK.
        /// </summary>
        public static ms_http_helper_return DownloadTextPage(Uri uri, string action, ms_connection_settings connectionSettings, out string sResponse)
        {
            string sUri = uri.ToString();
            if (sUri.EndsWith("/") && !action.IsNullOrWhiteSpace())
                sUri = sUri.TrimEnd('/');
            // The log line is built only at the most verbose level, so normal runs skip the string
            // formatting.
            if (ms_loggingmonitor.getDefaultMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.MSPARSER_ALL, ms_loggingmonitor.Source_e.PURIFIER_LOG))
            {
                ErrorCodes_e.DB2_CALLING.LogMessage(ms_loggingmonitor.Source_e.PURIFIER_LOG, string.Format("{0}{1}", uri.ToString(), action));
            }

            ms_http_helper http_helper = new ms_http_helper(sUri, connectionSettings);
            return http_helper.httpGetString(action, out sResponse);
        }

        /// <summary>
        /// Reads the whole response line by line and joins the lines with newline, which defaults
        /// to Environment.NewLine. The result has no trailing newline, e.g. lines "a" and "b" give
        /// "a" + newline + "b"; an empty body gives "". Network errors from OpenUri are not caught
        /// here.
        /// </summary>
        public static string DownloadTextPage(Uri uri, WebProxy proxy = null, Version httpVersion = null, int timeout = 60, string newline = null)
        {
            if (newline == null) newline = Environment.NewLine;

            HttpWebRequest request;
            // Open a stream and decode it into lines.
            StringBuilder builder = new StringBuilder();
            // Disposing the reader also closes the response stream returned by OpenUri.
            using (StreamReader reader = new StreamReader(OpenUri(out request, uri, proxy, httpVersion, timeout)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (builder.Length > 0) builder.Append(newline);
                    builder.Append(line);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns the response stream of an already sent request, so the caller owns and must
        /// dispose it. The timeout is given in seconds and converted to milliseconds, so the
        /// default 60 becomes 60000. A null proxy leaves the request's default proxy in place.
        /// </summary>
        public static Stream OpenUri(out HttpWebRequest request, Uri uri, WebProxy proxy = null, Version httpVersion = null, int timeout = 60)
        {
            //
            // On 2016-01-28 changed from HTTPS/1.0 to HTTPS/1.1 to resolve problem GetConfiguration from Mascot 2.5.
            // 
            if (httpVersion == null) httpVersion = HttpVersion.Version11;

            // Open the stream using a StreamReader for easy access.
            request = (HttpWebRequest)WebRequest.Create(uri);
            if (proxy != null) request.Proxy = proxy;
            request.ProtocolVersion = httpVersion;
            request.Timeout = timeout * 1000;

            return request.GetResponse().GetResponseStream();
        }

        /// <summary>
        /// Same configuration as the stream overload, but nothing is sent: the caller calls
        /// GetResponse or GetRequestStream itself.
        /// </summary>
        public static HttpWebRequest OpenUri(Uri uri, WebProxy proxy = null, Version httpVersion = null, int timeout = 60)
        {
            if (httpVersion == null)
                httpVersion = HttpVersion.Version11;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            if (proxy != null) request.Proxy = proxy;
            request.ProtocolVersion = httpVersion;
            request.Timeout = timeout * 1000;
            return request;
        }

        public static UriBuilder BuildUri(string baseUri, string[] path = null, Dictionary<string, string> parameters = null, string fragment = null)
        {
            StringBuilder uri = new StringBuilder();
            uri.Append(baseUri);
            if (!uri.ToString().EndsWith("/"))
                uri.Append("/");
            if (path != null)
            {
                for (int i = 0; i < path.Length; i++)
                {
                    if (i > 0)
                        uri.Append("/");
                    uri.Append(path[i]);
                }
            }
            UriBuilder builder = new UriBuilder(uri.ToString());

            if (parameters != null)
            {
                // ParseQueryString(string.Empty) returns an empty collection whose ToString
                // URL-encodes keys and values. Setting Query replaces any query string already
                // present in baseUri.
                NameValueCollection query = HttpUtility.ParseQueryString(string.Empty);
                foreach (string key in parameters.Keys)
                {
                    query[key] = parameters[key];
                }
                builder.Query = query.ToString();
            }

            // A blank fragment is ignored, so any fragment in baseUri stays.
            if (!string.IsNullOrWhiteSpace(fragment))
            {
                builder.Fragment = fragment;
            }

            return builder;
        }

        /// <summary>
        /// Asks ms_http_helper for the proxy configuration of the URL, using default connection
        /// settings. The return value ignores getProxyConfig's own result and is true only when at
        /// least one proxy was reported. The lists are always created, so they are never null after
        /// the call.
        /// </summary>
        public static bool GetProxy(string url, out VectorString vProxies, out VectorString vUsernames, out VectorString vPasswords)
        {
            // The URL goes through BuildUri, which adds a trailing slash before the lookup.
            UriBuilder uri_builder = UrlHelper.BuildUri(url);
            ms_connection_settings connection_settings = new ms_connection_settings();
            ms_http_helper http_helper = new ms_http_helper(uri_builder.ToString(), connection_settings);

            vProxies = new VectorString();
            vUsernames = new VectorString();
            vPasswords = new VectorString();
            http_helper.getProxyConfig(vProxies, vUsernames, vPasswords);

            return vProxies.Count > 0;
        }

        /// <summary>
        /// Turns each reported proxy into a WebProxy, in the reported order. The list is empty when
        /// getProxyConfig returns false or reports nothing.
        /// </summary>
        public static List<WebProxy> GetProxy(string url)
        {
            List<WebProxy> proxies = new List<WebProxy>();
            UriBuilder uri_builder = UrlHelper.BuildUri(url);
            ms_connection_settings connection_settings = new ms_connection_settings();
            ms_http_helper http_helper = new ms_http_helper(uri_builder.ToString(), connection_settings);

            VectorString vProxies = new VectorString();
            VectorString vUsernames = new VectorString();
            VectorString vPasswords = new VectorString();
            if (http_helper.getProxyConfig(vProxies, vUsernames, vPasswords))
            {
                for (int i = 0; i < vProxies.Count; i++)
                {
                    string proxy_url = vProxies[i];
                    if (!proxy_url.StartsWith("http://") && proxy_url.IndexOf("://") < 0)
                    {
                        proxy_url = string.Format("http://{0}", proxy_url);
                    }
                    UriBuilder builder = BuildUri(proxy_url);
                    ErrorCodes_e.DB1_PROXY_SERVER.LogMessage(ms_loggingmonitor.Source_e.PURIFIER_LOG, builder.Uri.ToString());
                    // Credentials are attached only when the username at the same index is not
                    // empty; BypassOnLocal is false, so local addresses also go through the proxy.
                    if (vUsernames.Count > i && !string.IsNullOrEmpty(vUsernames[i]))
                    {
                        ICredentials credentials = new NetworkCredential(vUsernames[i], vPasswords[i]);
                        proxies.Add(new WebProxy(builder.Uri, false, null, credentials));
                    }
                    else
                    {
                        proxies.Add(new WebProxy(builder.Uri));
                    }
                }
            }

            return proxies;
        }
    }

    /// <summary>
    /// Holds one connection to one server. The settings, client and session are null until Login or
    /// SetSessionID creates them, and Dispose releases all three.
    /// </summary>
    public class MascotConnection : IDisposable
    {
        private ms_connection_settings connectionSettings_;
        private ms_http_client client_;
        private ms_http_client_session session_;
        private MascotServer server_;

        /// <summary>
        /// Each read makes a network request through checkSession, so the value is not cached.
        /// </summary>
        public bool IsSessionValid { get { return checkSession(); } }

        public ms_connection_settings ConnectionSettings { get { return connectionSettings_; } }

        public ms_http_client Client { get { return client_; } }

        public ms_http_client_session Session { get { return session_; } }

        public MascotServer MascotServer { get { return server_; } }

        /// <summary>
        /// A value of 0 means no error; IsValid reads only this field, not ErrorMessage.
        /// </summary>
        public int ErrorCode { get; private set; }

        public string ErrorMessage { get; private set; }

        public bool IsValid { get { return ErrorCode == 0; } }

        /// <summary>
        /// Stores the server only; no network access happens until Login or SetSessionID.
        /// </summary>
        public MascotConnection(MascotServer server)
        {
            server_ = server;
        }

        public void ClearErrors()
        {
            ErrorCode = 0;
            ErrorMessage = string.Empty;
        }

        public string GetSessionId()
        {
            // Returns "" when there is no session, so callers can test with IsNullOrWhiteSpace
            // instead of a null check.
            return (Session != null) ? Session.getSessionID() : "";
        }

        public ms_http_client.LoginResultCode LastLoginResultCode { get; private set; }

        /// <summary>
        /// Adopts a session id obtained elsewhere. It does nothing when the server has security
        /// disabled. Any current session is logged out and disposed before the new one is built.
        /// </summary>
        public void SetSessionID(string sessionId)
        {
            if (!MascotServer.IsSecurityEnabled)
                return;           

            if (Session != null)
            {
                Logout();
                session_.Dispose();
                session_ = null;
            }

            // The helper's settings already carry sessionId and the server's proxy and
            // credentials.
            session_ = new ms_http_client_session(
                UrlHelper.GetHTTPHelper(UrlHelper.BuildUri(MascotServer.URL).Uri, sessionId, MascotServer), sessionId
            );

            // Settings for the new ID are used for the server check; errors and the login result
            // are updated only when it passes, otherwise the new session stays but the earlier
            // settings are restored.
            ms_connection_settings previousSettings = connectionSettings_;
            connectionSettings_ = getConnectionSettings();
            connectionSettings_.setSessionID(sessionId);
            // checkSession reads ConnectionSettings, so the check runs with the settings just
            // built for the new id.
            if (IsSessionValid)
            {
                ClearErrors();
                LastLoginResultCode = ms_http_client.LoginResultCode.LOGIN_OK;
            }
            else
            {
                connectionSettings_ = previousSettings;
            }
        }

        /// <summary>
        /// Reuses a still-valid session when the server is ready; otherwise it drops the session,
        /// tests the server, builds new settings and a new client, and logs in with the stored
        /// credentials. Every path sets LastLoginResultCode, and exceptions are turned into
        /// ErrorCode and ErrorMessage with LOGIN_FAIL instead of being thrown.
        /// </summary>
        public ms_http_client.LoginResultCode Login()
        {
            try
            {
                // A cancelled login returns LOGIN_FAIL without changing ErrorCode or ErrorMessage.
                if (MascotServer.LoginCancellationToken != null && MascotServer.LoginCancellationToken.IsCancelRequested)
                {
                    LastLoginResultCode = ms_http_client.LoginResultCode.LOGIN_FAIL;
                    return LastLoginResultCode;
                }

                // Set when the session is valid but the server is not ready, so the second Test
                // call below passes ignoreLastStatus as true.
                bool forceTest = false;
                if (Session != null)
                {
                    if (!checkSession())
                    {
                        Logout();
                        session_.Dispose();
                        session_ = null;
                    }
                    else
                    {
                        if (MascotServer.Test(ignoreLastStatus: false) != MascotServer.ServerStatus_e.msStatusReady)
                        {
                            forceTest = true;
                        }
                        else
                        {
                            ClearErrors();
                            LastLoginResultCode = ms_http_client.LoginResultCode.LOGIN_OK;
                            return LastLoginResultCode;
                        }
                    }
                }
                // Clearing the settings here means the early returns below leave
                // ConnectionSettings null.
                if (connectionSettings_ != null)
                {
                    connectionSettings_ = null;
                }

                // Only the wrong-version and no-access statuses stop the login; any other status
                // goes on to userLogin.
                MascotServer.ServerStatus_e status = MascotServer.Test(ignoreLastStatus: forceTest);
                if (status == MascotServer.ServerStatus_e.msStatusWrongVersion)
                {
                    LastLoginResultCode = ms_http_client.LoginResultCode.LOGIN_FAIL;
                    ErrorCode = (int)ErrorCodes_e.ERR_SERVER_LOGIN_FAILED;
                    ErrorMessage = ErrorCodes_e.ERR_SERVER_LOGIN_FAILED.GetErrorString(MascotServer.URL,
                        (int)LastLoginResultCode, PurifierRes.IDS_WRONG_SERVER_VERSION);
                    return LastLoginResultCode;
                }
                else if (status == MascotServer.ServerStatus_e.msStatusCantAccess)
                {
                    LastLoginResultCode = ms_http_client.LoginResultCode.LOGIN_FAIL;
                    ErrorCode = (int)ErrorCodes_e.ERR_SERVER_LOGIN_FAILED;
                    ErrorMessage = ErrorCodes_e.ERR_SERVER_LOGIN_FAILED.GetErrorString(MascotServer.URL,
                        (int)LastLoginResultCode, PurifierRes.IDS_SERVER_NO_RESPONSE);
                    return LastLoginResultCode;
                }

                connectionSettings_ = getConnectionSettings();
                client_ = new ms_http_client(MascotServer.URL, ConnectionSettings);
                session_ = new ms_http_client_session();
                // With no stored credentials, empty strings are passed to userLogin.
                string username = string.Empty;
                string password = string.Empty;
                PurifierPasswordManager.PurifierPassword mascot_password = PurifierPasswordManager.GetPasswordManager().
                    GetPassword(PasswordType_e.MASCOT_SECURITY, MascotServer.ServerWithoutCGI(), MascotServer.Username, true);
                if (mascot_password != null)
                {
                    username = mascot_password.Username;
                    password = mascot_password.Password;
                }

                // userLogin fills session_, whose id is read below.
                ms_http_client.LoginResultCode login_result = client_.userLogin(username, password, session_);
                // A failure on a server that needs proxy authentication is reported as HTTP 407,
                // and the session id is not copied into the settings.
                if (login_result == ms_http_client.LoginResultCode.LOGIN_FAIL && MascotServer.IsProxyAuthenticationRequired())
                {
                    ErrorCode = (int)ErrorCodes_e.ERR_HTTP_ERROR_CODE;
                    ErrorMessage = ErrorCodes_e.ERR_HTTP_ERROR_CODE.GetErrorString(MascotServer.URL, 
                        PurifierRes.IDS_PROXY_AUTH_REQUIRED, 407);
                    LastLoginResultCode = login_result;
                    return LastLoginResultCode;
                }

                // The id is copied even when it is empty, so later requests use whatever the
                // session holds.
                connectionSettings_.setSessionID(Session.getSessionID());

                // A blank id is recorded and logged as a login failure. ClearErrors runs
                // afterwards, so an OK or WARNING result still ends with ErrorCode 0.
                if (!string.IsNullOrWhiteSpace(Session.getSessionID()))
                {
                    if (ms_loggingmonitor.getDefaultMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.MSPARSER_DEBUG1, ms_loggingmonitor.Source_e.PURIFIER_LOG))
                    {
                        ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.MSPARSER_DEBUG1, ms_loggingmonitor.Source_e.PURIFIER_LOG,
                            (int)ErrorCodes_e.DB1_LOGGED_IN, ErrorCodes_e.DB1_LOGGED_IN.GetErrorString(Session.getSessionID()));
                    }
                }
                else
                {
                    ErrorCode = (int)ErrorCodes_e.ERR_SERVER_LOGIN_FAILED;
                    ErrorMessage = ErrorCodes_e.ERR_SERVER_LOGIN_FAILED.GetErrorString(MascotServer.URL, 
                        (int)login_result, login_result.ToString());
                    ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.MSPARSER_ERROR, ms_loggingmonitor.Source_e.PURIFIER_LOG,
                        ErrorCode, ErrorMessage);
                }

                // Successful login?
                if (login_result == ms_http_client.LoginResultCode.LOGIN_OK || login_result == ms_http_client.LoginResultCode.LOGIN_WARNING)
                {
                    ClearErrors();
                }

                LastLoginResultCode = login_result;
                return LastLoginResultCode;
            }
            catch (Exception ex)
            {
                // The exception is mapped to the API's error codes, and both its message and its
                // stack trace are logged under that code.
                PurifierApiInternalException privateException = ex.ToPurifierException();
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.MSPARSER_ERROR, ms_loggingmonitor.Source_e.PURIFIER_LOG,
                    (int)privateException.ErrorCode, ex.Message);
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.MSPARSER_ERROR, ms_loggingmonitor.Source_e.PURIFIER_LOG,
                    (int)privateException.ErrorCode, ex.StackTrace);
                ErrorCode = (int)privateException.ErrorCode;
                ErrorMessage = privateException.Message;
                LastLoginResultCode = ms_http_client.LoginResultCode.LOGIN_FAIL;
                return LastLoginResultCode;
            }
        }

        /// <summary>
        /// Uses the server's proxy and HTTP credentials but no session id, and sets a fixed user
        /// agent on every settings object made here.
        /// </summary>
        private ms_connection_settings getConnectionSettings()
        {
            ms_connection_settings connectionSettings = UrlHelper.GetConnectionSettings(new Uri(MascotServer.URL), null, MascotServer);
            connectionSettings.setUserAgent("Mascot Distiller");
            return connectionSettings;
        }

        /// <summary>
        /// Starts as true, so a server older than 2.1.0 or one without security counts as valid
        /// without any request. Otherwise security_session.pl is asked about the current id. The
        /// session is valid only if the reply contains "Check Session" and not "Session is
        /// invalid". Any exception makes it false.
        /// </summary>
        private bool checkSession()
        {
            bool result = true;

            try
            {
                if (MascotServer.IsNewerThanOrSame(2, 1, 0) && MascotServer.IsSecurityEnabled)
                {
                    string sResponse;
                    ms_http_helper_return rc = UrlHelper.DownloadTextPage(UrlHelper.BuildUri(MascotServer.URL).Uri,
                        string.Format("security_session.pl?sessionID={0}", Session.getSessionID()),
                        ConnectionSettings, out sResponse);
                    // An OK status with a reply that lacks "Check Session" is also treated as
                    // invalid.
                    if (rc.isOk())
                    {
                        if (sResponse != null && sResponse.Contains("Check Session"))
                        {
                            if (sResponse.Contains("Session is invalid"))
                            {
                                result = false;
                            }
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        // On a failed request, any response text is logged for diagnosis before
                        // reporting invalid.
                        if (!sResponse.IsNullOrWhiteSpace())
                        {
                            ErrorCodes_e.DB2_SERVER_RESPONSE_TEXT.LogMessage(ms_loggingmonitor.Source_e.PURIFIER_LOG, sResponse);
                        }
                        result = false;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                result = false;
                PurifierApiInternalException privateException = ex.ToPurifierException();
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.MSPARSER_ERROR, ms_loggingmonitor.Source_e.PURIFIER_LOG,
                    (int)privateException.ErrorCode, ex.Message);
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.MSPARSER_ERROR, ms_loggingmonitor.Source_e.PURIFIER_LOG,
                    (int)privateException.ErrorCode, ex.StackTrace);
                return result;
            }
        }

        /// <summary>
        /// Logs out only a session with a non-blank id; the session object is neither disposed nor
        /// cleared here.
        /// </summary>
        public void Logout()
        {
            if (Session != null && !string.IsNullOrWhiteSpace(Session.getSessionID()))
            {
                ErrorCodes_e.DB1_LOGGING_OUT.LogMessage(ms_loggingmonitor.Source_e.PURIFIER_LOG, Session.getSessionID());
                Session.logout();
            }
        }

        /// <summary>
        /// WARNING counts as success, the same rule Login uses before clearing errors.
        /// </summary>
        public static bool Success(ms_http_client.LoginResultCode code)
        {
            return (code == ms_http_client.LoginResultCode.LOGIN_OK || code == ms_http_client.LoginResultCode.LOGIN_WARNING);
        }

        #region IDisposable implementation

        /// <summary>
        /// Releases everything, then suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The wrappers are released in the order session, client, settings, whether or not
        /// disposing is true. Each field is set to null, so a repeated call skips them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose managed ressources.
                ErrorMessage = null;
            }

            // Dispose unmanaged ressources.
            if (Session != null)
            {
                session_.Dispose();
                session_ = null;
            }
            if (Client != null)
            {
                client_.Dispose();
                client_ = null;
            }
            if (ConnectionSettings != null)
            {
                connectionSettings_.Dispose();
                connectionSettings_ = null;
            }
        }
        #endregion    
    }
}
