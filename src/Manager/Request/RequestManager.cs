/*
 * Sends form-encoded HTTPS requests to the login server to log in, log out and send logs, and runs
 * file downloads with progress, completion and cancel callbacks. One shared instance keeps the
 * session cookie: Request stores any Set-Cookie reply, and MakeWebClient puts that cookie on each
 * new client. Login posts the credentials with a Unix-second timestamp that is also part of the
 * password encryption key. RetryLogin reuses that same timestamp to decrypt the returned SSH key,
 * then saves the server and user details in LocalManager. SendLog calls RetryLogin when the server
 * answers with code 2. The download handlers and the three callbacks all work through the instance
 * fields of the current download.
 */
using MailBiz.Manager.Util;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Specialized;
using System.Text;
using System.Diagnostics.Eventing.Reader;
using System.Windows;
using System.IO;

namespace MailBiz.Manager.Request
{
    class RequestManager
    {
        /// <summary>
        /// Single shared instance, created on the first GetInstance call and reused after that.
        /// </summary>
        private static RequestManager __manager;
        /// <summary>
        /// Session cookie from the last reply that set one. It is null until then and is sent on
        /// every client built afterwards.
        /// </summary>
        private string _cookie;
        /// <summary>
        /// Target path of the current download. It is set to null when the download cannot be
        /// started, and the completion handler uses it to report or delete the file.
        /// </summary>
        private string _downloadFileName;
        /// <summary>
        /// Bytes received when progress was last reported. Zero means no progress event has arrived
        /// yet for this download.
        /// </summary>
        private long _beforeReceiveBytes;
        /// <summary>
        /// Caller-supplied callbacks. Each one is optional and is skipped while it is null.
        /// </summary>
        private DelegateDownloadProgress _delegateDownloadProgress;
        private DelegateDownloadComplete _delegateDownloadComplete;
        private DelegateDownloadCancel _delegateDownloadCancel;

        public static RequestManager GetInstance()
        {
            if (__manager == null)
            {
                __manager = new RequestManager();
            }
            return __manager;
        }

        private RequestManager()
        {
        }

        /// <summary>
        /// Changes process-wide ServicePointManager settings: only TLS 1.2 is used, and a server
        /// certificate is accepted only when validation reports no policy errors. It runs again
        /// each time a client is built. A failure here is logged, not thrown.
        /// </summary>
        public static void InitiateSSLTrust()
        {
            try
            {
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback =
                    new RemoteCertificateValidationCallback(
                        delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == SslPolicyErrors.None; }
                    );
            }
            catch (Exception e)
            {
                UtilManager.WriteLog("RequestManager :: InitateSSLTrust :: error :: " + e.Message);
            }
        }

        public void SetDownloadProgressDelegate(DelegateDownloadProgress delegateDownloadProgress)
        {
            _delegateDownloadProgress = delegateDownloadProgress;
        }

        public void SetDownloadCompleteDelegate(DelegateDownloadComplete delegateDownloadComplete)
        {
            _delegateDownloadComplete = delegateDownloadComplete;
        }
        public void SetDownloadCancelDelegate(DelegateDownloadCancel delegateDownloadCancel)
        {
            _delegateDownloadCancel = delegateDownloadCancel;
        }

        /// <summary>
        /// Builds a client that carries the stored cookie, if there is one, and the user agent, and
        /// it reapplies the process TLS settings first.
        /// </summary>
        public WebClient MakeWebClient()
        {
            WebClient client = new WebClient();
            if (_cookie != null)
            {
                client.Headers["Cookie"] = _cookie;
            }
            setUserAgent(client);
            InitiateSSLTrust();
            return client;
        }

        /// <summary>
        /// Works like MakeWebClient, but each request made by the client times out after the given
        /// number of seconds.
        /// </summary>
        public TimeoutWebClient MakeTimeoutWebClient(int timeout)
        {
            TimeoutWebClient client = new TimeoutWebClient(timeout);
            if (_cookie != null)
            {
                client.Headers["Cookie"] = _cookie;
            }
            setUserAgent(client);
            InitiateSSLTrust();
            return client;
        }

        private void setUserAgent(WebClient client)
        {
            string appVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            appVersion = appVersion.Substring(0, appVersion.Length - 2);
            string osVersion = Environment.OSVersion.ToString();
            client.Headers["User-Agent"] = "MEM " + appVersion + " (PCAgent; " + osVersion + ")";
        }

        /// <summary>
        /// Posts the values as a form and decodes the reply as UTF-8. A WebException is passed on
        /// to the caller, while any other error is logged and gives null. A Set-Cookie header in
        /// the reply replaces the stored cookie, and a reply without one keeps the old cookie.
        /// </summary>
        private string Request(string requestPath, NameValueCollection values, WebClient client = null)
        {
            string responseString = null;
            try
            {
                if (client == null)
                {
                    client = MakeWebClient();
                }
                // Set again here because a client supplied by the caller may not have it.
                setUserAgent(client);
                UtilManager.WriteLog("RequestManager :: Request :: headers " + string.Join(", ", client.Headers.AllKeys));
                byte[] response = client.UploadValues(requestPath, values);
                responseString = Encoding.UTF8.GetString(response);

                string cookie = client.ResponseHeaders.Get("Set-Cookie");
                if (cookie != null)
                {
                    _cookie = cookie;
                }
                UtilManager.WriteLog("RequestManager :: Request :: response headers " + string.Join(", ", client.ResponseHeaders.AllKeys));
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception e)
            {
                UtilManager.WriteLog("RequestManager :: Request :: Exception :: " + e.Message);
            }
            return responseString;
        }

        public string RetryLogin(UserInformation user)
        {
            UtilManager.WriteLog("RequestManager :: RetryLogin :: Retry Login ");
            // Unix seconds. The same value goes into the login request and into the key that
            // decrypts ssh_key, so both must come from this one variable.
            int timestamp = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            WebClient client = MakeWebClient();
            string response = Login(client, user, timestamp);
            // A reply with a non-zero code is returned unchanged, and nothing in LocalManager is
            // updated.
            JObject obj = JObject.Parse(response);
            int returnCode = (int)obj["code"];
            if (returnCode == 0)
            {
                UtilManager.WriteLog("RequestManager :: RetryLogin :: Retry Login Success");
                LocalManager localManager = LocalManager.GetInstance();
                localManager.SetMailpod((string)obj["mailpod_ip"], (string)obj["mailpod_port"]);
                string sshKey = (string)obj["ssh_key"];
                // The key is the timestamp followed by the user id, so time 1000 with user id u1
                // gives the key 1000u1.
                sshKey = UtilManager.AESDecrypt256(sshKey, timestamp.ToString() + user.GetUserId());
                localManager.SetSsh((string)obj["ssh_user"], (string)obj["ssh_pwd"], (string)obj["ssh_host"], (string)obj["ssh_port"], sshKey);
                localManager.SetUserName((string)obj["user_name"]);
                localManager.SetUserEmail((string)obj["user_email"]);
            }
            return response;
        }

        /// <summary>
        /// Posts the credentials and agent details to /agent/login on the given client. The
        /// password is AES-encrypted with the same timestamp-plus-user-id key. The caller must keep
        /// the timestamp to decrypt what the reply returns.
        /// </summary>
        public string Login(WebClient client, UserInformation user, int timestamp)
        {
            string responseString = null;
            try
            {
                
                LocalManager localManager = LocalManager.GetInstance();

                NameValueCollection values = new NameValueCollection();
                values["agent_id"] = UtilManager.GetStringRegistry("M@ILBiZ_AGENT", "AgentId");
                values["uid"] = user.GetUserId();
                values["pwd"] = UtilManager.MakeAesPassword(user.GetPassword(), timestamp.ToString() + user.GetUserId());
                values["server"] = user.GetServerUrl();
                values["time"] = timestamp.ToString();
                values["is_auto"] = localManager.GetAutoLogin()?"1":"0";
                values["lang"] = localManager.GetLanguage();
                values["version"] = localManager.GetVersion();
                values["pc_name"] = localManager.GetPcName();
                values["mac_address"] = localManager.GetMacAddress();

                String url = "https://" + user.GetServerUrl() + ":" + user.GetPort() + "/agent/login";
                // Blanks the cookie header so the login does not carry the old session. Request
                // then stores the new session cookie from the reply.
                client.Headers["Cookie"] = "";
                responseString = Request(url, values, client);
            }
            catch (WebException e)
            {
                throw e;
            }
            return responseString;
        }

        /// <summary>
        /// Posts the user id to /agent/logout. Errors are only logged, and a null user does
        /// nothing. The stored cookie is left unchanged.
        /// </summary>
        public void Logout(UserInformation user)
        {
            if (user != null)
            {
                NameValueCollection values = new NameValueCollection();
                values["uid"] = user.GetUserId();

                String url = "https://" + user.GetServerUrl() + ":" + user.GetPort() + "/agent/logout";

                string response = null;
                try
                {
                    response = Request(url, values);
                    if (response != null)
                    {
                        JObject obj = JObject.Parse(response);
                        int returnCode = (int)obj["code"];
                    }
                }
                catch (WebException e)
                {
                    UtilManager.WriteLog("RequestManager :: Logout :: WebException :: " + e.Message);
                }
                catch (Exception e)
                {
                    UtilManager.WriteLog("RequestManager :: Logout :: Exception :: " + e.Message);
                }
            }

        }

        /// <summary>
        /// Code 2 means the session expired. The method logs in again once and resends; the resend
        /// does not log in again. A failed re-login or a broken reply gives false.
        /// </summary>
        public bool SendLog(UserInformation user, string processPath, string remoteAddress, string forwardAddress, bool retryLogin = true)
        {
            bool sendLogSuccess = false;
            if (user != null)
            {
                string response = null;
                try
                {
                    // Keeps the text after the last backslash, so C:\Apps\tool.exe gives tool.exe.
                    // A path with no backslash is used whole.
                    string[] pathArray = processPath.Split('\\');
                    string processName = pathArray[pathArray.Length - 1];
                    string fromAddress = UtilManager.GetRealIpAddress().ToString();

                    NameValueCollection values = new NameValueCollection();
                    values["process_name"] = processName;
                    values["from"] = fromAddress;
                    values["to"] = remoteAddress;


                    String url = "https://" + user.GetServerUrl() + ":" + user.GetPort() + "/agent/send_log";

                    // A null reply, which comes from a non-web error inside Request, leaves the
                    // result false.
                    response = Request(url, values);
                    if (response != null)
                    {
                        JObject obj = JObject.Parse(response);
                        int returnCode = (int)obj["code"];
                        if (returnCode == 0)
                        {
                            UtilManager.WriteLog("RequestManager :: SendLog :: Success ");
                            sendLogSuccess = true;
                        }
                        else if (returnCode == 2 && retryLogin)
                        {
                            UtilManager.WriteLog("RequestManager :: SendLog :: sessionTimeout :: Retry Login ");
                            response = RetryLogin(user);
                            obj = JObject.Parse(response);
                            returnCode = (int)obj["code"];
                            if (returnCode == 0)
                            {
                                UtilManager.WriteLog("RequestManager :: SendLog :: sessionTimeout :: Retry Login Success");
                                sendLogSuccess = SendLog(user, processPath, remoteAddress, forwardAddress, false);
                            }
                        }
                        else
                        {
                            // Any other code is logged here with the raw reply, and so is code 2
                            // on the resend where retryLogin is false.
                            UtilManager.WriteLog("RequestManager :: SendLog :: Failed :: " + response);
                        }
                    }
                }
                catch (WebException e)
                {
                    UtilManager.WriteLog("RequestManager :: SendLog :: WebException :: " + e.Message);
                }
                catch (Exception e)
                {
                    UtilManager.WriteLog("RequestManager :: SendLog :: Exception :: " + e.Message);
                }
            }
            return sendLogSuccess;
        }

        /// <summary>
        /// Starts the download and returns at once, so true means only that it started. The
        /// handlers are attached on each call and removed by the completion handler, which keeps
        /// them from piling up on a reused client. The progress baseline is reset for the new file.
        /// </summary>
        public bool DownloadFileAsync(WebClient client, string url, string fileName)
        {
            UtilManager.WriteLog("RequestManager :: DownloadFileAsync :: Start ");
            bool result = false;

            _beforeReceiveBytes = 0;
            try
            {
                _downloadFileName = fileName;
                client.DownloadProgressChanged += Client_DownloadProgressChanged;
                client.DownloadFileCompleted += Client_DownloadFileCompleted;
                client.DownloadFileAsync(new Uri(url), fileName);
                result = true;
                UtilManager.WriteLog("RequestManager :: DownloadFileAsync :: Request Success ");
            }
            catch (Exception e)
            {
                UtilManager.WriteLog("RequestManager :: DownloadFile :: Error ::" + e.Message);
                result = false;
                // With no file name, the success branch calls no callback and the cancel branch
                // finds no file to delete.
                _downloadFileName = null;
            }
            UtilManager.WriteLog("RequestManager :: DownloadFileAsync :: End ");
            return result;
        }

        /// <summary>
        /// Detaches both handlers from the sending client before reporting. A sender that is not a
        /// WebClient is ignored.
        /// </summary>
        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            WebClient client = sender as WebClient;

            UtilManager.WriteLog("RequestManager :: Client_DownloadFileCompleted :: Start");
            if (client != null)
            {
                client.DownloadProgressChanged -= Client_DownloadProgressChanged;
                client.DownloadFileCompleted -= Client_DownloadFileCompleted;

                // A download that fails is handled like a cancelled one.
                if (e.Cancelled == false && e.Error == null)
                {
                    if (_downloadFileName != null)
                    {
                        UtilManager.WriteLog("RequestManager :: Client_DownloadFileCompleted :: Success");
                        if (_delegateDownloadComplete != null)
                        {
                            _delegateDownloadComplete(_downloadFileName);
                        }
                    }
                }
                else
                {
                    UtilManager.WriteLog("RequestManager :: Client_DownloadFileCompleted :: Cancel");
                    // A cancelled or failed download deletes its partial file before the cancel
                    // delegate runs.
                    if (File.Exists(_downloadFileName))
                    {
                        File.Delete(_downloadFileName);
                    }
                    if (_delegateDownloadCancel != null)
                    {
                        _delegateDownloadCancel();
                    }
                }
            }
            UtilManager.WriteLog("RequestManager :: Client_DownloadFileCompleted :: End");
        }

        /// <summary>
        /// Limits how often progress is reported. The first event only sets the baseline. Later
        /// events report when more than 524288 bytes have arrived since the last report, and the
        /// event where received equals total also reports. Example: with baseline 100000, an event
        /// at 700000 gives 600000, which is more than 524288, so it reports and the baseline moves
        /// to 700000. An event at 900000 then gives 200000 and is skipped unless it is the final
        /// one.
        /// </summary>
        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (_beforeReceiveBytes == 0)
            {
                _beforeReceiveBytes = e.BytesReceived;
            }
            else
            {
                Int64 receiveSize = e.BytesReceived - _beforeReceiveBytes;
                if (receiveSize > 524288)
                {
                    _beforeReceiveBytes = e.BytesReceived;
                    if (_delegateDownloadProgress != null)
                    {
                        _delegateDownloadProgress(e.BytesReceived, e.TotalBytesToReceive);
                    }
                }
                else
                {
                    if (e.BytesReceived == e.TotalBytesToReceive)
                    {
                        if (_delegateDownloadProgress != null)
                        {
                            _delegateDownloadProgress(e.BytesReceived, e.TotalBytesToReceive);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// WebClient whose requests time out after the given number of seconds, 20 by default, which is
    /// 20000 ms. It also keeps the last request it created.
    /// </summary>
    class TimeoutWebClient : WebClient
    {
        int _timeout;
        WebRequest _request;
        public TimeoutWebClient(int timeout = 20)
        {
            _timeout = timeout;
        }
        protected override WebRequest GetWebRequest(Uri address)
        {
            _request = base.GetWebRequest(address);
            _request.Timeout = _timeout * 1000;
            return _request;
        }

        /// <summary>
        /// Reads the status of the last request's response. It gives NotFound when no request has
        /// been made or when the response is not an HTTP response.
        /// </summary>
        public HttpStatusCode GetStatusCode()
        {
            HttpStatusCode code = HttpStatusCode.NotFound;

            if (_request != null)
            {
                var response = GetWebResponse(_request) as HttpWebResponse;

                if (response != null)
                {
                    code = response.StatusCode;
                }
            }
            return code;
        }
    }
}
