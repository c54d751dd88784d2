/*
 * Runs the login screen: it collects a user id and password, picks a login server, and signs in on
 * a worker thread that tries each saved server in turn. LoginButton_Click checks the input, then
 * ThreadRequestLogin checks the SSH process status and calls LoginRequest, which calls
 * RequestLogin for each server until one returns a result marker. On success, RequestLogin saves
 * the returned account, mailpod, SSH and mail-server data through LocalManager; a response
 * carrying a version starts an update download instead. The host wires in loading, toast and login
 * callbacks through the Set* methods. Auto-login, the checker start and network-change retries all
 * reuse the same click path.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using MailBiz.JS;
using MailBiz.Manager.NetworkChecker;
using MailBiz.Manager.Request;
using MailBiz.Manager.Util;
using Newtonsoft.Json.Linq;
using MailBiz.Properties;
using MessageBoxImage = MailBiz.JS.MessageBoxImage;

namespace MailBiz.Login
{
    public partial class Login : Page
    {
        /// <summary>
        /// Sentinel results returned by RequestLogin through the same string channel as error text;
        /// LoginRequest tells them apart with CompareTo.
        /// </summary>
        private static readonly string REQUEST_LOGIN_SUCCESS = "Login Success";
        private static readonly string REQUEST_LOGIN_CANCEL = "Login Cancel";
        private static readonly string REQUEST_LOGIN_UPDATE = "Login Update";
        /// <summary>
        /// Host callbacks are stored here and always invoked with ?., so any the host never sets
        /// are simply skipped.
        /// </summary>
        private DelegateLogin _delegateLogin;
        private DelegateShowLoading _delegateShowLoading;
        private DelegateHiddenLoading _delegateHiddenLoading;
        private DelegateShowToast _delegateShowToast;
        private DelegateAllCloseToast _delegateAllCloseToast;

        /// <summary>
        /// True while the plain-text password box is shown; it decides which password control is
        /// read, validated and focused.
        /// </summary>
        private bool _isShowPassword = false;
        /// <summary>
        /// Guards Login_Loaded so the automatic login runs on the first load only, even if Loaded
        /// is raised again.
        /// </summary>
        private bool _firstLogin = false;
        private bool _autoLogin = false;

        /// <summary>
        /// When true, failed logins show no message box; retries and checker-started logins run in
        /// this mode.
        /// </summary>
        private bool _retryLogin = false;
        /// <summary>
        /// True from the start of ThreadRequestLogin until its worker ends; RetryLogin checks it so
        /// it does not start a second login while one is running.
        /// </summary>
        private bool _useRetrying = false;

        /// <summary>
        /// Selected login server, or null when none is chosen. LoginRequest overwrites it with each
        /// server it tries, so after a failed run it holds the last one attempted.
        /// </summary>
        private LoginServerInforamtion _lastLoginServerInformarion;
        
        public Login()
        {
            InitializeComponent();
            logoImage.Source = UtilManager.GetBitmapImage("mailbiz2_logo.png", "/Images/");

            loginUserListButton.Cursor = Cursors.Hand;
            loginServerListButton.Cursor = Cursors.Hand;

            insertUserButton.Cursor = Cursors.Hand;
            insertServerButton.Cursor = Cursors.Hand;

            showPasswordButton.Cursor = Cursors.Hand;

            loginButton.Cursor = Cursors.Hand;
            autoLoginGrid.Cursor = Cursors.Hand;

            userIdTextBox.Cursor = Cursors.IBeam;
            userPasswordBox.Cursor = Cursors.IBeam;
            userPasswordBoxText.Cursor = Cursors.IBeam;

            loginUserListButton.Click += LoginUserListButton_Click;
            loginServerListButton.Click += LoginServerListButton_Click;

            insertUserButton.Click += InsertUserButton_Click;
            showPasswordButton.Click += ShowPasswordButton_Click;

            insertServerButton.Click += InsertServerButton_Click;

            loginButton.Click += LoginButton_Click;
            Loaded += Login_Loaded;
            autoLoginGrid.MouseUp += AutoLoginGrid_MouseUp;

            userIdTextBox.KeyDown += InputBox_KeyDown;
            userPasswordBox.KeyDown += InputBox_KeyDown;
            userPasswordBoxText.KeyDown += InputBox_KeyDown;

            userIdTextBox.GotFocus += InputBox_GotFocus;
            userPasswordBox.GotFocus += InputBox_GotFocus;
            userPasswordBoxText.GotFocus += InputBox_GotFocus;

            insertUser.SetDelegateInsertUser(DelegateInsertUser);
            userList.SetDelegateInsertUser(DelegateInsertUser);

            insertServer.SetDelegateInsertServer(DelegateInsertServer);
            serverList.SetDelegateInsertServer(DelegateInsertServer);

            // Placeholder and label texts come from resources, so the page follows the resource
            // language.
            PasswordBoxStyle.SetPlaceHolder(userPasswordBox, Properties.Resources.RESOURCE_PASSWORD);
            userIdTextBox.Tag = Properties.Resources.RESOURCE_USER_ID;
            userPasswordBoxText.Tag = Properties.Resources.RESOURCE_PASSWORD;
            loginButton.Content = Properties.Resources.RESOURCE_LOGIN;
            autoLoginLabel.Content = Properties.Resources.RESOURCE_AUTO_LOGIN_LABEL;

            // ShowPasswordBox(false) copies the text box into the PasswordBox; both are empty
            // here, so it only sets the initial visibility and button image.
            _firstLogin = true;
            _isShowPassword = false;
            ShowPasswordBox(_isShowPassword);

            LocalManager localmanager = LocalManager.GetInstance();
            versionLabel.Content = localmanager.GetVersion();
            FontFamily = localmanager.GetFont();

            _autoLogin = localmanager.GetAutoLogin();
            UtilManager.SetCheckBoxImage(autoLoginCheckBoxImage, _autoLogin, true);

            userIdTextBox.Text = localmanager.GetUserId();
            // A stored password is loaded only when auto-login is on; otherwise the user must type
            // it.
            if (_autoLogin)
            {
                userPasswordBox.Password = localmanager.GetPassword();
                userPasswordBoxText.Text = localmanager.GetPassword();
            }

            LoginServerInforamtion serverInformation = localmanager.GetLastLoginServerInformation();
            // Restores the last used server as the selection and shows its name on the server
            // button, or the placeholder if there is none.
            DelegateInsertServer(serverInformation);
        }

        private void InputBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                // Putting the caret after the last character means a focused field is extended
                // rather than overwritten.
                textBox.Select(textBox.Text.Length, 0);
            }
            else
            {
                PasswordBox passwordBox = sender as PasswordBox;
                if (passwordBox != null)
                {
                    // PasswordBox has no public caret method, so a non-public instance method
                    // named Select is looked up by reflection and called with (length, 0),
                    // matching the TextBox branch.
                    MethodInfo select = passwordBox.GetType().GetMethod("Select", BindingFlags.NonPublic | BindingFlags.Instance);
                    select.Invoke(passwordBox, new object[] { passwordBox.Password.Length, 0 });
                }
            }
        }

        private void AutoLoginGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Flipping the setting saves it immediately through LocalManager, so it applies even
            // if no login follows.
            _autoLogin = !_autoLogin;
            LocalManager localmanager = LocalManager.GetInstance();
            localmanager.SetAutoLogin(_autoLogin);
            UtilManager.SetCheckBoxImage(autoLoginCheckBoxImage, _autoLogin, true);
        }

        private void InputBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the first empty field; only when the id and the visible
            // password are both filled does it log in. Example: id "user1" with the masked box
            // empty focuses the masked box.
            if (e.Key == Key.Return)
            {
                if (userIdTextBox.Text.Length == 0)
                {
                    userIdTextBox.Focus();
                }
                else if (userPasswordBox.Password.Length == 0 && !_isShowPassword)
                {
                    userPasswordBox.Focus();
                }
                else if (userPasswordBoxText.Text.Length == 0 && _isShowPassword)
                {
                    userPasswordBoxText.Focus();
                }
                else
                {
                    // A null RoutedEventArgs is passed because LoginButton_Click never reads its
                    // arguments.
                    LoginButton_Click(sender, null);
                }
            }
            else if(e.Key == Key.Tab)
            {
                // Tab just alternates between the id field and whichever password control is
                // visible.
                if (sender.Equals(userIdTextBox))
                {
                    if (_isShowPassword)
                    {
                        userPasswordBoxText.Focus();
                    }
                    else
                    {
                        userPasswordBox.Focus();
                    }
                }
                else if(sender.Equals(userPasswordBox) || sender.Equals(userPasswordBoxText))
                {
                    userIdTextBox.Focus();
                }

                // Marking Tab handled stops the default focus navigation, so Tab never leaves
                // these fields.
                e.Handled = true;
            }
        }

        private void Login_Loaded(object sender, RoutedEventArgs e)
        {
            if (_firstLogin)
            {
                _firstLogin = false;

                LocalManager localManager = LocalManager.GetInstance();

                UserInformation currentUser = localManager.GetCurrentUser();
                LoginServerInforamtion serverInformation = localManager.GetLastLoginServerInformation();

                // Auto-login counts as a checker start; otherwise the stored checker flag decides.
                // Either way the choice also sets retry mode, so this run shows no warning
                // dialogs.
                bool executeFromChecker = localManager.GetAutoLogin();
                if (executeFromChecker == false)
                {
                    executeFromChecker = localManager.GetExecuteFromChecker();
                }
                SetRetryLogin(executeFromChecker);

                // The automatic login needs both a stored user and a stored server; without them
                // the page just waits for input.
                if (executeFromChecker && currentUser != null && serverInformation != null)
                {
                    // Listening for address changes lets a lost connection start a new login
                    // attempt in retry mode.
                    NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;

                    userPasswordBox.Password = localManager.GetPassword();
                    userPasswordBoxText.Text = localManager.GetPassword();

                    LoginButton_Click(this, null);
                    // The checker flag is ended right after the login is started, not after it
                    // finishes, because the login itself runs on a worker thread.
                    localManager.SetExecuteFromCheckerEnd();
                }
            }
        }

        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            // Only in retry mode, and only when the checker reports connectivity, does an address
            // change try to log in again and close all toasts.
            if(_retryLogin)
            {
                NetworkChecker networkChecker = NetworkChecker.GetInstance();
                if (networkChecker.CheckInternet(10))
                {
                    RetryLogin();
                    _delegateAllCloseToast?.Invoke();
                }
            }
        }

        private bool CheckURL(string url)
        {
            // Relative forms are accepted, so a bare host name without a scheme also counts as
            // well formed.
            return Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute);
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            LocalManager localManager = LocalManager.GetInstance();

            System.Collections.Generic.List<LoginServerInforamtion> loginServerList = localManager.GetLoginServerList();

            // The id loses every space, for example "ab c" becomes "abc", while the password is
            // only trimmed at its ends.
            string userId = UtilManager.ConvertString(userIdTextBox.Text).Replace(" ", "");
            string password = UtilManager.ConvertString(userPasswordBox.Password).Trim();
            if (_isShowPassword)
            {
                password = UtilManager.ConvertString(userPasswordBoxText.Text).Trim();
            }

            // Validation runs in order (id, then password, then server), and each failure shows a
            // warning and focuses the field to fix. The two password branches differ only in which
            // control is focused.
            if (userId.Length == 0)
            {
                JSMessageBox.Show(Properties.Resources.RESOURCE_USER_ID_INSERT_MESSAGE, MessageBoxImage.Warning);
                userIdTextBox.Focus();
            }
            else if (password.Length == 0 && !_isShowPassword)
            {
                JSMessageBox.Show(Properties.Resources.RESOURCE_PASSWORD_INSERT_MESSAGE, MessageBoxImage.Warning);
                userPasswordBox.Focus();
            }
            else if(password.Length == 0 && _isShowPassword)
            {
                JSMessageBox.Show(Properties.Resources.RESOURCE_PASSWORD_INSERT_MESSAGE, MessageBoxImage.Warning);
                userPasswordBoxText.Focus();
            }
            else if(_lastLoginServerInformarion == null && loginServerList.Count == 0)
            {
                JSMessageBox.Show(Properties.Resources.RESOURCE_SERVER_URL_INSERT_MESSAGE, MessageBoxImage.Warning);
            }
            else
            {
                // The normalized values are written back so both password controls agree before
                // the worker thread starts.
                userIdTextBox.Text = userId;

                userPasswordBoxText.Text = password;
                userPasswordBox.Password = password;

                ThreadRequestLogin(userId, password);
            }
        }

        /// <summary>
        /// Runs on the worker thread. It builds the try order with the selected server first, then
        /// calls RequestLogin for each server until one returns a marker. It reports results
        /// through the two ref parameters: errorMessage is null after a success, update or cancel,
        /// and holds the last failure text otherwise.
        /// </summary>
        private void LoginRequest(WebClient client, string userId, string password, ref string errorMessage, ref bool isHiddenLoading)
        {
            int index = 0;

            LocalManager localManager = LocalManager.GetInstance();
            System.Collections.Generic.List<LoginServerInforamtion> loginServerList = localManager.GetLoginServerList();

            // Removing the saved entry with the same address stops the selected server from being
            // tried twice. The loop breaks right after Remove, so the foreach is not enumerated
            // again after the change.
            if (_lastLoginServerInformarion != null)
            {
                foreach (LoginServerInforamtion serverInformation in loginServerList)
                {
                    if (serverInformation.address.CompareTo(_lastLoginServerInformarion.address) == 0)
                    {
                        loginServerList.Remove(serverInformation);
                        break;
                    }
                }
            }

            // Example: saved [A, B, C] with B selected gives [B, A, C]. A selection missing from
            // the list is simply added in front.
            if (_lastLoginServerInformarion != null)
            {
                loginServerList.Insert(0, _lastLoginServerInformarion);
            }

            for (index = 0; index < loginServerList.Count; index++)
            {
                LoginServerInforamtion server = loginServerList[index];

                // The server is recorded before the request, so RequestLogin saves the server that
                // actually answered.
                _lastLoginServerInformarion = server;
                // UI controls and the toast callback must be reached through the dispatcher from
                // this thread; Invoke blocks until the label and toast are updated.
                Application.Current.Dispatcher.Invoke(delegate
                {
                    loginServerListButton.Content = server.name;
                    _delegateShowToast?.Invoke(string.Format(Properties.Resources.RESOURCE_LOGIN_REQUEST_CONNECT_SERVER_MESSAGE, server.name));
                });
                errorMessage = RequestLogin(client, userId, password, server.address);
                
                if (errorMessage != null)
                {
                    // On success, _delegateLogin runs on this worker thread. Then the UI is reset
                    // on the dispatcher: the masked view comes back, retry mode ends and both
                    // password controls are cleared.
                    if (errorMessage.CompareTo(REQUEST_LOGIN_SUCCESS) == 0)
                    {
                        _delegateLogin?.Invoke();

                        Application.Current.Dispatcher.Invoke(delegate () {
                            _isShowPassword = false;
                            SetRetryLogin(false);

                            ShowPasswordBox(_isShowPassword);
                            userPasswordBox.Password = "";
                            userPasswordBoxText.Text = "";
                        });
                        
                        isHiddenLoading = true;

                        errorMessage = null;
                        
                        break;
                    }
                    else if (errorMessage.CompareTo(REQUEST_LOGIN_UPDATE) == 0)
                    {
                        errorMessage = null;
                        break;
                    }
                    else if (errorMessage.CompareTo(REQUEST_LOGIN_CANCEL) == 0)
                    {
                        isHiddenLoading = true;
                        errorMessage = null;
                        break;
                    }
                }
            }

            // The loop leaves index equal to Count only when no server returned a marker. That
            // includes an empty list (0 == 0), so the loading display is hidden after every failed
            // pass.
            if (index == loginServerList.Count)
            {
                isHiddenLoading = true;
            }
        }

        /// <summary>
        /// Called on the UI thread. One WebClient is shared by every server attempt and also handed
        /// to the loading display with the cancel text. The worker thread then does all the network
        /// work.
        /// </summary>
        private void ThreadRequestLogin(string userId, string password)
        {
            RequestManager requestManager = RequestManager.GetInstance();
            WebClient client = requestManager.MakeWebClient();
            _delegateShowLoading?.Invoke(client, Properties.Resources.RESOURCE_CANCEL_LOGIN_MESSAGE);
            _useRetrying = true;

            Thread thread = new Thread(() =>
            {

                bool isHiddenLoading = false;
                string errorMessage = null;

                SshChecker sshChecker = SshChecker.GetInstance();
                uint status = 0;
                // A code of 0 means the status query itself succeeded; only then is the status
                // value checked. Only a running SSH process lets the login go ahead.
                int code = sshChecker.GetProcessStatusInfo(ref status);

                if (code == 0)
                {
                    if (status == SshChecker.PROCESS_STATUS_RUNNING)
                    {
                        LoginRequest(client, userId, password, ref errorMessage, ref isHiddenLoading);
                    }
                    else
                    {
                        if (status == SshChecker.PROCESS_STATUS_UNKNOWN)
                        {
                            errorMessage = Properties.Resources.RESOURCE_UNKNOWN_ERROR_MESSAGE;
                        }
                        else if (status == SshChecker.PROCESS_STATUS_INIT)
                        {
                            errorMessage = Properties.Resources.RESOURCE_SSH_SERVICE_INIT_ERROR_MESSAGE;
                        }
                        else if (status == SshChecker.PROCESS_STATUS_WAITING_FOR_REBOOT)
                        {
                            errorMessage = Properties.Resources.RESOURCE_REBOOT_MESSAGE;
                        }
                        else
                        {
                            // Statuses without their own message get the generic text for code 0
                            // plus the raw status number.
                            errorMessage = UtilManager.GetErrorMessage(code) + "\n Status [" + status.ToString() + "]";
                        }

                        isHiddenLoading = true;
                    }
                }
                else
                {
                    // When the query fails, the message carries the failure code instead of a
                    // status.
                    errorMessage = UtilManager.GetErrorMessage(code) + "\n Code [" + code.ToString() + "]";
                    isHiddenLoading = true;
                }

                if (errorMessage != null)
                {
                    // In retry mode no message box appears, so background retries stay silent;
                    // loading is hidden here only when the message equals the success marker.
                    if (_retryLogin)
                    {
                        if (isHiddenLoading)
                        {
                            if (errorMessage == REQUEST_LOGIN_SUCCESS)
                            {
                                _delegateHiddenLoading?.Invoke();
                            }
                        }
                    }
                    else
                    {
                        // In normal mode every failure text is shown as a warning, and loading is
                        // hidden only when the earlier steps asked for it.
                        JSMessageBox.Show(errorMessage, MessageBoxImage.Warning);

                        if (isHiddenLoading)
                        {
                            _delegateHiddenLoading?.Invoke();
                        }
                    }
                }
                else
                {
                    if (isHiddenLoading)
                    {
                        _delegateHiddenLoading?.Invoke();
                    }
                }

                // Cleared as the last step of the worker, which lets RetryLogin run again.
                _useRetrying = false;
            });
            thread.Start();
        }

        /// <summary>
        /// Logs in to one server and turns the outcome into a string: one of the three markers, the
        /// server's own message, or a resource error text. Server fields are saved through
        /// LocalManager only on success or on an update.
        /// </summary>
        private string RequestLogin(WebClient client, string userId, string password, string serverUrl)
        {
            string errorMessage = null;
            // "host:8443" gives host "host" and port "8443". With no colon the port falls back to
            // 44301. With extra colons only the first two parts are used, so "a:1:2" gives host
            // "a" and port "1".
            string[] serverSplit = serverUrl.Split(new char[] { ':' });

            string port;
            // 서버 주소 : 포트 번호
            if(serverSplit.Length > 1)
            {
                serverUrl = serverSplit[0];
                port = serverSplit[1];
            }
            else
            {
                port = "44301";
            }

            UtilManager.WriteLog("Login :: RequestLogin :: user id :: " + userId);
            UtilManager.WriteLog("Login :: RequestLogin :: serverUrl :: " + serverUrl);

            UserInformation userInformation = new UserInformation(userId, password, serverUrl, port);

            RequestManager requestManager = RequestManager.GetInstance();

            string result = null;
            int code = -1;
            // Whole seconds since the Unix epoch (UTC). The value is sent with the login and later
            // forms part of the key that decrypts ssh_key.
            int client_time = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

            try
            {
                result = requestManager.Login(client, userInformation, client_time);

                if (result != null)
                {
                    JObject jsonObject = JObject.Parse(result);
                    // A response without a numeric "code" fails this cast; Json and Argument
                    // exceptions from parsing are caught below as a connection failure.
                    code = (int)jsonObject["code"];

                    if (code == 0)
                    {
                        string version = (string)jsonObject["version"];

                        // A non-empty version in a successful reply means an update is needed, and
                        // no account data is stored beyond the user information. UPDATE is
                        // returned whether or not an update_url came with it.
                        if (version != null && version.Length > 0)
                        {
                            string updateURL = (string)jsonObject["update_url"];
                            if (updateURL != null)
                            {
                                LocalManager localManager = LocalManager.GetInstance();
                                localManager.SetUserInformation(userInformation.GetUserId(), userInformation.GetPassword()
                                    , userInformation.GetServerUrl(), userInformation.GetPort());
                                JSMessageBox.Show(Properties.Resources.RESOURCE_UPDATE_NEW_VERSION_MESSAGE
                                    , MessageBoxImage.Warning);
                                // The credentials are saved before the download so the updated
                                // program can sign in with them.
                                UpdateVersion(client, updateURL);
                            }
                            else
                            {
                                JSMessageBox.Show(Properties.Resources.RESOURCE_UPDATE_NEW_VERSION_FAILED_MESSAGE
                                    , MessageBoxImage.Error);
                            }

                            errorMessage = REQUEST_LOGIN_UPDATE;
                            UtilManager.WriteLog("Login :: RequestLogin :: Update ");
                        }
                        else
                        {
                            LocalManager localmanager = LocalManager.GetInstance();
                            localmanager.SetUserInformation(userInformation.GetUserId(), userInformation.GetPassword()
                                , userInformation.GetServerUrl(), userInformation.GetPort());

                            localmanager.SetMailpod((string)jsonObject["mailpod_ip"], (string)jsonObject["mailpod_port"]);

                            string sshKey = (string)jsonObject["ssh_key"];

                            // The key text is the seconds value followed by the user id: seconds
                            // 100 and id "user1" give "100user1". A decryption failure raises
                            // AesException, whose message becomes the result.
                            sshKey = UtilManager.AESDecrypt256(sshKey, client_time + userInformation.GetUserId());

                            localmanager.SetSsh((string)jsonObject["ssh_user"], (string)jsonObject["ssh_pwd"]
                                , (string)jsonObject["ssh_host"], (string)jsonObject["ssh_port"], sshKey);
                            localmanager.SetUserName((string)jsonObject["user_name"]);
                            localmanager.SetUserEmail((string)jsonObject["user_email"]);

                            System.Collections.Generic.List<MailServerInformation>
                                mailServerList = new System.Collections.Generic.List<MailServerInformation>();
                            JArray mailServers = (JArray)jsonObject["mail_servers"];

                            if(mailServers != null)
                            {
                                foreach (JObject item in mailServers)
                                {
                                    JObject ports = (JObject)item["ports"];

                                    // Entries without "ports" are built from type and server only.
                                    // With "ports", the smtp, smtps and starttls numbers are read
                                    // as UInt16 and then cast to Int16.
                                    if(ports == null)
                                    {
                                        MailServerInformation serverInformation = new MailServerInformation
                                            ((string)item["type"], (string)item["server"]);

                                        mailServerList.Add(serverInformation);
                                    }
                                    else
                                    {
                                        MailServerInformation serverInformation = new MailServerInformation
                                                ((string)item["type"], (string)item["server"], (Int16)(UInt16)ports["smtp"]
                                                    , (Int16)(UInt16)ports["smtps"], (Int16)(UInt16)ports["starttls"]);

                                        mailServerList.Add(serverInformation);
                                    }
                                }
                            }

                            if (mailServerList.Count > 0)
                            {
                                foreach (MailServerInformation serverInformation in mailServerList)
                                {
                                    // The first outgoing server with ports whose SMTPS port equals
                                    // the mailpod port marks the mailpod as SMTPS. Nothing here
                                    // sets the flag back to false.
                                    if (serverInformation.GetServerType().CompareTo("out") == 0)
                                    {
                                        if(serverInformation.GetUsePort() == true)
                                        {
                                            MailpodInformation mailpodInformation = localmanager.GetMailpod();
                                            if (serverInformation.GetSmtps() == mailpodInformation.GetPort())
                                            {
                                                localmanager.SetIsMailpodSmtps(true);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            localmanager.SetMailServerList(mailServerList);
                            // Saves the server that just succeeded, which LoginRequest set before
                            // calling this method.
                            localmanager.InsertLoginServerInformation(_lastLoginServerInformarion);
                            errorMessage = REQUEST_LOGIN_SUCCESS;
                            UtilManager.WriteLog("Login :: RequestLogin :: Login Success :: User : "
                                + userInformation.GetUserId() + " url : " + userInformation.GetServerUrl());
                        }
                    }
                    else
                    {
                        // A non-zero code returns the server's message, and LoginRequest then
                        // moves on to the next server. A missing "message" yields null, which is
                        // treated the same way.
                        errorMessage = (string)jsonObject["message"];
                    }
                }
                else
                {
                    errorMessage = Properties.Resources.RESOURCE_LOGIN_CONNECT_FAILED_MESSAGE;
                }
            }
            catch (WebException exception)
            {
                // RequestCanceled is turned into the cancel marker so the user's cancel stops the
                // loop quietly. Every other web failure reads as a connection failure.
                if (exception.Status == WebExceptionStatus.RequestCanceled)
                {
                    errorMessage = REQUEST_LOGIN_CANCEL;
                }
                else
                {
                    errorMessage = Properties.Resources.RESOURCE_LOGIN_CONNECT_FAILED_MESSAGE;
                }
            }
            catch(AesException aesException)
            {
                errorMessage = aesException.Message;
            }
            catch (Exception exception) when (exception is Newtonsoft.Json.JsonException || exception is ArgumentException)
            {
                errorMessage = Properties.Resources.RESOURCE_LOGIN_CONNECT_FAILED_MESSAGE;
            }

            UtilManager.WriteLog("Login :: RequestLogin :: End :: Message  :: " + errorMessage);
            return errorMessage;
        }

        /// <summary>
        /// Makes sure the shared document folder exists, then downloads the installer into it
        /// asynchronously, with the loading display switched to the download's cancel text.
        /// </summary>
        private void UpdateVersion(WebClient client, string updateUrl)
        {
            string dir = UtilManager.GetCommonDocumentPath();

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            string filePath = dir + @"\M@ILBiZ_Update.exe";

            RequestManager requestManager = RequestManager.GetInstance();
            _delegateShowLoading?.Invoke(client, Properties.Resources.RESOURCE_UPDATE_FILE_DOWNLOAD_CANCEL_MESSAGE);
            // If the download cannot start, the loading display is hidden here. Otherwise it stays
            // up for the download callbacks set through the SetDownload* methods.
            if(requestManager.DownloadFileAsync(client, updateUrl, filePath) == false)
            {
                _delegateHiddenLoading?.Invoke();
            }
        

        }

        private void ShowPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            // After toggling, focus moves to the control that is now visible, so typing continues
            // in place.
            _isShowPassword = !_isShowPassword;
            ShowPasswordBox(_isShowPassword);

            if(_isShowPassword)
            {
                userPasswordBoxText.Focus();
            }
            else
            {
                userPasswordBox.Focus();
            }
        }

        /// <summary>
        /// Copies the password from the control being hidden into the one being shown, so both
        /// views always hold the same value. Hidden keeps the layout space of the unused control.
        /// </summary>
        private void ShowPasswordBox(bool isShow)
        {
            if (isShow)
            {
                userPasswordBoxText.Text = userPasswordBox.Password;
                userPasswordBoxText.Visibility = Visibility.Visible;
                userPasswordBox.Visibility = Visibility.Hidden;
                showPasswordButton.Background = UtilManager.GetBrushFromImageName("ic_show_pw_on.png", 0.35);
            }
            else
            {
                userPasswordBox.Password = userPasswordBoxText.Text;
                userPasswordBoxText.Visibility = Visibility.Hidden;
                userPasswordBox.Visibility = Visibility.Visible;

                showPasswordButton.Background = UtilManager.GetBrushFromImageName("ic_show_pw_off.png", 0.35);
            }
        }

        private void InsertServerButton_Click(object sender, RoutedEventArgs e)
        {
            insertServer.Visibility = Visibility.Visible;
        }

        private void InsertUserButton_Click(object sender, RoutedEventArgs e)
        {
            insertUser.Visibility = Visibility.Visible;
        }
            
        private void LoginUserListButton_Click(object sender, RoutedEventArgs e)
        {
            userList.SetUserList();
            userList.Visibility = Visibility.Visible;
        }

        private void LoginServerListButton_Click(object sender, RoutedEventArgs e)
        {
            LocalManager localManager = LocalManager.GetInstance();
            System.Collections.Generic.List<LoginServerInforamtion> loginServerList = localManager.GetLoginServerList();

            // With no saved servers there is nothing to pick, so the add-server panel opens
            // instead.
            if(loginServerList.Count == 0)
            {
                InsertServerButton_Click(null, null);
            }
            else
            {
                serverList.SetLoginServerList();
                serverList.Visibility = Visibility.Visible;
            }
        }

        public void SetDelegateLogin(DelegateLogin login)
        {
            _delegateLogin = login;
        }

        public void SetDelegateShowToast(DelegateShowToast delegateShowToast)
        {
            _delegateShowToast = delegateShowToast;
        }

        public void SetDelegateAllCloseToast(DelegateAllCloseToast delegateAllCloseToast)
        {
            _delegateAllCloseToast = delegateAllCloseToast;
        }

        public void SetDelegateShowLoading(DelegateShowLoading showLoading)
        {
            _delegateShowLoading = showLoading;
        }

        public void SetDelegateHiddenLoading(DelegateHiddenLoading hiddenLoading)
        {
            _delegateHiddenLoading = hiddenLoading;
        }

        /// <summary>
        /// The download callbacks are stored in the RequestManager singleton rather than on this
        /// page.
        /// </summary>
        public void SetDownloadProgress(DelegateDownloadProgress delegateDownloadProgress)
        {
            RequestManager requestManager = RequestManager.GetInstance();
            requestManager.SetDownloadProgressDelegate(delegateDownloadProgress);
        }

        public void SetDownloadCancel(DelegateDownloadCancel delegateDownloadCancel)
        {
            RequestManager requestManager = RequestManager.GetInstance();
            requestManager.SetDownloadCancelDelegate(delegateDownloadCancel);
        }

        public void SetDownloadComplete(DelegateDownloadComplete delegateDownloadComplete)
        {
            RequestManager requestManager = RequestManager.GetInstance();
            requestManager.SetDownloadCompleteDelegate(delegateDownloadComplete);
        }

        /// <summary>
        /// Sets whether login failures stay silent; RetryLogin sets it, and CancelLogin and a
        /// successful login clear it.
        /// </summary>
        public void SetRetryLogin(bool retryLogin)
        {
            _retryLogin = retryLogin;
        }

        /// <summary>
        /// Synchronized locks on this instance, so overlapping network events run RetryLogin one at
        /// a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RetryLogin()
        {
            // Skips the retry when a login thread is already running or the user is already logged
            // in.
            if(_useRetrying == false)
            {
                LocalManager localManager = LocalManager.GetInstance();

                bool isLogin = localManager.GetIsLogin();

                if(isLogin == false)
                {
                    // Retry mode is set before the click so any failure from this attempt shows no
                    // dialog.
                    SetRetryLogin(true);

                    // Stored credentials are reloaded on the UI thread and the normal click path
                    // is used, so validation and server ordering match a manual login.
                    Application.Current.Dispatcher.Invoke(delegate {
                        UserInformation currentUser = localManager.GetCurrentUser();
                        LoginServerInforamtion serverInformation = localManager.GetLastLoginServerInformation();

                        if (currentUser != null && serverInformation != null)
                        {
                            userPasswordBox.Password = localManager.GetPassword();
                            userPasswordBoxText.Text = localManager.GetPassword();

                            LoginButton_Click(this, null);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Leaves retry mode and hides the loading display.
        /// </summary>
        public void CancelLogin()
        {
            SetRetryLogin(false);
            _delegateHiddenLoading?.Invoke();
        }

        /// <summary>
        /// Clears the selection when the deleted list contains it, matched by both name and
        /// address. The server button label is not changed here.
        /// </summary>
        public void DeletedServers(System.Collections.Generic.List<LoginServerInforamtion> servers)
        {
            if (_lastLoginServerInformarion != null)
            {
                foreach (LoginServerInforamtion information in servers)
                {
                    if (information.name.CompareTo(_lastLoginServerInformarion.name) == 0 &&
                        information.address.CompareTo(_lastLoginServerInformarion.address) == 0)
                    {
                        _lastLoginServerInformarion = null;
                        break;
                    }
                }
            }
        }

        public void ReloadLoginInfoamtion()
        {
            LocalManager localManager = LocalManager.GetInstance();

            // When the masked box is empty, as it can be while the text view is shown, the
            // password is taken from the text box.
            string userId = userIdTextBox.Text;
            string userPassword = userPasswordBox.Password;
            if(userPassword == null || userPassword.Length == 0)
            {
                userPassword = userPasswordBoxText.Text;
            }

            // Re-applying the selection refreshes the server button, and the auto-login checkbox
            // is re-read from storage.
            DelegateInsertServer(_lastLoginServerInformarion);
            DelegateInsertUser(userId, userPassword);

            _autoLogin = localManager.GetAutoLogin();
            UtilManager.SetCheckBoxImage(autoLoginCheckBoxImage, _autoLogin, true);
        }

        /// <summary>
        /// Fills the id and both password controls, so either view shows the chosen user's
        /// password.
        /// </summary>
        private void DelegateInsertUser(string userId, string password)
        {
            userIdTextBox.Text = userId;
            userPasswordBox.Password = password;
            userPasswordBoxText.Text = password;
        }

        /// <summary>
        /// A null server clears the selection and shows the placeholder label.
        /// </summary>
        private void DelegateInsertServer(LoginServerInforamtion server)
        {
            _lastLoginServerInformarion = server;
            if (server != null)
            {
                SetServerUrl(server.name);
            }
            else
            {
                SetServerUrl(null);
            }
        }

        private void SetServerUrl(string name)
        {
            // A null or empty name shows the resource placeholder in grey; a real name is shown in
            // white.
            if (name != null && name.Length > 0)
            {
                loginServerListButton.Content = name;
                loginServerListButton.Foreground = UtilManager.GetSolidColorBrushFromHex("#ffffff");
            }
            else
            {
                loginServerListButton.Content = Properties.Resources.RESOURCE_SERVER_URL;
                loginServerListButton.Foreground = UtilManager.GetSolidColorBrushFromHex("#C7C5C5");
            }
        }
    }
}
