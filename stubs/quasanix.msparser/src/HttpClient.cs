// Stand-in for quasanix.msparser: the search-server client classes (HTTP client, sessions, searches, connection settings, progress).
// Written from what the callers use. A value set is kept and read back, a collection holds what
// is added to it; reading a file or talking to a server reports the failure through ms_errors.
namespace quasanix.msparser
{
    public partial class ms_connection_settings : ms_errors
    {
        public enum HTTP_PROTOCOL
        {
            msHTTP_AUTO = 0,
            msHTTP_1_0 = 1,
            msHTTP_1_1 = 2,
            HTTP_DEFAULT = msHTTP_AUTO,
            HTTP_1_0 = msHTTP_1_0,
            HTTP_1_1 = msHTTP_1_1,
        }

        public enum PROXY_TYPE
        {
            msPROXY_DEFAULT = 0,
            msPROXY_NOPROXY = 1,
            msPROXY_MANUAL = 2,
            Use_Proxy_Manual = msPROXY_MANUAL,
            PROXY_DEFAULT = msPROXY_DEFAULT,
            PROXY_NOPROXY = msPROXY_NOPROXY,
            PROXY_NAMED = msPROXY_MANUAL,
        }

        public enum REDIRECT_POLICY
        {
            msHTTP_NO_REDIRECT = 0,
        }

        public ms_connection_settings() { }

        public string getSessionID()
        {
            return Bag.Get<string>("sessionid") ?? "";
        }

        public void setConnectionTimeout(int timeout)
        {
            Bag.Set("connectiontimeout", timeout);
        }

        public void setHttpPassword(string password)
        {
            Bag.Set("httppassword", password);
        }

        public void setHttpProtocol(ms_connection_settings.HTTP_PROTOCOL httpProtocol)
        {
            Bag.Set("httpprotocol", httpProtocol);
        }

        public void setHttpUsername(string username)
        {
            Bag.Set("httpusername", username);
        }

        public void setProxyPassword(string proxy_password)
        {
            Bag.Set("proxypassword", proxy_password);
        }

        public void setProxyServer(string proxy_url)
        {
            Bag.Set("proxyserver", proxy_url);
        }

        public void setProxyServerType(ms_connection_settings.PROXY_TYPE proxyType)
        {
            Bag.Set("proxyservertype", proxyType);
        }

        public void setProxyUsername(string proxy_username)
        {
            Bag.Set("proxyusername", proxy_username);
        }

        public void setRedirectPolicy(ms_connection_settings.REDIRECT_POLICY msHTTP_NO_REDIRECT)
        {
            Bag.Set("redirectpolicy", msHTTP_NO_REDIRECT);
        }

        public void setSessionID(string sessionId)
        {
            Bag.Set("sessionid", sessionId);
        }

        public void setUserAgent(string text)
        {
            Bag.Set("useragent", text);
        }
    }

    public partial class ms_http_client : ms_errors
    {
        public enum LoginResultCode
        {
            LOGIN_OK = 0,
            LOGIN_FAIL = 1,
            loginCONNECT_FAILURE = 2,
            SSL_LOGIN_FAILED = 3,
            LOGIN_WARNING = 4,
            loginONLY_SEARCHES = 5,
            myrilaccAUTHREQUIRED = 6,
            LoginResultUnknown = 7,
            loginDENIED = LOGIN_FAIL,
            loginOK = LOGIN_OK,
            Success = LOGIN_OK,
            E_MHORC__OK = LOGIN_OK,
            LoggedInOk = LOGIN_OK,
            myrilaccPASSWORD = myrilaccAUTHREQUIRED,
            myrilaccOK = LOGIN_OK,
            myrilrespOK = LOGIN_OK,
            QR_OK = LOGIN_OK,
        }

        public ms_http_client() { }

        public ms_http_client(string url, ms_connection_settings connectionSettings)
        {
            Bag.Set("ctor.url", url);
            Bag.Set("ctor.connectionSettings", connectionSettings);
        }

        /// <summary>
        /// In this stub the login never reaches a server: it records a connection error naming the
        /// URL given to the constructor and always returns loginCONNECT_FAILURE, whatever the
        /// credentials, where a real client would send them to that server.
        /// </summary>
        public LoginResultCode userLogin(string username, string password, ms_http_client_session session)
        {
            CannotConnect(Bag.Get<string>("ctor.url"));
            return LoginResultCode.loginCONNECT_FAILURE;
        }
    }

    public partial class ms_http_client_search : ms_errors
    {
        public enum SearchStatus
        {
            DONE = 0,
            ERROR = 1,
            CONTROLLER_ERROR = 2,
            NEW = 3,
            NOT_STARTED_YET = 4,
            QUEUED = 5,
            RUNNING = 6,
        }

        public ms_http_client_search() { }

        public ms_http_client_search(ms_http_client_session session, string taskId)
        {
            Bag.Set("ctor.session", session);
            Bag.Set("searchtaskid", taskId);
        }

        /// <summary>
        /// No file is fetched or written to filename here; the call only records a connection error
        /// and returns false, unlike a client that downloads from the server.
        /// </summary>
        public bool downloadPercolatorFile(string filename, ms_http_helper_progress oProgress)
        {
            return CannotConnect("search " + getSearchTaskID());
        }

        public bool downloadResultsFile(string filename, ms_http_helper_progress oProgress)
        {
            return CannotConnect("search " + getSearchTaskID());
        }

        public bool getResultsFileName(out string resultsFile)
        {
            resultsFile = "";
            return CannotConnect("search " + getSearchTaskID());
        }

        public string getSearchTaskID()
        {
            return Bag.Get<string>("searchtaskid") ?? "";
        }

        /// <summary>
        /// Both out values always come back 0 here, with an error recorded and false returned,
        /// rather than the search's state read from the server.
        /// </summary>
        public bool getStatus(out int status, out int errNum)
        {
            status = default(int);
            errNum = default(int);
            return CannotConnect("search " + getSearchTaskID());
        }
    }

    public partial class ms_http_client_session : ms_errors
    {
        public ms_http_client_session() { }

        public ms_http_client_session(ms_http_helper httpHelper, string sessionId)
        {
            Bag.Set("ctor.httpHelper", httpHelper);
            Bag.Set("sessionid", sessionId);
        }

        public bool getIsPermitted(ms_security_tasks.TASKID task, out bool permitted)
        {
            permitted = default(bool);
            return CannotConnect("session " + getSessionID());
        }

        public bool getSequenceFile(string database, VectorString accessions, vectori frames, string localFileName)
        {
            return CannotConnect("session " + getSessionID());
        }

        public string getSessionID()
        {
            return Bag.Get<string>("sessionid") ?? "";
        }

        public void logout()
        {
            CannotConnect("session " + getSessionID());
        }

        /// <summary>
        /// No search is submitted in this stub: every argument is ignored, an error is recorded and
        /// false is returned.
        /// </summary>
        public bool submitSearch(ms_http_client_search search, string httpHeader, string prologue, string peaklistFilename, string epilogue, ms_http_helper_progress progress, bool flag)
        {
            return CannotConnect("session " + getSessionID());
        }
    }

    public partial class ms_http_helper : ms_errors
    {
        public ms_http_helper() { }

        public ms_http_helper(string sUri, ms_connection_settings connectionSettings)
        {
            Bag.Set("ctor.sUri", sUri);
            Bag.Set("ctor.connectionSettings", connectionSettings);
        }

        public bool getProxyConfig(VectorString vProxies, VectorString vUsernames, VectorString vPasswords)
        {
            return CannotConnect(Bag.Get<string>("ctor.sUri"));
        }

        /// <summary>
        /// Instead of sending the request, this stub leaves sResponse empty and returns a result
        /// whose error text is the connection error just recorded.
        /// </summary>
        public ms_http_helper_return httpGetString(string action, out string sResponse)
        {
            sResponse = "";
            sResponse = "";
            CannotConnect(Bag.Get<string>("ctor.sUri"));
            var ret = new ms_http_helper_return();
            ret.Bag.Set("errortext", getLastErrorString());
            return ret;
        }
    }

    public partial class ms_http_helper_progress : ms_errors
    {
        public ms_http_helper_progress() { }

        public double getProportion()
        {
            return Bag.Get<double>("proportion");
        }

        public bool isAbortSet()
        {
            return Bag.Get<bool>("abortset");
        }

        public bool isComplete()
        {
            return Bag.Get<bool>("complete");
        }

        public bool isStarted()
        {
            return Bag.Get<bool>("started");
        }

        /// <summary>
        /// The body is empty, so nothing here sets the value isAbortSet reads.
        /// </summary>
        public void setAbort() { }
    }

    public partial class ms_http_helper_return : ms_errors
    {
        public enum ErrorTypeCode
        {
            noError = 0,
        }

        public ms_http_helper_return() { }

        public string getErrorText()
        {
            return Bag.Get<string>("errortext") ?? "";
        }

        public ms_http_helper_return.ErrorTypeCode getErrorType()
        {
            return Bag.Get<ms_http_helper_return.ErrorTypeCode>("errortype");
        }

        public int getHttpStatusCode()
        {
            return Bag.Get<int>("httpstatuscode");
        }

        public int getSystemError()
        {
            return Bag.Get<int>("systemerror");
        }

        public int httpStatusCode()
        {
            return default(int);
        }

        public bool isOk()
        {
            return Bag.Get<bool>("ok");
        }
    }

    public partial class ms_identtaskparams : ms_errors
    {
        public ms_identtaskparams() { }
    }

    public partial class ms_mascotsearch : ms_errors
    {
        public ms_mascotsearch() { }

        public const int OK = 4;

        public const int STATUS_CANCELED = 2;

        public const int STATUS_COMPLETE = 5;

        public const int STATUS_ERROR = 1;

        public const int STATUS_NOT_FOUND = 3;
    }

    public partial class ms_progress_info : ms_errors
    {
        public enum STATUS
        {
            STATUS_UNSPECIFIED = 0,
            STATUS_RUNNING = 1,
            PIS_INDETERMINATE = 2,
            STATUS_FINISHED = 3,
            STATUS_CANCELLED = 4,
            ok = STATUS_FINISHED,
            CANCELLED = STATUS_CANCELLED,
            PIS_WORKING = STATUS_RUNNING,
        }

        public ms_progress_info() { }

        public void clear() { }

        public string getDescription()
        {
            return Bag.Get<string>("description") ?? "";
        }

        public int getNumberOfSubtasks()
        {
            return (int)Bag.Count("subtask");
        }

        public double getProgress()
        {
            return Bag.Get<double>("progress");
        }

        public ms_progress_info.STATUS getStatus()
        {
            return Bag.Get<ms_progress_info.STATUS>("statu");
        }

        public ms_progress_info getSubtaskProgress(int number)
        {
            return Bag.Get<ms_progress_info>("subtaskprogress", number);
        }

        public double getTotal()
        {
            return Bag.Get<double>("total");
        }

        public void setBreak() { }
    }

    public partial class ms_security_tasks : ms_errors
    {
        public enum TASKID
        {
            DISTILLER_SUBMIT = 0,
        }

        public ms_security_tasks() { }
    }
}
