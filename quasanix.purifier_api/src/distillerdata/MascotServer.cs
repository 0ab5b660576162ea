/*
 * Holds the address, credentials and HTTP options for one search server, asks the server over HTTP
 * for its status and version, and uses that version to decide which request parameters and
 * features to use. Test is the central probe: it caches the result, and IsSecurityEnabled,
 * IsNewerThanOrSame and most request methods call it before they talk to client.pl. LoginToServer
 * creates the MascotConnection on first use and runs the login on a worker thread. Setting URL,
 * Username or Password disposes that connection, so the next login starts a new session. Settings
 * are read from XML by Init, written by ToXML, and kept in step with the password manager.
 * Equality covers only these settings, not the live connection or the cached status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using quasanix.msparser;
using quasanix.purifier_api.config;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.resources;
using quasanix.purifier_api.settings;
using quasanix.purifier_api.Utils;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.web;
using PurifierApiExtensionMethods;
using System.Web;
using System.Net.Sockets;

namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// Instances also act as value objects: Equals and GetHashCode compare only the configured URL,
    /// credentials and HTTP options. Two instances with different connections, versions or cached
    /// statuses can therefore still be equal.
    /// </summary>
    public class MascotServer : IDisposable, INotifyPropertyChanged, IEquatable<MascotServer>
    {
        #region Nested declarations
        /// <summary>
        /// Created on the first read of LoginCancellationToken. Its setter stamps the token with
        /// the scheme and host of the URL at the moment of assignment, so changing URL later does
        /// not update an existing token.
        /// </summary>
        private ServerLoginCancellationToken loginCancelToken_;


        /// <summary>
        /// The second group of names are aliases that share the numeric values of the first group,
        /// so, for example, SERVER_OK, ServerRequiresLogin and msStatusReady are one value and
        /// compare equal. A switch can hold only one label per value, and ToString may return any
        /// of the aliased names.
        /// </summary>
        public enum ServerStatus_e
        {
            /// <summary>
            /// The state Test sets before each real probe. IsSecurityEnabled uses it as a sign that
            /// no check has been made yet, and the 60-second cache never returns it.
            /// </summary>
            msStatusUnknown,
            msStatusReady,
            /// <summary>
            /// Returned on cancellation and for any failure that has no more specific code. Most
            /// request methods go ahead unless the status is this value, so WrongVersion or the two
            /// authentication states still let them try.
            /// </summary>
            msStatusCantAccess,
            /// <summary>
            /// Set when the version request to client.pl answers HTTP 404, whether that comes as a
            /// return code or as a WebException.
            /// </summary>
            msStatusWrongVersion,
            /// <summary>
            /// The two authentication states are never served from the Test cache, so every call to
            /// Test probes the server again while one of them is current.
            /// </summary>
            msStatusProxyAuthenticationRequired,
            msStatusWebAuthenticationRequired,
            // The desktop program's names for the same states.
            SERVER_OK = msStatusReady, ServerRequiresLogin = msStatusReady, NOT_LOGGED_INTO_SERVER = msStatusUnknown,
            PURIFIER_SERVER_NOT_FOUND = msStatusCantAccess, WRONG_MSPARSER_VERSION = msStatusWrongVersion,
            THIS_SERVER_PROXY_AUTH_REQ = msStatusProxyAuthenticationRequired,
            THIS_SERVER_WEB_AUTH_REQ = msStatusWebAuthenticationRequired, ServerRequiresWindowsAuthentication = msStatusWebAuthenticationRequired
        }

        #endregion
        #region Members

        /// <summary>
        /// A value of zero or less means "use the default": the Timeout getter returns 60 in that
        /// case. The Timeout setter rejects such values, but this public field can still be written
        /// directly.
        /// </summary>
        public int timeout_;
        /// <summary>
        /// Proxy mode code from 0 to 2: 0 is no proxy, 1 is the system default, 2 is the manual
        /// proxy in Server. ProxyType translates the code to the msparser enum and back.
        /// </summary>
        private int proxy_;
        /// <summary>
        /// HTTP protocol code from 0 to 2: 0 is HTTP/1.0, 1 is automatic, 2 is HTTP/1.1.
        /// HTTPProtocol translates the code to the msparser enum and back.
        /// </summary>
        private int protocol_;
        private string version_;
        private string username_;
        private string password_;
        private string url_;
        private bool securityEnabled_;
        private string server_;
        /// <summary>
        /// Timestamp of the last Test, in the units of DateTime.Now.ToUnixTimestamp(). Test
        /// compares it against 60000 to decide whether to use the cache. ClearServerStatus resets
        /// it to 0, which forces a fresh probe.
        /// </summary>
        private long serverLastChecked_;

        /// <summary>
        /// The version exactly as read from the XML in Init. It is kept apart from Version so
        /// IsNewerThanOrSame can put it back when Version has become blank.
        /// </summary>
        private string xmlServerVersion_;
        /// <summary>
        /// Makes InitialisePasswordManager run its lookup and store only once per instance.
        /// </summary>
        private bool passwordManagerInitialised_;

        /// <summary>
        /// Set after the first successful login has triggered XmlSchemaUtils.UpdateSchemaFiles, so
        /// schema files are updated at most once per instance. CopyFrom does not copy it.
        /// </summary>
        private bool checkedSchemaVersions_;
        /// <summary>
        /// Result of the last Test. CopyFrom and ClearServerStatus also write it. Only Test and
        /// IsSecurityEnabled read it to decide whether to probe again.
        /// </summary>
        private ServerStatus_e lastStatus_;
        /// <summary>
        /// Human-readable reason for the last failure. Test clears it at the start of a real probe.
        /// IsProxyAuthenticationRequired and IsTaskPermitted also write to it.
        /// </summary>
        private string error_;
        /// <summary>
        /// Created lazily by LoginToServer. It is disposed and set to null when URL, Username or
        /// Password changes and by ClearServerStatus. Dispose releases it but leaves the reference
        /// in place.
        /// </summary>
        private MascotConnection connection_;

        #endregion

        #region Properties

        /// <summary>
        /// Normally filled in by Test from the server's reply or by Init from XML. PropertyChanged
        /// is raised only when the value actually changes.
        /// </summary>
        public string Version
        {
            get
            {
                return version_;
            }
            set
            {
                if (version_ != value)
                {
                    version_ = value;
                    RaisePropertyChanged("Version");
                }
            }
        }


        /// <summary>
        /// A change of user name disposes any existing connection, so the next LoginToServer builds
        /// a new MascotConnection and session with the new name. Assigning the same value does
        /// nothing.
        /// </summary>
        public string Username
        {
            get
            {
                return username_;
            }
            set
            {
                if (username_ != value)
                {
                    username_ = value;
                    if (Connection != null)
                    {
                        Connection.Dispose();
                        connection_ = null;
                    }
                    RaisePropertyChanged("Username");
                }
            }
        }

        /// <summary>
        /// Works like Username: a changed password drops the current connection so the stale
        /// session is not reused.
        /// </summary>
        internal string Password
        {
            get
            {
                return password_;
            }
            set
            {
                if (password_ != value)
                {
                    password_ = value;
                    if (Connection != null)
                    {
                        Connection.Dispose();
                        connection_ = null;
                    }
                    RaisePropertyChanged("Password");
                }
            }
        }

        /// <summary>
        /// A new URL invalidates the cached ConfigFiles and the connection, because both belong to
        /// the old server. Host is computed from URL, so its change is announced as well.
        /// </summary>
        public string URL
        {
            get
            {
                return url_;
            }
            set
            {
                if (url_ != value)
                {
                    url_ = value;
                    if (ConfigFiles != null)
                    {
                        ConfigFiles = null;
                    }
                    if (Connection != null)
                    {
                        Connection.Dispose();
                        connection_ = null;
                    }
                    RaisePropertyChanged("URL");
                    RaisePropertyChanged("Host");
                }
            }
        }

        /// <summary>
        /// When a valid connection exists, the answer comes from its session id alone. Otherwise
        /// the getter refreshes the status if it is needed, asks login.pl on servers of version 2.1
        /// or newer, caches the answer in securityEnabled_, and may fill in Username from the
        /// password manager. The field is written directly, so no PropertyChanged is raised here.
        /// If the status is not Ready, the last cached value is returned unchanged.
        /// </summary>
        public bool IsSecurityEnabled
        {
            get
            {
                if (Connection != null && Connection.IsValid)
                {
                    // A session id that is blank or equal to the fixed "security disabled" session
                    // name means the server runs without security.
                    return !Connection.GetSessionId().IsNullOrWhiteSpace() && !Connection.GetSessionId().EqualsIgnoreCase("all_secdisabledsession");
                }
                //Update the status if it hasn't been checked yet
                if (lastStatus_ == ServerStatus_e.msStatusUnknown || String.IsNullOrEmpty(Version))
                {
                    // Probes only when nothing has been checked yet or no version is known.
                    // Otherwise the cached status is used, so this getter usually makes no call
                    // for the status.
                    Test();
                }

                if (lastStatus_ == ServerStatus_e.msStatusReady)
                {
                    // Servers older than 2.1 are treated as having no security, in the else branch
                    // below.
                    if (IsNewerThanOrSame(2, 1))
                    {
                        UriBuilder uriBuilder = UrlHelper.BuildUri(this.URL, new string[] { "login.pl" }, null, null);

                        try
                        {
                            var settings = UrlHelper.GetConnectionSettings(uriBuilder.Uri, null, this);
                            // With redirects turned off, the body checked below is the reply of
                            // login.pl itself rather than a page it redirects to.
                            settings.setRedirectPolicy(ms_connection_settings.REDIRECT_POLICY.msHTTP_NO_REDIRECT);
                            settings.setHttpProtocol(HTTPProtocol);
                            string response = "";
                            if (UrlHelper.DownloadTextPage(uriBuilder.Uri, "", settings, out response).isOk())
                            {
                                // An empty reply or one containing the "not enabled" notice means
                                // security is off. Any other successful reply is taken to mean a
                                // login page exists, so security is on.
                                if (string.IsNullOrWhiteSpace(response) || response.IndexOf("Mascot Security is not enabled") > -1)
                                {
                                    securityEnabled_ = false;
                                }
                                else
                                {
                                    securityEnabled_ = true;
                                }
                            }
                            else
                            {
                                if (!(response.IsNullOrWhiteSpace()) && ms_loggingmonitor.getDefaultMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.info, ms_loggingmonitor.Source_e.srvr))
                                    ms_loggingmonitor.getDefaultMonitor().LogMessage("Response: " + response, ms_loggingmonitor.Source_e.http, ms_loggingmonitor.Level_e.info, 263068);
                                // A failed download counts as security off. The reply text is
                                // logged only when info-level logging is set for the server
                                // source.
                                securityEnabled_ = false;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        securityEnabled_ = false;
                    }
                }

                // With security on but no user name configured, the user name of an entry stored
                // for this server is adopted. The Username setter disposes any leftover
                // connection.
                if (securityEnabled_ && Username.IsNullOrWhiteSpace())
                {
                    PurifierPasswordManager.PurifierPassword password = PurifierPasswordManager.GetPasswordManager().GetPassword(PasswordType_e.MASCOT_SECURITY, ServerWithoutCGI(), "", true);
                    if (password != null)
                    {
                        Username = password.Username;
                    }
                }
                return securityEnabled_;
            }

            private set
            {
                if (securityEnabled_ != value)
                {
                    securityEnabled_ = value;
                    RaisePropertyChanged("IsSecurityEnabled");
                }
            }
        }

        public string Server
        {
            get { return server_; }
            set
            {
                if (server_ != value)
                {
                    server_ = value;
                    RaisePropertyChanged("Server");
                }
            }
        }

        /// <summary>
        /// Connection timeout in seconds.
        /// </summary>
        public int Timeout
        {
            // For example, if timeout_ is 0 the getter returns 60. A stored 30 returns 30.
            get
            {
                if (timeout_ <= 0)
                {
                    return 60;
                }
                return timeout_;
            }
            set
            {
                // Zero or negative values and unchanged values are ignored, so the stored timeout
                // is either positive or still at its default.
                if (value > 0 && timeout_ != value)
                {
                    timeout_ = value;
                    RaisePropertyChanged("Timeout");
                }
            }
        }

        public int Proxy
        {
            get
            {
                return proxy_;
            }
            set
            {
                // Values outside 0 to 2 are ignored without any notice, and the previous mode is
                // kept.
                if (value >= 0 && value <= 2 && proxy_ != value)
                {
                    proxy_ = value;
                    RaisePropertyChanged("Proxy");
                }
            }
        }

        public int Protocol
        {
            get
            {
                return protocol_;
            }
            set
            {
                if (value >= 0 && value <= 2 && protocol_ != value)
                {
                    protocol_ = value;
                    RaisePropertyChanged("Protocol");
                }
            }
        }

        /// <summary>
        /// Code 2 maps to manual, 0 to no proxy, and anything else (in practice 1) to the system
        /// default. The setter maps in reverse, so every PROXY_TYPE value other than NOPROXY and
        /// MANUAL is stored as 1.
        /// </summary>
        public ms_connection_settings.PROXY_TYPE ProxyType
        {
            get
            {
                if (Proxy == 2)
                {
                    return ms_connection_settings.PROXY_TYPE.msPROXY_MANUAL;
                }
                else if (Proxy == 0)
                {
                    return ms_connection_settings.PROXY_TYPE.msPROXY_NOPROXY;
                }
                return ms_connection_settings.PROXY_TYPE.msPROXY_DEFAULT;
            }
            set
            {
                if (value == ms_connection_settings.PROXY_TYPE.msPROXY_NOPROXY)
                {
                    Proxy = 0;
                }
                else if (value == ms_connection_settings.PROXY_TYPE.msPROXY_MANUAL)
                {
                    Proxy = 2;
                }
                else
                {
                    Proxy = 1;
                }
            }
        }

        /// <summary>
        /// Code 2 maps to HTTP/1.1, 0 to HTTP/1.0, and anything else (in practice 1) to automatic.
        /// The setter sends every value other than 1.0 and AUTO to 2.
        /// </summary>
        public ms_connection_settings.HTTP_PROTOCOL HTTPProtocol
        {
            get
            {
                if (Protocol == 2)
                {
                    return ms_connection_settings.HTTP_PROTOCOL.msHTTP_1_1;
                }
                else if (Protocol == 0)
                {
                    return ms_connection_settings.HTTP_PROTOCOL.msHTTP_1_0;
                }
                return ms_connection_settings.HTTP_PROTOCOL.msHTTP_AUTO;
            }
            set
            {
                if (value == ms_connection_settings.HTTP_PROTOCOL.msHTTP_1_0)
                {
                    Protocol = 0;
                }
                else if (value == ms_connection_settings.HTTP_PROTOCOL.msHTTP_AUTO)
                {
                    Protocol = 1;
                }
                else
                {
                    Protocol = 2;
                }
            }
        }

        /// <summary>
        /// Returns the cached status without contacting the server. Call Test to refresh it.
        /// </summary>
        public ServerStatus_e LastKnownStatus
        {
            get { return lastStatus_; }
        }

        /// <summary>
        /// Empty after a successful Test. It is filled on failure by Test,
        /// IsProxyAuthenticationRequired or IsTaskPermitted.
        /// </summary>
        public string LastErrorMessage { get { return error_; } }

        public MascotConnection Connection
        {
            get
            {
                return connection_;
            }
        }

        /// <summary>
        /// Computed from URL through UrlHelper.BuildUri on every call, so it always follows the
        /// current URL.
        /// </summary>
        public string Host
        {
            get
            {
                return UrlHelper.BuildUri(URL, null, null, null).Uri.Host;
            }
        }

        /// <summary>
        /// Never returns null on its own: the first read creates a token through the setter, which
        /// also gives it this server's scheme and host.
        /// </summary>
        public ServerLoginCancellationToken LoginCancellationToken
        {
            get
            {
                if (loginCancelToken_ == null)
                {
                    LoginCancellationToken = new ServerLoginCancellationToken();
                }
                return loginCancelToken_;
            }

            set
            {
                // Compares references, so assigning the same token again does not rewrite its
                // Server value.
                if ((object)loginCancelToken_ != value)
                {
                    loginCancelToken_ = value;
                    loginCancelToken_.Server = string.Format("{0}://{1}", UrlHelper.BuildUri(URL, null, null, null).Uri.Scheme, Host);
                }
            }
        }

        public MascotConfigFiles ConfigFiles
        {
            get;
            internal set;
        }

        /// <summary>
        /// False for a blank URL. Otherwise true when the lowercased URL contains one fixed host
        /// name.
        /// </summary>
        public bool IsPublicWebsite
        {
            get
            {
                if (URL.IsNullOrWhiteSpace())
                    return false;

                return URL.ToLower().Contains("www.quasanix.com");
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Starts Username and Password as empty strings rather than null, so code that calls
        /// string methods on them directly, such as InitialisePasswordManager, can run.
        /// </summary>
        public MascotServer()
        {
            Username = "";
            Password = "";
        }

        /// <summary>
        /// Init must run first because InitialisePasswordManager reads the Username, Password and
        /// URL that Init sets from the XML.
        /// </summary>
        public MascotServer(string xml)
        {
            Init(xml);
            InitialisePasswordManager();
        }

        /// <summary>
        /// Builds an independent configuration from source through CopyFrom, including its cached
        /// status and connection reference.
        /// </summary>
        public MascotServer(MascotServer source)
        {
            CopyFrom(source);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads the first Server element and the first HTTP element after it, which is the layout
        /// that ToXML writes. Missing elements leave the defaults in place. Missing attributes come
        /// back as null from XmlReader.GetAttribute. Timeout, Proxy and Protocol values that are
        /// not numbers, or are out of range, are dropped.
        /// </summary>
        internal void Init(string xml)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                if (reader.ReadToFollowing("Server"))
                {
                    Version = reader.GetAttribute("Version");
                    // Kept so that IsNewerThanOrSame can restore the saved version if Version is
                    // later blank.
                    xmlServerVersion_ = Version;
                    Username = reader.GetAttribute("Username");
                    URL = reader.GetAttribute("URL");
                    Password = reader.GetAttribute("Password");
                    // ReadToFollowing moves forward only, so the HTTP element has to come after
                    // the Server element's start in the document.
                    if (reader.ReadToFollowing("HTTP"))
                    {
                        Server = reader.GetAttribute("Server");
                        int result;
                        // A value that fails to parse leaves the default. A parsed but invalid
                        // value, such as a Timeout of 0 or a Proxy of 5, is rejected by the
                        // property setter.
                        if (int.TryParse(reader.GetAttribute("Timeout"), out result))
                        {
                            Timeout = result;
                        }

                        if (int.TryParse(reader.GetAttribute("Proxy"), out result))
                        {
                            Proxy = result;
                        }

                        if (int.TryParse(reader.GetAttribute("Protocol"), out result))
                        {
                            Protocol = result;
                        }
                    }
                }
            }
            // Absent attributes produce null. Both are turned into empty strings so later code
            // that calls string methods on them works.
            if (Password == null)
            {
                Password = string.Empty;
            }
            if (Username == null)
            {
                Username = string.Empty;
            }
        }

        /// <summary>
        /// Brings this server's credentials and the password manager into line, once per instance.
        /// With a user name, it stores the current password unless that would replace a stored
        /// non-blank password with a blank one. Without a user name, it adopts the user name of an
        /// entry stored for this server.
        /// </summary>
        internal void InitialisePasswordManager()
        {
            if (passwordManagerInitialised_)
            {
                return;
            }

            passwordManagerInitialised_ = true;
            if (!Username.IsNullOrWhiteSpace())
            {
                // Check if there's a new password for that user
                bool save = true;
                PurifierPasswordManager.PurifierPassword matchingUsernamePassword = PurifierPasswordManager.GetPasswordManager().GetPassword(PasswordType_e.MASCOT_SECURITY, ServerWithoutCGI(), Username, true);
                if (matchingUsernamePassword != null)
                {
                    // A blank password read from XML must not overwrite a stored one. For example,
                    // XML saved with exportPassword false has Password "", and the stored password
                    // is kept.
                    if (Password.IsNullOrWhiteSpace() && !matchingUsernamePassword.Password.IsNullOrWhiteSpace())
                    {
                        save = false;
                    }
                }
                if (save)
                {
                    PurifierPasswordManager.GetPasswordManager().AddPassword(PasswordType_e.MASCOT_SECURITY, ServerWithoutCGI(), Username, Password);
                }
            }
            else
            {
                // Asks with an empty user name and takes whatever entry comes back, so a server
                // set up without a user name can pick up stored credentials.
                PurifierPasswordManager.PurifierPassword password = PurifierPasswordManager.GetPasswordManager().GetPassword(PasswordType_e.MASCOT_SECURITY, ServerWithoutCGI(), "", true);
                if (password != null)
                {
                    Username = password.Username;
                }
            }
        }

        /// <summary>
        /// Copies settings, cached status and connection from source. version_ and securityEnabled_
        /// are written to the fields directly, so no PropertyChanged is raised for them. The other
        /// settings go through their setters, which raise notifications and validate ranges.
        /// </summary>
        internal void CopyFrom(MascotServer source)
        {
            this.version_ = source.version_;
            this.securityEnabled_ = source.securityEnabled_;
            Password = source.Password;
            Protocol = source.Protocol;
            Proxy = source.Proxy;
            Server = source.Server;
            Timeout = source.Timeout;
            URL = source.URL;
            Username = source.Username;

            // Copying the status and the check time lets the copy reuse source's cached Test
            // result inside the 60-second window.
            this.lastStatus_ = source.lastStatus_;
            this.serverLastChecked_ = source.serverLastChecked_;
            this.error_ = source.error_;
            // Must come after the URL, Username and Password setters, because each of those
            // disposes and clears any current connection.
            this.connection_ = source.connection_;
        }

        public string ServerWithoutCGI()
        {
            int cgiPos = URL.ToLower().IndexOf("/cgi");
            if (cgiPos > -1)
            {
                return URL.Substring(0, cgiPos);
            }
            else
            {
                return URL;
            }
        }

        /// <summary>
        /// Writes a Server element with URL, Username, Version and Password attributes, and a
        /// nested HTTP element with the numeric Protocol, Proxy and Timeout codes and the proxy
        /// Server. Init reads the same shape back.
        /// </summary>
        internal void ToXML(XmlDocument document, XmlElement parent, bool exportPassword=true)
        {
            XmlElement serverElement = document.CreateElement("Server", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
            parent.AppendChild(serverElement);
            serverElement.SetAttribute("URL", URL);
            serverElement.SetAttribute("Username", Username);
            serverElement.SetAttribute("Version", Version);
            // The password is written only when exportPassword is true and it is not blank.
            // Otherwise the attribute is empty, and InitialisePasswordManager later keeps the
            // stored password.
            serverElement.SetAttribute("Password", (!exportPassword || Password.IsNullOrWhiteSpace()) ? string.Empty : Password);

            XmlElement httpElement = document.CreateElement("HTTP", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
            httpElement.SetAttribute("Protocol", string.Format("{0}", Protocol));
            httpElement.SetAttribute("Proxy", string.Format("{0}", Proxy));
            httpElement.SetAttribute("Server", Server);
            httpElement.SetAttribute("Timeout", string.Format("{0}", Timeout));
            serverElement.AppendChild(httpElement);
        }

        /// <summary>
        /// Logs in through the MascotConnection on a worker thread while watching the cancellation
        /// token, and returns the msparser login result. Cancellation and a login that produced no
        /// result both come back as loginCONNECT_FAILURE. After the first login that is neither a
        /// failure nor denied, schema files are updated in the finally block.
        /// </summary>
        public ms_http_client.LoginResultCode LoginToServer()
        {
            bool updateSchemaNeeded = false;
            try
            {
                // A cancellation that was already requested stops the call before any connection
                // is made.
                if (LoginCancellationToken != null && LoginCancellationToken.IsCancelRequested)
                {
                    return ms_http_client.LoginResultCode.loginCONNECT_FAILURE;
                }
                if (LoginCancellationToken != null)
                {
                    LoginCancellationToken.IsConnecting = true;
                }
                if (connection_ == null)
                {
                    // The connection is created only here and is reused by later logins until a
                    // URL, credential change or ClearServerStatus discards it.
                    connection_ = new MascotConnection(this);
                }
                // Login runs on its own thread so the loop below can give up on cancellation
                // instead of blocking until the network call returns.
                RunOnThread<ms_http_client.LoginResultCode?> loginThread = new RunOnThread<ms_http_client.LoginResultCode?>(doLogin, connection_);
                loginThread.Start();
                while (!loginThread.IsFinished)
                {
                    if (LoginCancellationToken != null && LoginCancellationToken.IsCancelRequested)
                    {
                        PurifierApiEnvironment.LoggingMonitor.LogMessage("Abandoning connection");

                        try
                        {
                        }
                        finally
                        {
                            PurifierApiEnvironment.LoggingMonitor.LogMessage("Returning after abandon");
                        }
                        // On cancellation the method returns without waiting, and the login thread
                        // is left running in the background.
                        return ms_http_client.LoginResultCode.loginCONNECT_FAILURE;
                    }
                    else
                    {
                        // The token is checked every 300 ms, so a cancel takes effect within about
                        // that time.
                        System.Threading.Thread.Sleep(300);
                    }
                }
                ms_http_client.LoginResultCode? result = loginThread.Result;

                // A null result means doLogin returned nothing usable, which is reported as a
                // connection failure.
                if (!result.HasValue)
                {
                    return ms_http_client.LoginResultCode.loginCONNECT_FAILURE;
                }

                // Only a login that reached the server and was not denied triggers the one-time
                // schema update, and only if it has not already run for this instance.
                if (result.Value != ms_http_client.LoginResultCode.loginCONNECT_FAILURE && result.Value != ms_http_client.LoginResultCode.loginDENIED && !checkedSchemaVersions_)
                {
                    updateSchemaNeeded = true;
                }
                return result.Value;
            }
            finally
            {
                if (LoginCancellationToken != null)
                {
                    LoginCancellationToken.IsConnecting = false;
                }

                // Updates of schema files have to be done after releasing the connection_ object because it would
                // still hold a lock on credentials.xml
                if (updateSchemaNeeded)
                {
                    XmlSchemaUtils.UpdateSchemaFiles(this);
                    checkedSchemaVersions_ = true;
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread and expects the MascotConnection as its first argument. If the
        /// thread is aborted, ResetAbort stops the abort from spreading further, and the abort
        /// becomes a connection failure result.
        /// </summary>
        private ms_http_client.LoginResultCode? doLogin(params object[] arguments)
        {
            try
            {
                return (arguments[0] as MascotConnection).Login();
            }
            catch (System.Threading.ThreadAbortException)
            {
                System.Threading.Thread.ResetAbort();
                return ms_http_client.LoginResultCode.loginCONNECT_FAILURE;
            }
        }

        /// <summary>
        /// Needs a logged-in Connection, since it goes through Connection.Session. The final flag
        /// tells the session whether the server is at least version 2.5.
        /// </summary>
        internal bool DoSubmitSearch(ms_http_client_search search, string httpHeader, string prologue, string peaklistFilename, string epilogue, ms_http_helper_progress progress)
        {
            return Connection.Session.submitSearch(search, httpHeader, prologue, peaklistFilename, epilogue, progress, IsNewerThanOrSame(2,5));
        }

        /// <summary>
        /// Asks client.pl to create a fileset and returns its id through filesetid, which stays
        /// null on failure. Any reply containing "fileset_" is taken as the id after trimming. Any
        /// other non-blank reply is logged as a warning. Exceptions are logged and reported as
        /// false.
        /// </summary>
        public bool CreateFileset(out string filesetid)
        {
            filesetid = null;
            try
            {
                // Goes ahead for every status except CantAccess, so a WrongVersion or
                // authentication-required server is still tried.
                if (Test() != ServerStatus_e.msStatusCantAccess)
                {
                    string response;
                    string requestURL = "?fileset_create";
                    UrlHelper.DownloadTextPage(UrlHelper.BuildUri(this.URL, new string[] { "client.pl" }, null, null).Uri, requestURL, getConnectionSettings(), out response);

                    if (!response.IsNullOrWhiteSpace() && response.Contains("fileset_"))
                    {
                        filesetid = response.Trim();
                        return true;
                    }
                    else if (!response.IsNullOrWhiteSpace())
                    {
                        ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.warn, ms_loggingmonitor.Source_e.srvr, 263066, response);
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.srvr, PurifierApiEnvironment.IsLogExceptionStackTrace);
                return false;
            }
        }

        /// <summary>
        /// Stricter than the other client.pl calls: only a Ready status is accepted. A blank id is
        /// logged as an invalid parameter and returns false without contacting the server.
        /// </summary>
        public bool IsFilesetValid(string filesetid)
        {
            if (!filesetid.IsNullOrWhiteSpace())
            {
                try
                {
                    if (Test() == ServerStatus_e.msStatusReady)
                    {
                        string response;
                        string requestURL = string.Format("?fileset_list&fileset_id={0}", filesetid);

                        UrlHelper.DownloadTextPage(UrlHelper.BuildUri(this.URL, new string[] { "client.pl" }, null, null).Uri, requestURL, getConnectionSettings(), out response);
                        // A reply containing "problem=" means the fileset is unknown or not
                        // visible to this user, and both are treated as invalid. Any other reply,
                        // even an empty one, counts as valid.
                        if (response.Contains("problem="))
                        {
                            // the fileset id doesn't belong to this user might as 
                            // well say it doesn't exist
                            ErrorCodes_e.DB2_SERVER_RESPONSE_TEXT.LogMessage(ms_loggingmonitor.Source_e.srvr, response);
                            return false;
                        }
                        return true;
                    }
                    return false;
                }
                catch (Exception e)
                {
                    // If something went wrong logging in should be false
                    ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.srvr, PurifierApiEnvironment.IsLogExceptionStackTrace);
                    return false;
                }
            }
            else
            {
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.warn, ms_loggingmonitor.Source_e.srvr, 262917, ErrorCodes_e.ERR_INVALID_PARAMETER_VALUE.GetErrorString("filesetid", ""));
                return false;
            }
        }


        /// <summary>
        /// Appends each subsearch's results file to the fileset in turn, and stops at the first
        /// rejected or failed request. Appends that succeeded before the failure stay in the
        /// fileset. Progress is reported only when progressid is supplied.
        /// </summary>
        public bool AppendSubsearchesToFileset(PurifierMasterSearch search, string filesetid, long? progressid)
        {
            try
            {
                PurifierProgressWrapper pw = progressid.HasValue ? new PurifierProgressWrapper(progressid.Value) : null;
                if (Test() != ServerStatus_e.msStatusCantAccess)
                {
                    bool success = true;

                    // Progress is split over 99 percent. For example, with 4 subsearches each step
                    // adds 24.75, and the casts to short report 24, 49, 74 and 99. With 0
                    // subsearches the loop does not run and the method returns true.
                    double percentPerSearch = 99.0 / search.getNumSubsearches();
                    double pcProgress = 0.0;

                    // Subsearches are numbered from 1 to getNumSubsearches inclusive.
                    for (int i = 1; i <= search.getNumSubsearches(); i++)
                    {
                        ms_distiller_subsearch srch = search.getSubsearch(i);
                        // Subsearches with no results file are skipped and do not move the
                        // progress bar forward.
                        if (!srch.getResultsFile().IsNullOrWhiteSpace())
                        {
                            if (pw != null)
                            {
                                pw.SetJobInfo(string.Format(PurifierRes.IDS_APPENDING_SEARCH, srch.getResultsFile()));
                            }

                            string response;
                            string requestURL = string.Format("?fileset_append&fileset_id={0}&file={1}", filesetid, srch.getResultsFile());

                            ms_http_helper_return r = UrlHelper.DownloadTextPage(UrlHelper.BuildUri(this.URL, new string[] { "client.pl" }, null, null).Uri, requestURL, getConnectionSettings(), out response);
                            if (r.getErrorType() == ms_http_helper_return.ErrorTypeCode.noError)
                            {
                                // The server reports a refusal in the reply body, so a successful
                                // HTTP exchange can still be a failure. The "problem=" prefix is
                                // removed before the text is logged.
                                if (response.Contains("problem="))
                                {
                                    ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.warn, ms_loggingmonitor.Source_e.srvr, 263066, response.Replace("problem=", ""));
                                    success = false;
                                    // Leaves the loop at once, and the method returns false.
                                    break;
                                }

                                pcProgress += percentPerSearch;
                                if (pw != null)
                                {
                                    pw.UpdateProgress(1, (short)pcProgress, (short)pcProgress, false, "", ProgressStatus.RunningHideCancel);
                                }
                            }
                            else
                            {
                                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.warn, ms_loggingmonitor.Source_e.http, 262144, ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR.GetErrorString(r.getErrorText(), r.getErrorType()));
                                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.warn, ms_loggingmonitor.Source_e.srvr, 263066, response);
                                success = false;
                                break;
                            }
                        }
                    }

                    return success;
                }
                return false;
            }
            catch (Exception e)
            {
                ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.srvr, PurifierApiEnvironment.IsLogExceptionStackTrace);
                return false;
            }
        }

        /// <summary>
        /// Builds the result page URL for a search on this server. It throws ArgumentException when
        /// the search's server URL, compared without regard to case, does not contain this server's
        /// base URL without CGI. A session id is added only if the URL lacks one and the connection
        /// has one.
        /// </summary>
        public string GetResultURL(ms_distiller_data_search srch, string serverDatfile, bool includeSession = true)
        {
            if (!srch.getMascotServerURL().ToLower().Contains(ServerWithoutCGI().ToLower()))
            {
                throw new ArgumentException("Search is not from this Mascot Server");
            }
            string url = srch.getMascotSearchURL(serverDatfile);
            if (includeSession && !url.Contains("sessionid=") && Connection != null && !Connection.GetSessionId().IsNullOrWhiteSpace())
            {
                url = string.Format("{0}&sessionid={1}", url, Connection.GetSessionId());
            }

            return url;
        }

        /// <summary>
        /// Picks the search description from the explicit settings first, then from the result's
        /// own display settings, and only then from its raw DataSearch. For a merged search that
        /// has a master, the fileset id replaces the dat file.
        /// </summary>
        public string GetResultURL(Search result, bool includeSession = true, MascotSearchDisplaySettings settings = null)
        {
            ms_distiller_data_search dataSearch = null;
            if (settings != null)
            {
                dataSearch = settings.ToDistillerDataSearch(this, result.TaskId, result.Loaded);
            }
            else if (result.SearchDisplaySettings != null)
            {
                dataSearch = result.SearchDisplaySettings.ToDistillerDataSearch(this, result.TaskId, result.Loaded);
            }
            else
            {
                dataSearch = result.DataSearch;
            }
            string datFile = result.GetServerDatFile();

            bool resultIsFileset = false;
            // A merged search whose master has no fileset id throws. A merged search without a
            // master falls back to the ordinary dat file.
            if (result.IsMergedSearch())
            {
                PurifierMasterSearch master = result.GetMasterSearch();
                if (master != null)
                {
                    if (master.FilesetId.IsNullOrWhiteSpace())
                    {
                        throw new ArgumentException("Required fileset information is missing");
                    }
                    datFile = master.FilesetId;
                    resultIsFileset = true;
                }
            }

            string url = GetResultURL(dataSearch, datFile, includeSession);
            // String.Replace changes every "file=" in the URL, including any inside other
            // parameter names or values.
            if (resultIsFileset)
            {
                // "freetext=" in requested URL to Mascot. But should be "fileset="
                url = url.Replace("file=", "fileset=");
            }
            return url;
        }

        /// <summary>
        /// Builds a protein_view.pl URL for one protein hit. For merged searches it first makes
        /// sure a valid fileset exists, creating and filling a new one when needed, and returns
        /// null if that fails. The query parameters then mirror the search's display settings,
        /// gated by server version.
        /// </summary>
        public string GetProteinViewURL(PurifierProteinMascot protein, bool includeSession = true)
        {
            StringBuilder viewURL = new StringBuilder();

            Search result = protein.SearchResult;
            string filesetId = null;
            // A blank fileset id or one the server no longer accepts both lead to rebuilding the
            // fileset.
            if (result.IsMergedSearch())
            {
                bool filesetError = false;
                if ((result.MasterSearch as PurifierMasterSearch).FilesetId.IsNullOrWhiteSpace())
                {
                    filesetError = true;
                }
                else if (!IsFilesetValid((result.MasterSearch as PurifierMasterSearch).FilesetId))
                {
                    filesetError = true;
                }

                if (filesetError)
                {
                    // The progress wrapper is disposed when this block ends, whether the rebuild
                    // succeeds or returns null.
                    using (PurifierProgressWrapper pw = new PurifierProgressWrapper(1, "MakingFileset"))
                    {
                        if (CreateFileset(out filesetId))
                        {
                            if (AppendSubsearchesToFileset(result.MasterSearch as PurifierMasterSearch, filesetId, pw.ProgressID))
                            {
                                // Success!  Keep the fileset Id so it can be cached later
                                (result.MasterSearch as PurifierMasterSearch).FilesetId = filesetId;
                            }
                            else
                            {
                                // Failed to append searches to fileset
                                return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
            // A trailing slash is added to URL only when it is missing. Merged searches use the
            // "fileset" parameter with the master's id. Others use "file" with the escaped server
            // dat file path.
            viewURL.AppendFormat("{0}protein_view.pl?{1}={2}&hit={3}&db_idx={4}"
                , (URL.EndsWith("/") ? URL : string.Format("{0}/", URL))
                , result.IsMergedSearch() ? "fileset" : "file"
                , result.IsMergedSearch() ? (result.MasterSearch as PurifierMasterSearch).FilesetId : result.GetServerDatFile().RoverURLEscape()
                , protein.Accession
                , protein.MascotProtein.getDB());

            // px=1 and the peptide-level parameters that follow are added only when a peptide
            // summary is loaded.
            if (result.PeptideSummary != null)
            {
                viewURL.Append("&px=1");
            }
            viewURL.AppendFormat("&_sigthreshold={0}", result.SearchDisplaySettings.SignificanceThreshold);
            if (result.PeptideSummary != null)
            {
                viewURL.AppendFormat("&_ignoreionsscorebelow={0}", result.SearchDisplaySettings.IgnoreIonsBelow);
                // Servers 2.3 and newer also get the result flags and the percolator switch. The
                // percolate_rt value comes from the project's dat file options and is written as 1
                // or 0.
                if (IsNewerThanOrSame(2, 3))
                {
                    viewURL.AppendFormat("&_msresFlags={0}", result.SearchDisplaySettings.getPeptideSummaryFlags1());
                    viewURL.AppendFormat("&_msresFlags2={0}", result.SearchDisplaySettings.GetPeptideSummaryFlags2());
                    if (result.SearchDisplaySettings.IsPercolator)
                    {
                        viewURL.AppendFormat("&percolate=1&percolate_rt={0}", result.ProjectManager.MascotConfigFiles.DatFile.getMascotOptions().isPercolatorUseRT().ToOneOrZero());
                    }
                    else
                    {
                        viewURL.Append("&percolate=0");
                    }
                }
                // Protein scoring is passed only for standard grouping. Servers 2.2 and newer use
                // _server_mudpit_switch, versions 2.0 to 2.1 use _mudpit, and older servers get
                // neither. The very large and very small values choose standard or MudPIT scoring.
                if (result.SearchDisplaySettings.ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.Standard)
                {
                    if (IsNewerThanOrSame(2, 2))
                    {
                        if (result.SearchDisplaySettings.ProteinScoring == MascotSearchDisplaySettings.ProteinScoring_e.Standard)
                        {
                            viewURL.Append("&_server_mudpit_switch=99999999");
                        }
                        else if (result.SearchDisplaySettings.ProteinScoring == MascotSearchDisplaySettings.ProteinScoring_e.MudPIT)
                        {
                            viewURL.Append("&_server_mudpit_switch=0.000000001");
                        }
                    }
                    else if (IsNewerThanOrSame(2, 0))
                    {
                        if (result.SearchDisplaySettings.ProteinScoring == MascotSearchDisplaySettings.ProteinScoring_e.Standard)
                        {
                            viewURL.Append("&_mudpit=99999999");
                        }
                        else if (result.SearchDisplaySettings.ProteinScoring == MascotSearchDisplaySettings.ProteinScoring_e.MudPIT)
                        {
                            viewURL.Append("&_mudpit=1");
                        }
                    }
                }
                // The threshold argument is the inverse of SignificanceThreshold. For example, a
                // threshold of 20 passes 0.05.
                viewURL.AppendFormat("&ave_thresh={0}", result.Summary.getAvePeptideIdentityThreshold(1.0 / result.SearchDisplaySettings.SignificanceThreshold));
                viewURL.AppendFormat("&_minpeplen={0}", result.SearchDisplaySettings.MinPeptideLenInPeptideSummary);
                // A ReportNumberHits of -1 leaves the report parameter out, and the server's
                // default applies.
                if (result.SearchDisplaySettings.ReportNumberHits != -1)
                {
                    viewURL.AppendFormat("&report={0}", result.SearchDisplaySettings.ReportNumberHits);
                }
                // _noerrortolerant is 1 when error-tolerant peptides are hidden and 0 when they
                // are shown, and it is sent only for error-tolerant searches.
                if (result.IsErrorTolerant)
                {
                    viewURL.AppendFormat("&_noerrortolerant={0}", (!result.SearchDisplaySettings.IsDisplayErrorTolPeptides).ToOneOrZero());
                }
            }
            // A session id is added only for servers 2.1 and newer that have a live session.
            if (includeSession && IsNewerThanOrSame(2, 1) && Connection != null && !Connection.GetSessionId().IsNullOrWhiteSpace())
            {
                viewURL.AppendFormat("&sessionid={0}", Connection.GetSessionId());
            }
            return viewURL.ToString();
        }

        /// <summary>
        /// Builds a peptide_view.pl URL for one peptide match. The query is first mapped to its
        /// source file and query, so results merged from several files point to the right dat file.
        /// accession and dbIndex are optional and are left out when blank or not positive.
        /// </summary>
        public string GetPeptideViewURL(PurifierPeptideMascot peptide, string accession = "", int dbIndex = 0, bool includeSession = true)
        {
            StringBuilder peptideViewURL = new StringBuilder();

            Search result = peptide.SearchResult;
            int query = peptide.Query;
            int fileId = 0;
            // query starts as the merged query number and is overwritten with the source file's
            // query number. fileId chooses which dat file goes into the URL.
            result.Mascotresfile.getSrcQueryAndFileIdForMultiFile(peptide.Query, out query, out fileId);

            peptideViewURL.AppendFormat("{0}peptide_view.pl?file={1}&query={2}&hit={3}&px=1",
                (URL.EndsWith("/") ? URL : string.Format("{0}/", URL)),
                result.GetServerDatFile(fileId).RoverURLEscape(),
                query,
                result.PeptideSummary.getSrcRank(peptide.Query, peptide.Rank));
            if (!accession.IsNullOrWhiteSpace())
            {
                peptideViewURL.AppendFormat("&index={0}", accession);
            }
            if (dbIndex > 0)
            {
                peptideViewURL.AppendFormat("&db_idx={0}", dbIndex);
            }
            // The section and the hit rank are both looked up with the merged query and rank, so
            // they match the source entry chosen above.
            peptideViewURL.AppendFormat("&section={0}", (int)result.PeptideSummary.getSrcSection(peptide.Query, peptide.Rank));
            // As in GetProteinViewURL, the threshold argument is the inverse of
            // SignificanceThreshold.
            peptideViewURL.AppendFormat("&ave_threshol={0}", result.PeptideSummary.getAvePeptideIdentityThreshold(1.0 / result.SearchDisplaySettings.SignificanceThreshold));
            peptideViewURL.AppendFormat("&_minpeplen={0}", result.SearchDisplaySettings.MinPeptideLenInPeptideSummary);
            peptideViewURL.AppendFormat("&_ignoreionsscorebelow={0}", result.SearchDisplaySettings.IgnoreIonsBelow);
            peptideViewURL.AppendFormat("&_sigThreshold={0}", result.SearchDisplaySettings.SignificanceThreshold);
            // The flags, percolator and error-tolerant parameters follow the same rules as in
            // GetProteinViewURL, but here they are added whether or not peptide-level filters
            // apply.
            if (IsNewerThanOrSame(2, 3))
            {
                peptideViewURL.AppendFormat("&_msresFlags={0}", result.SearchDisplaySettings.getPeptideSummaryFlags1());
                peptideViewURL.AppendFormat("&_msresFlags2={0}", result.SearchDisplaySettings.GetPeptideSummaryFlags2());
                if (result.SearchDisplaySettings.IsPercolator)
                {
                    peptideViewURL.AppendFormat("&percolate=1&percolate_rt={0}", result.ProjectManager.MascotConfigFiles.DatFile.getMascotOptions().isPercolatorUseRT() ? 1 : 0);
                }
                else
                {
                    peptideViewURL.Append("&percolate=0");
                }
            }
            if (result.IsErrorTolerant)
            {
                peptideViewURL.AppendFormat("&_noerrortolerant={0}", result.SearchDisplaySettings.IsDisplayErrorTolPeptides ? 0 : 1);
            }
            if (includeSession && IsNewerThanOrSame(2, 1) && Connection != null && !Connection.GetSessionId().IsNullOrWhiteSpace())
            {
                peptideViewURL.AppendFormat("&sessionid={0}", Connection.GetSessionId());
            }

            return peptideViewURL.ToString();
        }

        /// <summary>
        /// Changes a running task's priority through client.pl. Only a reply containing "job_niced"
        /// counts as success. Failures are logged and, when a display helper is registered, shown
        /// to the user. Exceptions, including the one raised when there is no Connection, are
        /// logged and give false.
        /// </summary>
        public bool SetSearchPriority(string taskid, SearchPriority_e priority)
        {
            try
            {
                if (Test() != ServerStatus_e.msStatusCantAccess)
                {
                    string response;
                    // The session id is added as a query parameter when the connection has one, in
                    // addition to being placed in the connection settings.
                    string requestURL = string.Format("?task_id={0}&nice_value={1}{2}&nice_job",
                        taskid,
                        ((int)priority),
                        Connection.GetSessionId().IsNullOrWhiteSpace() ? "" : "&sessionID=" + Connection.GetSessionId());

                    UrlHelper.DownloadTextPage(UrlHelper.BuildUri(this.URL, new string[] { "client.pl" }, null, null).Uri, requestURL, getConnectionSettings(), out response);
                    // The reply is checked for a substring only, so any text containing the marker
                    // counts as success.
                    if (response.Contains("job_niced"))
                    {
                        return true;
                    }
                    ErrorCodes_e.ERR_SET_SRCH_PRIORITY_FAILED.LogMessage(ms_loggingmonitor.Source_e.srvr, response.Trim(new char[] { '\n', '\r' }));
                    if (PurifierApiEnvironment.DisplayMessageToUserHelper != null)
                    {
                        PurifierApiEnvironment.DisplayMessageToUserHelper(ErrorCodes_e.ERR_SET_SRCH_PRIORITY_FAILED.GetErrorString(response.TrimEnd(new char[] { '\n', '\r' })));
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.srvr, PurifierApiEnvironment.IsLogExceptionStackTrace);
                return false;
            }
        }

        /// <summary>
        /// Stops a task through client.pl. A task that is already stopped also counts as success.
        /// Unlike SetSearchPriority there is no catch block, so download or connection exceptions
        /// reach the caller.
        /// </summary>
        public bool KillSearch(string taskid)
        {
            if (Test() != ServerStatus_e.msStatusCantAccess)
            {
                string response;
                string requestURL = string.Format("?task_id={0}{1}&kill_job",
                    taskid,
                    Connection.GetSessionId().IsNullOrWhiteSpace() ? "" : "&sessionID=" + Connection.GetSessionId());
                UrlHelper.DownloadTextPage(UrlHelper.BuildUri(this.URL, new string[] { "client.pl" }, null, null).Uri, requestURL, getConnectionSettings(), out response);

                // "job_not_running" is accepted too, so killing a finished task is not reported as
                // an error.
                if (response.Contains("job_killed") || response.Contains("job_not_running"))
                {
                    return true;
                }
                ErrorCodes_e.ERR_KILL_SRCH_FAILED.LogMessage(ms_loggingmonitor.Source_e.srvr, response.TrimEnd(new char[] { '\n', '\r' }));
                if (PurifierApiEnvironment.DisplayMessageToUserHelper != null)
                {
                    PurifierApiEnvironment.DisplayMessageToUserHelper(ErrorCodes_e.ERR_KILL_SRCH_FAILED.GetErrorString(response.TrimEnd(new char[] { '\n', '\r' })));
                }
            }
            return false;
        }

        /// <summary>
        /// Downloads the sequences for the given accessions and frames into localFileName through
        /// the logged-in session. It needs a last login result of OK or ONLY_SEARCHES and a valid
        /// session. Each failure path adds an error to errorHandler when one is given, and returns
        /// false.
        /// </summary>
        public bool CallGetSeq(string database, VectorString accessions, vectori frames, string localFileName, ErrorHandler errorHandler = null)
        {
            try
            {
                if (Test() != ServerStatus_e.msStatusCantAccess)
                {
                    // Have to login first
                    if (Connection.LastLoginResultCode != ms_http_client.LoginResultCode.loginOK && Connection.LastLoginResultCode != ms_http_client.LoginResultCode.loginONLY_SEARCHES)
                    {
                        if (errorHandler != null)
                            errorHandler.addError(ErrorCodes_e.ERR_NOT_LOGGED_IN);
                        return false;
                    }

                    // Even after a successful login the session can have become invalid, and its
                    // last error is passed on.
                    if (!Connection.Session.isValid())
                    {
                        if (errorHandler != null)
                            errorHandler.addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, Connection.Session.getLastErrorString(), Connection.Session.getLastError());
                        return false;
                    }

                    if (Connection.Session.getSequenceFile(database, accessions, frames, localFileName))
                    {
                        return true;
                    }
                    else
                    {
                        if (errorHandler != null)
                        {
                            errorHandler.addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, Connection.Session.getLastErrorString(), Connection.Session.getLastError());
                        }
                        return false;
                    }
                }
                else
                {
                    // For an unreachable server, both the client's last error and the message
                    // cached by Test are reported when they exist.
                    if (errorHandler != null)
                    {
                        errorHandler.addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, Connection.Client.getLastErrorString(), Connection.Client.getLastError());
                        if (!error_.IsNullOrWhiteSpace())
                        {
                            errorHandler.addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, error_, Connection.Client.getLastError());
                        }
                    }
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any exception is wrapped so that its error code and message can go to the
                // handler and the log in one form.
                PurifierApiInternalException combinedException = new PurifierApiInternalException(e);
                if (errorHandler != null)
                {
                    errorHandler.addError(combinedException.ErrorCode, combinedException.Message);
                }
                ms_loggingmonitor.getDefaultMonitor().LogException(combinedException, ms_loggingmonitor.Source_e.http, PurifierApiEnvironment.IsLogExceptionStackTrace);
                return false;
            }
        }

        /// <summary>
        /// The search object is bound to the current session, so it needs a logged-in Connection.
        /// </summary>
        public ms_http_client_search GetClientSearch(string taskid)
        {
            return new ms_http_client_search(Connection.Session, taskid);
        }

        /// <summary>
        /// Gets the server status via a http request
        /// </summary>
        /// <param name="ignoreLastStatus">
        /// Ignore last status and ask server again
        /// </param>
        /// <returns>Server status</returns>
        public ServerStatus_e Test(bool ignoreLastStatus=false)
        {
            // A cancellation requested before probing returns at once and leaves the cached status
            // and check time unchanged.
            if (LoginCancellationToken != null && LoginCancellationToken.IsCancelRequested)
            {
                return ServerStatus_e.msStatusCantAccess;
            }
            // Use the cached status if the server has been checked in the last 60 seconds
            if (!ignoreLastStatus && (DateTime.Now.ToUnixTimestamp() - serverLastChecked_ < 60000))
            {
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.debug, ms_loggingmonitor.Source_e.srvr, 263181, ErrorCodes_e.LOG_USING_CACHED_SERVER_STATUS.GetErrorString(URL));
                // Only definite results (Ready, CantAccess, WrongVersion) are served from the
                // cache. Unknown and the authentication states always lead to a new probe.
                if (lastStatus_ != ServerStatus_e.msStatusUnknown &&
                    lastStatus_ != ServerStatus_e.msStatusProxyAuthenticationRequired &&
                    lastStatus_ != ServerStatus_e.msStatusWebAuthenticationRequired)
                {
                    return lastStatus_;
                }
            }

            // From here on, a cancellation that returns early leaves the status as Unknown, while
            // the finally block still records the check time.
            error_ = string.Empty;
            lastStatus_ = ServerStatus_e.msStatusUnknown;

            try
            {
                string version;

                ms_connection_settings settings = null;
                if (LoginCancellationToken != null && LoginCancellationToken.IsCancelRequested)
                {
                    return ServerStatus_e.msStatusCantAccess;
                }

                // settings is passed by ref so that the connection settings created for the
                // version request are reused for the login.pl probe below.
                ms_http_helper_return httpReturn = getVersionFromServer(out version, ref settings);

                if (LoginCancellationToken != null && LoginCancellationToken.IsCancelRequested)
                {
                    return ServerStatus_e.msStatusCantAccess;
                }

                // Ready needs both a successful request and a non-empty version string. A
                // successful reply without "Version " falls through to the HTTP status checks.
                if (httpReturn.isOk() && !string.IsNullOrWhiteSpace(version))
                {
                    // Mascot 2.1 or 2.2? Note Mascot 2.2 is version 2.1.x, revision 3 onward
                    if (version.StartsWith("2.1."))
                    {
                        try
                        {
                            // Only 2.1.x servers will have this
                            string htmlResponse;
                            // A 2.1.x server that gives an empty answer to the security query, or
                            // fails on it, is recorded as "2.0.0". IsNewerThanOrSame(2, 1) then
                            // returns false for it.
                            if (UrlHelper.DownloadTextPage(UrlHelper.BuildUri(URL, null, null, null).Uri, "login.pl?issecurityenabled", settings, out htmlResponse).isOk())
                            {
                                if (string.IsNullOrWhiteSpace(htmlResponse))
                                {
                                    // 2.1 (revision < 3)
                                    version = "2.0.0";
                                }
                            }
                        }
                        catch (Exception)
                        {
                            version = "2.0.0";
                        }
                    }

                    if (httpReturn.isOk() && Version != version)
                    {
                        Version = version;
                    }
                    // Ready is set after the version has been stored, so code that checks for
                    // Ready can read Version straight away.
                    lastStatus_ = ServerStatus_e.msStatusReady;
                }
                else if (httpReturn.httpStatusCode() == 404)
                {
                    // 404 from client.pl gives WrongVersion, 407 gives proxy authentication and
                    // 401 gives web authentication. Every other failure becomes CantAccess with a
                    // formatted HTTP error message.
                    lastStatus_ = ServerStatus_e.msStatusWrongVersion;
                }
                else if (httpReturn.httpStatusCode() == 407)
                {
                    lastStatus_ = ServerStatus_e.msStatusProxyAuthenticationRequired;
                }
                else if (httpReturn.httpStatusCode() == 401)
                {
                    lastStatus_ = ServerStatus_e.msStatusWebAuthenticationRequired;
                }
                else
                {
                    lastStatus_ = ServerStatus_e.msStatusCantAccess;
                    error_ = ErrorCodes_e.ERR_HTTP_ERROR_CODE.GetErrorString(URL, httpReturn.getErrorText(), httpReturn.getHttpStatusCode());
                }

                if (lastStatus_ != ServerStatus_e.msStatusReady && !version.IsNullOrWhiteSpace())
                {
                    ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.crit, ms_loggingmonitor.Source_e.http, 0, version);
                }
            }
            catch (WebException e)
            {
                // A WebException gives the same mapping: 404 means WrongVersion and 407 means
                // proxy authentication. Any other error, or one with no response, becomes
                // CantAccess with the exception message.
                if (e.Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.NotFound)
                {
                    lastStatus_ = ServerStatus_e.msStatusWrongVersion;
                }
                else
                {
                    ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.warn, ms_loggingmonitor.Source_e.srvr, 0, e.Message);
                    error_ = e.Message;
                    if (e.Response != null && ((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        lastStatus_ = ServerStatus_e.msStatusProxyAuthenticationRequired;
                    }
                    else
                    {
                        lastStatus_ = ServerStatus_e.msStatusCantAccess;
                        if (e.Response != null)
                        {
                            error_ = ErrorCodes_e.ERR_HTTP_ERROR_CODE.GetErrorString(URL, e.Message, ((HttpWebResponse)e.Response).StatusCode);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any other exception also gives CantAccess. A blank message is replaced so that
                // LastErrorMessage is never empty after a failure.
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.warn, ms_loggingmonitor.Source_e.srvr, 0, e.Message);
                ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.srvr, PurifierApiEnvironment.IsLogExceptionStackTrace);
                lastStatus_ = ServerStatus_e.msStatusCantAccess;
                error_ = e.Message;
                if (error_.IsNullOrWhiteSpace())
                {
                    error_ = "Unknown Error";
                }
            }
            finally
            {
                // The check time is stamped even after an exception or a cancelled probe, so the
                // next call within the window does not probe again unless the stored status is
                // Unknown or an authentication state.
                serverLastChecked_ = DateTime.Now.ToUnixTimestamp();
            }

            return lastStatus_;
        }

        /// <summary>
        /// Forgets everything learned from the server: the status becomes Unknown, the check time
        /// 0, the connection is disposed and the error cleared. The next Test or LoginToServer
        /// starts from nothing.
        /// </summary>
        public void ClearServerStatus()
        {
            lastStatus_ = MascotServer.ServerStatus_e.msStatusUnknown;
            serverLastChecked_ = 0;
            if (Connection != null)
            {
                Connection.Dispose();
                connection_ = null;
            }
            error_ = string.Empty;
        }

        /// <summary>
        /// Returns whether the server version is at least major.minor.running. A minor or running
        /// of -1 means that part is not compared. For example, with Version "2.3.1", (2) and (2, 2)
        /// are true, (2, 3, 1) is true and (2, 5) is false. Without a known version the server is
        /// probed, and false is returned unless it is Ready.
        /// </summary>
        public bool IsNewerThanOrSame(int major, int minor = -1, int running = -1)
        {
            // A blank Version is first filled from the XML copy, which avoids a network probe when
            // a saved version exists.
            if (Version.IsNullOrWhiteSpace() && !xmlServerVersion_.IsNullOrWhiteSpace())
            {
                Version = xmlServerVersion_;
            }
            // With no version at all, the method gives up on cancellation or asks the server
            // through Test, which stores the version when the server is Ready.
            if (string.IsNullOrEmpty(Version))
            {
                // Not found current Mascot version, possibly because this
                // xml was saved from a Distiller, so we need to see if the server is is
                if (LoginCancellationToken.IsCancelRequested)
                {
                    return false;
                }
                Test();
                if (lastStatus_ != MascotServer.ServerStatus_e.msStatusReady)
                {
                    return false;
                }
            }
            if (!string.IsNullOrEmpty(Version))
            {
                // System.Version.Parse throws on text that is not a dotted number list, and a
                // one-part string such as "2" also throws. The versions produced by Test are
                // dotted numbers such as "2.0.0".
                System.Version serverVersion = System.Version.Parse(Version);
                if (serverVersion.Major < major)
                {
                    return false;
                }
                else if (serverVersion.Major > major)
                {
                    return true;
                }
                // Equal major versions with no minor given count as newer or the same.
                if (minor == -1)
                {
                    return true;
                }
                if (serverVersion.Minor < minor)
                {
                    return false;
                }
                else if (serverVersion.Minor > minor)
                {
                    return true;
                }
                if (running == -1)
                {
                    return true;
                }
                if (serverVersion.Build < running)
                {
                    return false;
                }
                else if (serverVersion.Build > running)
                {
                    return true;
                }
                // Reached only when major, minor and build all match, so an equal version counts
                // as newer or the same.
                return true;
            }
            return false;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Connection settings for client.pl calls, with the protocol, timeout and the current
        /// session id. Connection must not be null, so callers are expected to have logged in
        /// first.
        /// </summary>
        private ms_connection_settings getConnectionSettings()
        {
            ms_connection_settings settings = UrlHelper.GetConnectionSettings(UrlHelper.BuildUri(URL, null, null, null).Uri, null, this);
            settings.setHttpProtocol(HTTPProtocol);
            settings.setConnectionTimeout(Timeout);
            if (!Connection.GetSessionId().IsNullOrWhiteSpace())
            {
                settings.setSessionID(Connection.GetSessionId());
            }
            return settings;
        }

        /// <summary>
        /// Requests client.pl with the version parameter and pulls the version number out of the
        /// reply. version stays "" on failure or when the reply lacks the "Version " marker. When
        /// the caller passes no settings, new ones are created and handed back through the ref
        /// parameter.
        /// </summary>
        private ms_http_helper_return getVersionFromServer(out string version, ref ms_connection_settings settings)
        {
            version = "";

            if (settings == null)
            {
                settings = UrlHelper.GetConnectionSettings(UrlHelper.BuildUri(URL, null, null, null).Uri, null, this);
                settings.setHttpProtocol(HTTPProtocol);
                settings.setConnectionTimeout(Timeout);
            }

            string response;
            Dictionary<string, string> urlParams = new Dictionary<string, string>();
            urlParams["version"] = "1";
            ms_http_helper_return result = UrlHelper.DownloadTextPage(UrlHelper.BuildUri(URL, new string[] { "client.pl" }, urlParams, null).Uri, "version", settings, out response);

            if (result.isOk())
            {
                // Everything after the 8-character "Version " marker is kept, trimmed. For
                // example, a reply "Version 2.5.1\n" gives "2.5.1".
                if (response.IndexOf("Version ") > -1)
                {
                    version = response.Substring(response.IndexOf("Version ") + 8).Trim();
                }
            }
            else
            {
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.warn, ms_loggingmonitor.Source_e.http, 263937, ErrorCodes_e.ERR_DOWNLOAD_FAILED.GetErrorString(response));
            }

            return result;
        }

        #endregion

        #region Proxies

        /// <summary>
        /// Returns the proxy address and credentials that requests to this server would use, and
        /// true when there is a proxy. Default mode asks the system. Manual mode uses Server and
        /// the proxy credentials stored for this server. No-proxy mode leaves everything empty.
        /// </summary>
        public bool GetProxy(out string proxyUrl, out string proxyUsername, out string proxyPassword)
        {
            proxyUrl = "";
            proxyUsername = "";
            proxyPassword = "";

            if (ProxyType == ms_connection_settings.PROXY_TYPE.msPROXY_DEFAULT)
            {
                // Use system proxy
                List<WebProxy> proxies = UrlHelper.GetProxy(URL);
                if (proxies.Count > 0)
                {
                    System.Version httpProtocol = Protocol == 1 ? HttpVersion.Version10 : HttpVersion.Version11;
                    // Each system proxy is tried in order. The first one through which the server
                    // URL can be opened without an exception is chosen, together with its network
                    // credentials if it has any.
                    foreach (WebProxy webProxy in proxies)
                    {
                        try
                        {
                            HttpWebRequest request;
                            using (UrlHelper.OpenUri(out request, UrlHelper.BuildUri(URL, null, null, null).Uri, webProxy, httpProtocol, Timeout))
                            {
                                proxyUrl = webProxy.Address.ToString();
                                if (webProxy.Credentials != null && webProxy.Credentials is NetworkCredential)
                                {
                                    proxyUsername = (webProxy.Credentials as NetworkCredential).UserName;
                                    proxyPassword = (webProxy.Credentials as NetworkCredential).Password;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                        if (!string.IsNullOrWhiteSpace(proxyUrl))
                        {
                            break;
                        }
                    }
                }
            }
            else if (ProxyType == ms_connection_settings.PROXY_TYPE.msPROXY_NOPROXY)
            {
            }
            else if (ProxyType == ms_connection_settings.PROXY_TYPE.msPROXY_MANUAL)
            {
                // The manual proxy address is the Server setting. The credentials are looked up
                // under PROXY_SERVER for this server's base URL, with an empty user name.
                proxyUrl = Server;
                PurifierPasswordManager.PurifierPassword password = PurifierPasswordManager.GetPasswordManager().GetPassword(PasswordType_e.PROXY_SERVER, ServerWithoutCGI(), "", true);
                if (password != null)
                {
                    proxyUsername = password.Username;
                    proxyPassword = password.Password;
                }
            }
            return !string.IsNullOrWhiteSpace(proxyUrl);
        }

        #endregion

        #region Errors

        /// <summary>
        /// Turns a task error code into text. Non-negative codes are looked up on the server
        /// through ms-geterror.exe after a login, and any failure gives an empty string. -1 gives
        /// the crashed message, and every other negative code gives the killed message.
        /// </summary>
        public string GetErrorString(int errorcode)
        {
            if (errorcode >= 0)
            {
                // Logs in even when a session may already exist, so this call can take as long as
                // a full login.
                if (MascotConnection.Success(LoginToServer()))
                {
                    string errorText;
                    if (UrlHelper.GetHTTPHelper(new Uri(URL), Connection.Session.getSessionID(), this).httpGetString("ms-geterror.exe?" + errorcode, out errorText).isOk())
                    {
                        return errorText;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
            else if (errorcode == -1)
            {
                return PurifierRes.IDS_SEARCH_CRASHED;
            }
            else
            {
                return PurifierRes.IDS_SEARCH_KILLED;
            }
        }

        /// <summary>
        /// Fetches a task's last error from client.pl. Servers older than 2.5 and failed requests
        /// give an empty string. Like the other client.pl calls, it needs a Connection for its
        /// settings.
        /// </summary>
        public string GetTaskLastError(string taskid)
        {
            if (IsNewerThanOrSame(2,5))
            {
                string output;
                string requestURL = string.Format("?last_error&task_id={0}", taskid);

                var http = UrlHelper.DownloadTextPage(UrlHelper.BuildUri(this.URL, new string[] { "client.pl" }, null, null).Uri, requestURL, getConnectionSettings(), out output);
                if (http.isOk())
                {
                    return output;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Extra check to see if proxy authentication is required. This should
        /// only be called after Test() has failed
        /// </summary>
        /// <returns></returns>
        public bool IsProxyAuthenticationRequired()
        {
            // Returns true at once when the cached status already says proxy authentication is
            // needed. Otherwise it opens the server URL directly, through the proxy from GetProxy
            // when there is one, and checks for HTTP 407.
            try
            {
                if (this.LastKnownStatus == ServerStatus_e.msStatusProxyAuthenticationRequired)
                    return true;

                WebProxy serverProxy = null;
                string url, name, pword;
                if (GetProxy(out url, out name, out pword))
                {
                    serverProxy = new WebProxy(url);
                }
                using (HttpWebResponse WebResponse = (HttpWebResponse)UrlHelper.OpenUri(new Uri(this.URL),
                    serverProxy, Protocol == 1 ? HttpVersion.Version10 : HttpVersion.Version11, 60).GetResponse())
                {
                    return WebResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired;
                }
            }
            catch (WebException e)
            {
                // A WebException that carries a response is judged by its status code. Without a
                // response, its message is stored in error_ and the answer is false. Other
                // exceptions reach the caller.
                if (e.Response != null)
                {
                    return ((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.ProxyAuthenticationRequired;
                }
                error_ = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns true when security is off. With security on it returns the session's answer, or
        /// null when there is no valid connection or the permission query fails, with the reason
        /// stored in error_. Reading IsSecurityEnabled may itself probe the server.
        /// </summary>
        public bool? IsTaskPermitted(ms_security_tasks.TASKID task)
        {
            bool permitted = true;
            if (IsSecurityEnabled)
            {
                if (Connection == null || !Connection.IsValid)
                {
                    return null;
                }
                if (!Connection.Session.getIsPermitted(task, out permitted))
                {
                    this.error_ = Connection.Session.getLastErrorString();
                    return null;
                }
            }
            return permitted;
        }
        #endregion

        #region Finalisation
        /// <summary>
        /// Releases the connection and suppresses finalisation, following the standard dispose
        /// pattern.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the connection when there is one, whatever the value of disposing, and leaves
        /// connection_ pointing at the disposed object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (connection_ != null)
            {
                connection_.Dispose();
            }
        }
        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every caller in this class passes the property name explicitly. CallerMemberName
        /// supplies the calling member's name only when the argument is left out.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName]string property = "")
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        #region IEquatable

        /// <summary>
        /// Anything that is not a MascotServer is unequal. Otherwise the typed Equals decides.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is MascotServer && Equals(obj as MascotServer);
        }

        /// <summary>
        /// The same instance is equal without further checks. Otherwise URL, Host, password,
        /// protocol and proxy codes, proxy Server, Timeout and Username must all match. Version,
        /// status and connection are ignored.
        /// </summary>
        public bool Equals(MascotServer other)
        {
            if (other == null)
            {
                return false;
            }
            bool eq = object.ReferenceEquals(this, other);
            if (!eq)
            {
                eq = other.URL == this.URL &&
                    other.Host == this.Host &&
                    other.GetPassword() == this.GetPassword() &&
                     other.Protocol == this.Protocol &&
                     other.Proxy == this.Proxy &&
                     other.Server == this.Server &&
                     other.Timeout == this.Timeout &&
                     other.Username == this.Username;
            }
            return eq;
        }

        /// <summary>
        /// Hashes the concatenation of the same fields that Equals compares, so equal instances
        /// always produce equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(URL)
                .Append(Host)
                .Append(this.GetPassword())
                .Append(Protocol)
                .Append(Proxy)
                .Append(Server)
                .Append(Timeout)
                .Append(Username);
            return sb.ToString().GetHashCode();
        }

        /// <summary>
        /// The casts to object compare with null by reference, so this operator does not call
        /// itself. Two nulls are equal, and a null is never equal to an instance.
        /// </summary>
        public static bool operator ==(MascotServer lhs, MascotServer rhs)
        {
            if ((object)lhs == null)
            {
                if ((object)rhs == null)
                {
                    return true;
                }
                return false;
            }
            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Defined as the exact negation of ==, so the two operators cannot disagree.
        /// </summary>
        public static bool operator !=(MascotServer lhs, MascotServer rhs)
        {
            return !(lhs == rhs);
        }
        #endregion
    }
}
