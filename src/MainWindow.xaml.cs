/*
 * Wires the sign-in page and the NetworkChecker and SshChecker singletons to handlers here, then
 * moves mainFrame between the sign-in page and a settings page. Sign-in success flags
 * LocalManager, starts NetworkChecker on the mail server, starts a background process watcher and
 * shows a new Setting page. Logout undoes most of this and returns to the same sign-in page.
 * NetworkChecker picks StartTunneling or StopTunneling through CheckMailPodServer, and SshChecker
 * answers a dropped tunnel with RetryChangeNetwork and its logout callback with Logout.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using MailBiz.Manager.NetworkChecker;
using MailBiz.Manager.Request;
using MailBiz.Manager.Util;

namespace MailBiz
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// Joins the sign-in page, the settings pages, the tunnel, the network watch and the logs.
    /// Several delegates here are called from worker threads or the tunnel library's thread, so
    /// the UI work goes through the Dispatcher.
    /// </summary>
    public partial class MainWindow : Window
    {
        // ProcessChecker 가 감시하는 MailBizChecker 프로세스
        private static readonly string CHECKER_PROCESS_NAME = "MailBizChecker";

        /// <summary>
        /// The only sign-in page instance: its delegates are set once in the constructor, and
        /// Logout navigates back to this same object, so they stay wired after each logout.
        /// </summary>
        private Login.Login _login;
        /// <summary>
        /// The WebClient from the latest ShowLoading, kept so the overlay's cancel can abort it; it
        /// is null until then, hence the null-conditional call in CancelLoading.
        /// </summary>
        private WebClient _client;
        /// <summary>
        /// Hides the toast 3 seconds after the latest ShowToast; the tick's AllCloseToast stops the
        /// timer, so it fires once per toast.
        /// </summary>
        private DispatcherTimer _toastTimer;

        public MainWindow()
        {
            InitializeComponent();

            Title = Properties.Resources.RESOURCE_APP_NAME;

            _toastTimer = new DispatcherTimer();
            _toastTimer.Interval = TimeSpan.FromSeconds(3);
            _toastTimer.Tick += (object sender, EventArgs e) => AllCloseToast();

            _login = new Login.Login();
            _login.SetDelegateLogin(LoginSuccess);
            _login.SetDelegateShowLoading(ShowLoading);
            _login.SetDelegateHiddenLoading(HiddenLoading);
            _login.SetDelegateShowToast(ShowToast);
            _login.SetDelegateAllCloseToast(AllCloseToast);
            _login.SetDownloadProgress(DownloadProgress);
            _login.SetDownloadComplete(DownloadComplete);
            _login.SetDownloadCancel(HiddenLoading);
            loading.SetDelegateCancelLoading(CancelLoading);

            NetworkChecker networkChecker = NetworkChecker.GetInstance();
            networkChecker.SetDelegateStopTunnering(StopTunneling);
            networkChecker.SetDelegateCheckMailPodServer(CheckMailPodServer);
            networkChecker.SetDelegateCheckNetworkAvailable(LocalManager.GetInstance().SetIsNetworkAvailable);
            networkChecker.SetDelegateFailedInternetAvailable(FailedInternetAvailable);

            SshChecker sshChecker = SshChecker.GetInstance();
            sshChecker.SetDelegateRetryTunneringCallback(RetryChangeNetwork);
            sshChecker.SetDelegateLogoutCallback(LogoutCallback);
            SshChecker.SetDelegateSendLogCallback(SendLog);

            mainFrame.Navigate(_login);
        }

        #region 로그인

        private void ShowLoading(WebClient client, string message)
        {
            // Stored before the overlay appears, so a cancel pressed as soon as the overlay shows
            // finds this client.
            _client = client;
            Dispatcher.Invoke(delegate
            {
                loading.SetCancelMessage(message);
                loading.ShowLoading();
            });
        }

        private void HiddenLoading()
        {
            Dispatcher.Invoke(delegate
            {
                loading.HiddenLoading();
            });
        }

        /// <summary>
        /// The cancelled request ends with RequestCanceled, which the sign-in page counts as a
        /// cancel; a cancelled download is deleted by RequestManager.
        /// </summary>
        private void CancelLoading(string message)
        {
            _client?.CancelAsync();
            _login.CancelLogin();
            ShowToast(message);
        }

        private void ShowToast(string message)
        {
            Dispatcher.Invoke(delegate
            {
                toastLabel.Content = message;
                toastLabel.Visibility = Visibility.Visible;
                // Stop then Start restarts the count, so a second message shown 2 seconds after
                // the first still stays up a full 3 seconds.
                _toastTimer.Stop();
                _toastTimer.Start();
            });
        }

        private void AllCloseToast()
        {
            Dispatcher.Invoke(delegate
            {
                _toastTimer.Stop();
                toastLabel.Visibility = Visibility.Hidden;
            });
        }

        private void DownloadProgress(long received, long total)
        {
            Dispatcher.Invoke(delegate
            {
                loading.SetDownloadProgress(received, total);
            });
        }

        /// <summary>
        /// 업데이트 설치 파일을 실행하고 프로그램을 종료
        /// </summary>
        private void DownloadComplete(string fileName)
        {
            UtilManager.WriteLog("MainWindow :: DownloadComplete :: " + fileName);
            // The installer starts first; Shutdown goes through the Dispatcher because it must run
            // on the UI thread.
            Process.Start(fileName);
            Dispatcher.Invoke(delegate
            {
                Application.Current.Shutdown();
            });
        }

        /// <summary>
        /// The first network check of NetworkChecker decides whether mail goes direct or through
        /// the tunnel.
        /// </summary>
        private void LoginSuccess()
        {
            LocalManager localManager = LocalManager.GetInstance();
            localManager.SetIsLogin(true);

            MailpodInformation mailpod = localManager.GetMailpod();
            // The cast keeps only the low 16 bits, so the stored port must already lie in 0 to
            // 65535.
            NetworkChecker.GetInstance().CheckerStart(mailpod.GetServer(), (ushort)mailpod.GetPort());

            // 로그아웃으로 IsRun 이 꺼지면 스스로 끝남
            Thread thread = new Thread(() =>
            {
                new ProcessChecker().RunProcess(CHECKER_PROCESS_NAME, localManager.GetProcessName(), false);
            });
            thread.IsBackground = true;
            thread.Start();

            Dispatcher.Invoke(delegate
            {
                // LoginSuccess runs off the UI thread, so the page is built and shown inside the
                // Invoke; each sign-in makes a fresh Setting page.
                Setting.Setting setting = new Setting.Setting();
                setting.SetDelegateLogout(SettingLogout);
                setting.SetDelegateUseTunnering(UseTunnering);
                setting.SetDelegateDeletedServers(_login.DeletedServers);
                mainFrame.Navigate(setting);
            });
        }

        private void SettingLogout()
        {
            // Logout sends a server request, so a new thread runs it rather than the UI thread
            // that the settings page calls from.
            new Thread(Logout).Start();
        }

        private void Logout()
        {
            UtilManager.WriteLog("MainWindow :: Logout :: start");

            LocalManager localManager = LocalManager.GetInstance();
            // The logout request is sent before any local state changes.
            RequestManager.GetInstance().Logout(localManager.GetCurrentUser());
            // NetworkChecker drives StartTunneling through CheckMailPodServer, so it is stopped
            // before the tunnel.
            NetworkChecker.GetInstance().CheckerStop();
            App.StopTunneling();
            localManager.SetIsLogin(false);

            Dispatcher.Invoke(delegate
            {
                mainFrame.Navigate(_login);
                _login.ReloadLoginInfoamtion();
            });
        }

        #endregion

        #region 터널링

        /// <summary>
        /// Each step runs only if the one before returned 0. The stop is App.StopTunneling.
        /// </summary>
        private int StartTunneling()
        {
            LocalManager localManager = LocalManager.GetInstance();
            SshInformation ssh = localManager.GetSsh();
            MailpodInformation mailpod = localManager.GetMailpod();
            SshChecker sshChecker = SshChecker.GetInstance();

            // ushort.Parse throws on a port that isn't a number from 0 to 65535, and that
            // exception leaves this method instead of a code.
            int result = sshChecker.RegisterServer(ssh.GetHost(), ssh.GetUser(), ssh.GetPassword(), ushort.Parse(ssh.GetPort()));
            if (result == 0)
            {
                result = sshChecker.ClearIdentityFileInfo();
            }
            if (result == 0)
            {
                string keyPath = Path.Combine(UtilManager.GetCommonDocumentPath(), "ssh_key");
                File.WriteAllText(keyPath, ssh.GetSshKey());
                result = sshChecker.AddIdentityFileInfo(keyPath);
            }
            if (result == 0)
            {
                result = sshChecker.InsertForwardInformation(mailpod.GetServer(), mailpod.GetPort());
            }
            if (result == 0)
            {
                result = sshChecker.InsertForwardInformation(mailpod.GetServer(), mailpod.GetPort(), true);
            }
            if (result == 0)
            {
                result = sshChecker.StartTunnering();
            }

            // For example, if RegisterServer returns 3, every later step is skipped, 3 is logged
            // and returned, and CheckMailPodServer then reports false.
            UtilManager.WriteLog("MainWindow :: StartTunneling :: code " + result.ToString());
            return result;
        }

        private bool StopTunneling()
        {
            return App.StopTunneling() == 0;
        }

        /// <summary>
        /// Starts the tunnel when the mail server must be reached through it, stops it when the
        /// network is down, and does nothing when the mail server is reachable directly.
        /// </summary>
        private bool CheckMailPodServer(bool onTunneling, bool isNetworkAvailable)
        {
            // The network test comes first, so onTunneling is ignored while the network is down:
            // (true, false) stops the tunnel, (true, true) starts it, and (false, true) returns
            // true.
            if (!isNetworkAvailable)
            {
                return StopTunneling();
            }
            if (onTunneling)
            {
                return StartTunneling() == 0;
            }
            return true;
        }

        /// <summary>
        /// The agent server can't be reached: sign out, then sign in again with the stored account.
        /// </summary>
        private void FailedInternetAvailable()
        {
            // Logout finishes on this thread, including its page switch, before the stored account
            // is retried.
            Logout();
            _login.RetryLogin();
        }

        private void RetryChangeNetwork()
        {
            NetworkChecker.GetInstance().RetryChangeNetwork();
        }

        private void UseTunnering(bool useTunnering)
        {
            // The flag is unused here: EnvironmentSetting stores it in LocalManager before calling
            // this. The re-check runs on a new thread so the click returns at once.
            new Thread(RetryChangeNetwork).Start();
        }

        private void LogoutCallback(SshChecker.SshServiceStatusCode code)
        {
            UtilManager.WriteLog("MainWindow :: LogoutCallback :: " + code.ToString());
            // SshChecker calls this for codes such as STOP_EXIT, and Logout then runs on the
            // thread that called it.
            Logout();
        }

        private void SendLog(string processPath, string remoteAddress, string forwardAddress)
        {
            // Each entry is sent on its own thread, so the tunnel library's callback needn't wait
            // for the request; the user is read when that thread runs.
            new Thread(() =>
            {
                RequestManager.GetInstance().SendLog(LocalManager.GetInstance().GetCurrentUser(), processPath, remoteAddress, forwardAddress);
            }).Start();
        }

        #endregion
    }
}
