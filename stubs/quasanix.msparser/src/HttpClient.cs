// Stand-in for quasanix.msparser: the search-server client classes (HTTP client, sessions, searches, connection settings, progress).
// Written from what the callers use. A value set is kept and read back, a collection holds what
// is added to it; reading a file or talking to a server reports the failure through ms_errors.
namespace quasanix.msparser
{
    public partial class ms_connection_settings : ms_errors
    {
        public enum HTTP_PROTOCOL
        {
            msHTTP_1_1 = 0,
            msHTTP_1_0 = 1,
            msHTTP_AUTO = 2,
        }

        public enum PROXY_TYPE
        {
            Use_Proxy_Manual = 0,
            msPROXY_MANUAL = 1,
            msPROXY_NOPROXY = 2,
            msPROXY_DEFAULT = 3,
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

        public void setSessionID(string sessionId)
        {
            Bag.Set("sessionid", sessionId);
        }

        public void setProxyServerType(object proxyType)
        {
            Bag.Set("proxyservertype", proxyType);
        }

        public void setProxyServer(string proxy_url)
        {
            Bag.Set("proxyserver", proxy_url);
        }

        public void setProxyUsername(string proxy_username)
        {
            Bag.Set("proxyusername", proxy_username);
        }

        public void setProxyPassword(string proxy_password)
        {
            Bag.Set("proxypassword", proxy_password);
        }

        public void setHttpUsername(string username)
        {
            Bag.Set("httpusername", username);
        }

        public void setHttpPassword(string password)
        {
            Bag.Set("httppassword", password);
        }

        public void setUserAgent(string arg0)
        {
            Bag.Set("useragent", arg0);
        }

        public void setRedirectPolicy(object msHTTP_NO_REDIRECT)
        {
            Bag.Set("redirectpolicy", msHTTP_NO_REDIRECT);
        }

        public void setHttpProtocol(object hTTPProtocol)
        {
            Bag.Set("httpprotocol", hTTPProtocol);
        }

        public void setConnectionTimeout(int timeout)
        {
            Bag.Set("connectiontimeout", timeout);
        }
    }

    public partial class ms_http_client : ms_errors
    {
        public enum LoginResultCode
        {
            LOGIN_OK = 0,
            SSL_LOGIN_FAILED = 1,
            LOGIN_FAIL = 2,
            LOGIN_WARNING = 3,
            loginCONNECT_FAILURE = 4,
            loginDENIED = 5,
            loginOK = 6,
            loginONLY_SEARCHES = 7,
        }

        public ms_http_client() { }

        public ms_http_client(string uRL, ms_connection_settings connectionSettings)
        {
            Bag.Set("ctor.uRL", uRL);
            Bag.Set("ctor.connectionSettings", connectionSettings);
        }

        public LoginResultCode userLogin(string username, string password, ms_http_client_session session)
        {
            CannotConnect(username);
            return default(LoginResultCode);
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

        public string getSearchTaskID()
        {
            return Bag.Get<string>("searchtaskid") ?? "";
        }

        public bool getResultsFileName(out string resultsFile)
        {
            resultsFile = "";
            return Bag.Get<bool>("resultsfilename");
        }

        public ms_http_client_search(ms_http_client_session session, string taskId)
        {
            Bag.Set("ctor.session", session);
            Bag.Set("ctor.taskId", taskId);
        }

        public bool getStatus(out int status, out int errNum)
        {
            status = default(int);
            errNum = default(int);
            return Bag.Get<bool>("statu");
        }

        public bool downloadResultsFile(string filename, ms_http_helper_progress oProgress)
        {
            CannotConnect(filename);
            return default(bool);
        }

        public bool downloadPercolatorFile(string filename, ms_http_helper_progress oProgress)
        {
            CannotConnect(filename);
            return default(bool);
        }
    }

    public partial class ms_http_client_session : ms_errors
    {
        public ms_http_client_session() { }

        public string getSessionID()
        {
            return Bag.Get<string>("sessionid") ?? "";
        }

        public ms_http_client_session(ms_http_helper arg0, string sessionId)
        {
            Bag.Set("ctor.arg0", arg0);
            Bag.Set("ctor.sessionId", sessionId);
        }

        public void logout()
        {
            CannotConnect(Bag.Get<string>("ctor.configFile"));
        }

        public bool submitSearch(ms_http_client_search search, string httpHeader, string prologue, string peaklistFilename, string epilogue, ms_http_helper_progress progress, bool arg6)
        {
            CannotConnect(httpHeader);
            return default(bool);
        }

        public bool getSequenceFile(string database, VectorString accessions, vectori frames, string localFileName)
        {
            return Bag.Get<bool>("sequencefile", database, accessions, frames, localFileName);
        }

        public bool getIsPermitted(object task, out bool permitted)
        {
            permitted = default(bool);
            return Bag.Get<bool>("ispermitted", task);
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

        public ms_http_helper_return httpGetString(string action, out string sResponse)
        {
            sResponse = "";
            CannotConnect(action);
            return default(ms_http_helper_return);
        }

        public bool getProxyConfig(VectorString vProxies, VectorString vUsernames, VectorString vPasswords)
        {
            return Bag.Get<bool>("proxyconfig", vProxies, vUsernames, vPasswords);
        }
    }

    public partial class ms_http_helper_progress : ms_errors
    {
        public ms_http_helper_progress() { }

        public void setAbort() { }

        public double getProportion()
        {
            return Bag.Get<double>("proportion");
        }

        public bool isComplete()
        {
            return Bag.Get<bool>("complete");
        }

        public bool isStarted()
        {
            return Bag.Get<bool>("started");
        }

        public bool isAbortSet()
        {
            return Bag.Get<bool>("abortset");
        }
    }

    public partial class ms_http_helper_return : ms_errors
    {
        public enum ErrorTypeCode
        {
            noError = 0,
        }

        public ms_http_helper_return() { }

        public bool isOk()
        {
            return Bag.Get<bool>("ok");
        }

        public string getErrorText()
        {
            return Bag.Get<string>("errortext") ?? "";
        }

        public int getSystemError()
        {
            return Bag.Get<int>("systemerror");
        }

        public int getHttpStatusCode()
        {
            return Bag.Get<int>("httpstatuscode");
        }

        public ms_http_helper_return.ErrorTypeCode getErrorType()
        {
            return Bag.Get<ms_http_helper_return.ErrorTypeCode>("errortype");
        }

        public int httpStatusCode()
        {
            return default(int);
        }
    }

    public partial class ms_identtaskparams : ms_errors
    {
        public ms_identtaskparams() { }
    }

    public partial class ms_mascotsearch : ms_errors
    {
        public ms_mascotsearch() { }

        public const int STATUS_ERROR = 1;

        public const int STATUS_CANCELED = 2;

        public const int STATUS_NOT_FOUND = 3;

        public const int OK = 4;

        public const int STATUS_COMPLETE = 5;
    }

    public partial class ms_progress_info : ms_errors
    {
        public enum STATUS
        {
            ok = 0,
            CANCELLED = 1,
            PIS_WORKING = 2,
            PIS_INDETERMINATE = 3,
        }

        public ms_progress_info() { }

        public double getProgress()
        {
            return Bag.Get<double>("progress");
        }

        public double getTotal()
        {
            return Bag.Get<double>("total");
        }

        public string getDescription()
        {
            return Bag.Get<string>("description") ?? "";
        }

        public void clear() { }

        public int getNumberOfSubtasks()
        {
            return (int)Bag.Count("subtask");
        }

        public ms_progress_info getSubtaskProgress(int arg0)
        {
            return Bag.Get<ms_progress_info>("subtaskprogress", arg0);
        }

        public ms_progress_info.STATUS getStatus()
        {
            return Bag.Get<ms_progress_info.STATUS>("statu");
        }

        public void setBreak() { }
    }

    public partial class ms_security_tasks : ms_errors
    {
        public enum TASKID
        {
        }

        public ms_security_tasks() { }
    }
}
