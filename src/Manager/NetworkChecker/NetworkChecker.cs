/*
 * Watches the machine's network adapters and, when addresses or availability change, re-checks
 * connectivity and reports the outcome through four delegates set by the caller; any delegate left
 * null is skipped. CheckerStart stores the target ip and port, subscribes to the NetworkChange
 * events and runs ChangeNetwork once on a background thread, while CheckerStop unsubscribes and
 * clears the stored key. ChangeNetwork runs under _networkKeyLock. It fingerprints the IPv4
 * adapter state into an MD5 key and acts only when that key differs from the last one, or when a
 * power-mode change forces it. It then calls the stop delegate, probes the server over HTTPS, and
 * can test a raw TCP greeting before calling the mail server delegate. When no active adapter
 * remains, it clears the key, reports (false, false) and starts a timed wait that may raise the
 * failure delegate.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Net;
using MailBiz.Properties;
using System.Net.Sockets;
using MailBiz.Manager.Util;
using MailBiz.Manager.Request;

namespace MailBiz.Manager.NetworkChecker
{
    /// <summary>
    /// Invoked from NetworkAvailabilityChanged with the new availability flag; it does not run
    /// ChangeNetwork.
    /// </summary>
    public delegate void DelegateCheckNetworkAvailable(bool isNetworkAvailable);

    /// <summary>
    /// Its return value is logged and becomes ChangeNetwork's result unless a later step overwrites
    /// it.
    /// </summary>
    public delegate bool DelegateStopTunnering();

    /// <summary>
    /// The first argument is true when tunneling is in use per LocalManager, or when every direct
    /// TCP test failed; the second says an active adapter was found. Receives (false, false) when
    /// no adapter is up.
    /// </summary>
    public delegate bool DelegateCheckMailPodServer(bool onTunneling, bool isNetworkAvailable);

    /// <summary>
    /// Raised when every CheckInternet attempt fails, or when the disconnect wait reaches its limit
    /// while still unavailable and logged in.
    /// </summary>
    public delegate void DelegateFailedInternetAvailable();

    class NetworkChecker
    {
        /// <summary>
        /// Target of the TCP greeting test in CheckOnTunneringNetwork, set by CheckerStart.
        /// </summary>
        private string _ip;
        private int _port;
        /// <summary>
        /// Last value from NetworkAvailabilityChanged; starts true and is reset to true by
        /// CheckerStart. While false, ChangeNetwork skips its checks and WaitingNetworkDisconnect
        /// keeps waiting.
        /// </summary>
        private bool _isAvailable;
        /// <summary>
        /// Gates the address-changed handler, so RunNetworkCheck does nothing before CheckerStart
        /// or after CheckerStop.
        /// </summary>
        private bool _isRunning;

        private DelegateCheckMailPodServer _delegateCheckMailPodServer = null;
        private DelegateCheckNetworkAvailable _delegateCheckNetworkAvailable = null;
        private DelegateStopTunnering _delegateStopTunnering = null;
        private DelegateFailedInternetAvailable _delegateFailedInternetAvailable = null;

        public static NetworkChecker __networkChecker = null;
        [DllImport("kernel32", EntryPoint = "GetLastError")]
        public static extern int GetLastError();

        /// <summary>
        /// Creates the instance on the first call and returns that same instance afterwards.
        /// </summary>
        public static NetworkChecker GetInstance()
        {
            if (__networkChecker == null)
            {
                __networkChecker = new NetworkChecker();
            }
            return __networkChecker;
        }

        /// <summary>
        /// MD5 hex of the adapter state last acted on. An MD5 hex string is never empty, so
        /// clearing this forces the next ChangeNetwork down the full path; it is cleared on stop,
        /// retry and loss of every adapter.
        /// </summary>
        private string _currentNetworkKey = "";
        /// <summary>
        /// Serializes ChangeNetwork across the start thread, event handlers and retries, so the key
        /// is read and replaced as one step.
        /// </summary>
        private readonly object _networkKeyLock = new object();

        private NetworkChecker()
        {
            _isAvailable = true;
        }

        public void SetDelegateCheckNetworkAvailable(DelegateCheckNetworkAvailable delegateCheckNetworkAvailable)
        {
            _delegateCheckNetworkAvailable = delegateCheckNetworkAvailable;
        }

        public void SetDelegateCheckMailPodServer(DelegateCheckMailPodServer delegateCheckMailPodServer)
        {
            _delegateCheckMailPodServer = delegateCheckMailPodServer;
        }

        public void SetDelegateStopTunnering(DelegateStopTunnering delegateStopTunnering)
        {
            _delegateStopTunnering = delegateStopTunnering; 
        }

        public void SetDelegateFailedInternetAvailable(DelegateFailedInternetAvailable delegateFailedInternetAvailable)
        {
            _delegateFailedInternetAvailable = delegateFailedInternetAvailable;
        }

        /// <summary>
        /// 시작
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool CheckerStart(string ip, int port)
        {
            // Guards field setup and event subscription against a concurrent CheckerStop on the
            // same instance.
            lock (this)
            {
                _ip = ip;
                _port = port;
                _isAvailable = true;
                _isRunning = true;

                // Pair each call with CheckerStop; a second CheckerStart without one subscribes
                // the handlers again, and each event then runs ChangeNetwork once per
                // subscription.
                System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
                System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
            }

            // The first check runs off the caller's thread because ChangeNetwork can block on HTTP
            // and TCP probes, so CheckerStart returns true before its outcome is known.
            Thread thread = new Thread(() =>
            {
                ChangeNetwork(false);
            });
            thread.Start();

            return true;
        }

        public void RunNetworkCheck()
        {
            // Goes through the event handler so the _isRunning check applies; ChangeNetwork then
            // runs synchronously on the caller's thread.
            NetworkChange_NetworkAddressChanged(null, System.EventArgs.Empty);
        }

        /// <summary>
        /// 중지
        /// </summary>
        public void CheckerStop()
        {
            lock (this)
            {
                System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged -= NetworkChange_NetworkAddressChanged;
                System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
                // Emptying the key makes the next CheckerStart treat the network as changed.
                _currentNetworkKey = "";
                _isRunning = false;
            }
        }

        void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            _isAvailable = e.IsAvailable;
            if (_delegateCheckNetworkAvailable != null)
            {
                _delegateCheckNetworkAvailable(e.IsAvailable);
            }
        }

        private string MakeNetworkKey(NetworkInterface[] adapters)
        {
            string networkInformation = "";

            foreach (NetworkInterface adapter in adapters)
            {
                foreach (UnicastIPAddressInformation ip in adapter.GetIPProperties().UnicastAddresses)
                {
                    UtilManager.WriteLog(string.Format("   {0} [{3}] is {1} : {2} ", adapter.Name, adapter.OperationalStatus, ip.Address.ToString(), adapter.NetworkInterfaceType));
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        networkInformation += string.Format("{0}_{1}_{2}", adapter.Name, adapter.OperationalStatus, ip.Address.ToString());
                    }
                }
            }
            return UtilManager.MakeMD5(networkInformation);
        }

        /// <summary>
        /// 네트워크 연결이 되어있는지 조사
        /// </summary>
        /// <param name="adapters">NetworkInterface에서 가져온 network adapters</param>
        /// <returns></returns>
        private bool CheckNetworkStatus(NetworkInterface[] adapters)
        {
            // True at the first adapter that is Up, not loopback and has an IPv4 address; loopback
            // matches are only logged. The inner break leaves the address loop and the check below
            // leaves the adapter loop.
            bool checkResult = false;
            foreach (NetworkInterface adapter in adapters)
            {
                foreach (UnicastIPAddressInformation ip in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (adapter.OperationalStatus == OperationalStatus.Up
                            )
                        {
                            if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                            {
                                UtilManager.WriteLog("NetworkChecker :: CheckNetworkStatus :: test :: " + ip.Address.ToString());
                            } else
                            {
                                UtilManager.WriteLog("NetworkChecker :: CheckNetworkStatus :: Network Available :: " + ip.Address.ToString());
                                checkResult = true;
                                break;
                            }
                        }
                    }
                }
                if (checkResult)
                {
                    break;
                }
            }
            return checkResult;
        }

        
        public bool CheckNetworkInformationChanged()
        {
            // Compares a fresh key against the stored one without storing it, so it returns true
            // after a stop, a retry or an adapter loss.
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            string networkKey = MakeNetworkKey(networkInterfaces);
            return (networkKey.CompareTo(_currentNetworkKey) != 0);
        }


        /// <summary>
        /// 네트워크 연결 재시도
        /// </summary>
        /// <returns></returns>
        public bool RetryChangeNetwork()
        {
            UtilManager.WriteLog("NetworkChecker :: RetryChangeNetwork :: current key  init ");
            // Emptying the key makes ChangeNetwork take the full path even when the adapters are
            // unchanged.
            _currentNetworkKey = "";
            return ChangeNetwork(false);
        }

        /// <summary>
        /// 네트워크 연결을 변경
        /// </summary>
        /// <returns></returns>
        public bool ChangeNetwork(bool isPowerModeChanged)
        {
            // Returns true when no adapter is up, when availability is false, or when the key is
            // unchanged. Otherwise the result is the last delegate result obtained (stop, then
            // mail server), or false when CheckInternet fails.
            bool checkResult = false;
            lock (_networkKeyLock)
            {
                bool checkNetworkStatus = false;

                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();

                checkNetworkStatus = CheckNetworkStatus(adapters);
                if (checkNetworkStatus)
                {
                    if (_isAvailable)
                    {
                        string newNetworkKey = MakeNetworkKey(adapters);
                        // isPowerModeChanged forces the full path even when the fingerprint
                        // matches.
                        if (newNetworkKey.CompareTo(_currentNetworkKey) != 0 || isPowerModeChanged)
                        {
                            // The key is stored before the probes run, so a later event with the
                            // same adapters will not retry a failed probe; RetryChangeNetwork
                            // clears the key for that.
                            _currentNetworkKey = newNetworkKey;
                            if (_delegateStopTunnering != null)
                            {
                                checkResult = _delegateStopTunnering();
                                UtilManager.WriteLog("NetworkChecker :: ChangeNetwork :: _stopTunneringDelegate " + ((checkResult) ? "Success" : "Failed"));
                            } 
                            // Uses the default five attempts, so this can block for several client
                            // timeouts while the lock is held.
                            bool checkInternet = CheckInternet();
                            if (checkInternet)
                            {
                                LocalManager localManager = LocalManager.GetInstance();
                                if (_delegateCheckMailPodServer != null)
                                {
                                    bool checkTunnering = true;
                                    // With tunneling off, the direct test decides: true reaches
                                    // the delegate only if all three greeting attempts failed.
                                    // With tunneling on, true is passed without testing.
                                    if (!localManager.GetUseTunnering())
                                    {
                                        checkTunnering = CheckOnTunneringNetwork(_ip, _port, checkNetworkStatus, localManager.GetIsMailpodSmtps());
                                    }
                                    checkResult = _delegateCheckMailPodServer(checkTunnering, checkNetworkStatus);
                                }
                            }
                            else
                            {
                                if (_delegateFailedInternetAvailable != null)
                                {
                                    _delegateFailedInternetAvailable();
                                }
                                checkResult = false;
                                UtilManager.WriteLog("NetworkChecker ::ChangeNetwork :: Failed Internet");
                            }
                        }
                        else
                        {
                            UtilManager.WriteLog("NetworkChecker :: ChangeNetwork :: NetworkKey Equals");
                            checkResult = true;
                        }
                    }
                    else
                    {
                        checkResult = true;
                    }
                    
                }
                else
                {
                    // Emptying the key makes the first check after reconnection take the full
                    // path.
                    _currentNetworkKey = "";
                    // The mail server delegate's return is ignored here; the result is forced to
                    // true and the wait below runs on its own thread.
                    _delegateCheckMailPodServer?.Invoke(false, false);
                    checkResult = true;

                    // 네트워크 연결이 끊어진 이후에 Disconnect를 하기 위해서 일정시간 강제 대기
                    WaitingNetworkDisconnect(5);
                }
            }

            return checkResult;
        }

        /// <summary>
        /// 네트워크 연결이 끊어지는 것을 대기하기 위해서 지정된 시간만큼 강제 대기
        /// 네트워크가 연결이 끊어졌을 때는 임시로 Disconnect하여 로그인을 시도한 후 지정된 시간이 지나면 다시 재연결을 시도함
        /// </summary>
        /// <param name="watingSeconds">기다릴 시간 (초)</param>
        private void WaitingNetworkDisconnect(int watingSeconds)
        {
            // Polls once a second while availability is false and the user is logged in. With
            // watingSeconds 5, five sleeps bring seconds to 5 and the failure delegate fires. If
            // availability is already true or the user is logged out at start, the loop never runs
            // and nothing fires.
            Thread thread = new Thread(() =>
            {
                UtilManager.WriteLog("NetworkChecker :: WaitingNetworkDisconnect :: Start");
                LocalManager localManager = LocalManager.GetInstance();
                bool isLogin = localManager.GetIsLogin();
                int seconds = 0;
                while (!_isAvailable && isLogin && seconds < watingSeconds)
                {
                    System.Threading.Thread.Sleep(1000);
                    isLogin = localManager.GetIsLogin();
                    seconds++;
                }
                if (seconds >= watingSeconds)
                {
                    UtilManager.WriteLog("NetworkChecker :: WaitingNetworkDisconnect :: End :: Failed Internet timeout");
                    _delegateFailedInternetAvailable?.Invoke();
                }
                else
                {
                    UtilManager.WriteLog("NetworkChecker :: WaitingNetworkDisconnect :: End ");
                }
            });
            thread.Start();
        }

        /// <summary>
        /// NetworkChange의 NetworkAddressChanged 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            // Ignores events until CheckerStart sets _isRunning and after CheckerStop clears it.
            if (_isRunning)
            {
                bool ret = ChangeNetwork(false);
                UtilManager.WriteLog("NetworkChecker :: NetworkChange_NetworkAddressChanged :: ChangeNetwork :: " + (ret ? "Success" : "Failed"));
            }
        }

        public bool CheckInternet(int retryCount = 5)
        {
            bool ret = false;
            int checkCount = 0;

            do
            {
                checkCount++;
                try
                {
                    TimeoutWebClient timeoutWebClient = RequestManager.GetInstance().MakeTimeoutWebClient(3);
                    LocalManager localManager = LocalManager.GetInstance();
                    UserInformation user = localManager.GetCurrentUser();
                    string url = "https://" + user.GetServerUrl() + ":" + user.GetPort() + "/agent/helo";
                    timeoutWebClient.UploadString(url, "");
                    if (timeoutWebClient.GetStatusCode() == HttpStatusCode.OK)
                    {
                        ret = true;
                        UtilManager.WriteLog("NetworkChecker :: CheckInternet :: Success :: " + timeoutWebClient.GetStatusCode().ToString());
                        break;
                    }
                    else
                    {
                        UtilManager.WriteLog("NetworkChecker :: CheckInternet :: Failed :: " + timeoutWebClient.GetStatusCode().ToString());
                    }
                }
                catch(Exception e)
                {
                    UtilManager.WriteLog("NetworkChecker :: CheckInternet :: Exception :: " + e.Message);
                }
            } while (checkCount < retryCount);

            return ret;
        }

        /// <summary>
        /// Makes up to three ConnectionTest attempts and stops at the first success. The result is
        /// inverted: true only when every attempt failed, and false without testing when
        /// isNetworkAvailable is false.
        /// </summary>
        private bool CheckOnTunneringNetwork(string ip, int port, bool isNetworkAvailable, bool isSmtps)
        {
            bool ret = false;
            if (isNetworkAvailable)
            {
                int count = 0;
                bool isAvailable = false;
                for (; count < 3; count++)
                {
                     isAvailable = ConnectionTest(ip, port, isSmtps);
                     if (isAvailable)
                    {
                        break;
                    }
                }
                ret = !isAvailable;
            }
            return ret;
        }

        /// <summary>
        /// ip 포트 연결확인
        /// </summary>
        /// <param name="ip">connect 할 서버의 ip</param>
        /// <param name="port">connect 할 서버의 port</param>
        /// <returns></returns>
        public bool ConnectionTest(string ip, int port, bool isSmtps)
        {
            // Reads the first chunk after connecting and succeeds when it starts with "220". One
            // second after starting, the timer thread closes a client that has not connected yet,
            // cutting a slow Connect short. For SMTPS it marks success and closes a connected
            // client, because an implicit-TLS port sends no plaintext greeting; the blocked Read
            // then throws and the catch returns isSuccess.
            bool ret = false;
            TcpClient client = null;
            bool isSuccess = false;
            try
            {
                UtilManager.WriteLog("NetworkChecker :: ConnectionTest :: start");
                client = new TcpClient();
                // 인사말(220)을 기다리는 시간
                client.ReceiveTimeout = 3000;
                // Reads client through the captured local, so the null assignment after a normal
                // finish makes a late timer do nothing.
                Thread timer = new Thread(() =>
                {
                    Thread.Sleep(1000);
                    TcpClient timerClient = client;
                    if (timerClient != null && !timerClient.Connected)
                    {
                        UtilManager.WriteLog("NetworkChecker :: ConnectionTest :: Close");
                        timerClient.Close();
                    }else if(isSmtps && timerClient != null && timerClient.Connected)
                    {
                        isSuccess = true;
                        timerClient.Close();
                    }
                });
                timer.Start();

                client.Connect(ip, port);
                NetworkStream networkStream = client.GetStream();
                byte[] buffer = new byte[client.ReceiveBufferSize];
                // A single Read; if the server closes first, len is 0, the message is empty and
                // the result stays false.
                int len = networkStream.Read(buffer, 0, client.ReceiveBufferSize);

                string strMessage = Encoding.ASCII.GetString(buffer, 0, len);
                UtilManager.WriteLog("NetworkChecker connection response : " + strMessage);
                if (strMessage.StartsWith("220"))
                {
                    ret = true;
                }
                
                UtilManager.WriteLog("NetworkChecker :: ConnectionTest :: End");

                client.Close();
                client = null;
            }
            catch (Exception e)
            {
                UtilManager.WriteLog("NetworkChecker :: ConnectionTest :: Exception :: " + e.Message);
                ret = false;
                // In the exception path, success comes only from the timer having seen a connected
                // SMTPS socket.
                if (isSuccess)
                {
                    ret = isSuccess;
                }
            }
            return ret;
        }
    }
}
