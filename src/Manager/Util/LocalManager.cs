/*
 * Holds process-wide state for the running client: version, machine name, MAC address, UI language
 * and font. It also keeps in-memory session data such as the user name, mail server list, mailpod
 * and SSH details. Login history, saved servers and the auto-login and tunnering flags are
 * forwarded to LocalDatabaseManager. Start-up and login flags are written to the registry through
 * UtilManager, under the process name. The IsLogin, IsRun and AgentExecutePath values written here
 * are the ones ProcessChecker reads to decide whether to keep watching and what to relaunch.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;

namespace MailBiz.Manager.Util
{
    /// <summary>
    /// Lazily created single instance; it exists only while the local database is available.
    /// </summary>
    class LocalManager
    {
        private string _processName;

        private bool _isLogin = false;
        private bool _isNetworkAvailable = false;
        private FontFamily _font;

        private string _userName;
        private string _userEmail;
        private MailpodInformation _mailpod;
        private bool _isMailpodSmtps = false;
        private SshInformation _ssh;
        private List<MailServerInformation> _mailServerList;

        private string _pcName;
        private string _macAddress;
        private string _language;
        private string _version;

        private Database.LocalDatabaseManager _databaseManager;

        static private LocalManager __manager = null;
        public static LocalManager GetInstance()
        {
            if (__manager == null)
            {
                __manager = new LocalManager();

                // If the database could not be prepared, the new instance is discarded, so
                // GetInstance returns null and tries again on the next call.
                if (!__manager.ReadyLocalDatabase())
                {
                    __manager = null;
                }
            }
            return __manager;
        }

        private LocalManager()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            string versionString = version.ToString();

            _version = versionString.Substring(0, versionString.Length - 2);

            _pcName = System.Environment.MachineName;

            // Uses the physical address of the first interface in the list;
            // PhysicalAddress.ToString gives hex digits without separators.
            _macAddress = NetworkInterface.GetAllNetworkInterfaces()[0].GetPhysicalAddress().ToString();

            string language = global::MailBiz.Properties.Resources.RESOURCE_LANGUAGE;

            // Only en, ko and ja are accepted; null or any other resource value falls back to en.
            if (language == null || (language.CompareTo("en") != 0 && language.CompareTo("ko") != 0 && language.CompareTo("ja") != 0))
            {
                language = "en";
            }

            _language = language;

            if (language.CompareTo("ja") == 0)
            {
                _font = new FontFamily("Arial");
            }
            else if (language.CompareTo("ko") == 0)
            {
                // Korean uses a font loaded from the application's own resources, while Japanese
                // and English both use Arial.
                _font = new FontFamily("/M@ILBiZ;component/Resources/#NanumGothic");
            }
            else
            {
                _font = new FontFamily("Arial");
            }

            // The result can be null; ReadyLocalDatabase reports that, and GetInstance then drops
            // this instance. On first run this call also creates the database file, which reaches
            // LocalManager.GetInstance again before this constructor has returned.
            _databaseManager = Database.LocalDatabaseManager.GetInstance();

            // 2021.03.24 : 1.0.0.0 추가
            // 로그인을 하지 않은 상태에서 프로세스가 종료되면 MailBizChecker 에 의해 다시 실행되는 문제가 있어서 코드추가
            // 기존의 IsProcessRunning(_processName) 만으로 판단을 하면 프로세스를 두개 실행하는 경우 문제가 발생함 (MailBizChecker에서 재실행, 명시적으로 실행)
            Assembly assembly = Assembly.GetExecutingAssembly();

            // This name is also the registry key used by every registry read and write in this
            // class.
            _processName = "M@ILBiZ";

            // Records this executable's path so ProcessChecker, in agent mode, can start it again.
            UtilManager.SetStringRegistry(_processName, "AgentExecutePath", assembly.Location); // 부터 자동실행하는 것은 Agent 이다. Checker가 아니다.
        }

        public string GetProcessName()
        {
            return _processName;
        }

        public System.Windows.Media.FontFamily GetFont()
        {
            return _font;
        }

        public bool ReadyLocalDatabase()
        {
            return _databaseManager != null;
        }

        /// <summary>
        /// The flags and settings from here through GetUserEmail live only in memory and are lost
        /// when the process exits.
        /// </summary>
        public void SetIsNetworkAvailable(bool isNetworkAvailable)
        {
            _isNetworkAvailable = isNetworkAvailable;
        }

        public bool GetIsNetworkAvailable()
        {
            return _isNetworkAvailable;
        }

        public string GetPcName()
        {
            return _pcName;
        }

        public string GetMacAddress()
        {
            return _macAddress;
        }

        public string GetLanguage()
        {
            return _language;
        }

        public string GetVersion()
        {
            return _version;
        }

        public void SetMailServerList(List<MailServerInformation> servers)
        {
            _mailServerList = servers;
        }

        public List<MailServerInformation> GetMailServerList()
        {
            return _mailServerList;
        }

        public void SetMailpod(string server, string port)
        {
            SetMailpod(new MailpodInformation(server, port));
        }

        public void SetMailpod(MailpodInformation mailpod)
        {
            _mailpod = mailpod;
        }

        public MailpodInformation GetMailpod()
        {
            return _mailpod;
        }

        public void SetIsMailpodSmtps(bool isSmtps)
        {
            _isMailpodSmtps = isSmtps;
        }

        public bool GetIsMailpodSmtps()
        {
            return _isMailpodSmtps;
        }

        public void SetSsh(string user, string password, string host, string port, string key)
        {
            SetSsh(new SshInformation(user, password, host, port, key));
        }

        public void SetSsh(SshInformation ssh)
        {
            _ssh = ssh;
        }

        public SshInformation GetSsh()
        {
            return _ssh;
        }


        public void SetUserName(string userName)
        {
            _userName = userName;
        }

        public string GetUserName()
        {
            return _userName;
        }

        public void SetUserEmail(string email)
        {
            _userEmail = email;
        }

        public string GetUserEmail()
        {
            return _userEmail;
        }

        /// <summary>
        /// Saves the login through the database, which encrypts the password and replaces any
        /// earlier row for the same id. Nothing is kept in memory, and an unavailable database
        /// makes this do nothing.
        /// </summary>
        public void SetUserInformation(string userId, string password, string serverUrl, string port)
        {
            Database.LocalDatabaseManager dbManager = Database.LocalDatabaseManager.GetInstance();

            if (dbManager != null)
            {
                dbManager.InsertLoginUserInformation(new UserInformation(userId, password, serverUrl, port));
            }
        }

        /// <summary>
        /// Re-reads the newest login row from the database on each call; returns null when there is
        /// no row or no database.
        /// </summary>
        public UserInformation GetCurrentUser()
        {
            Database.LocalDatabaseManager dbManager = Database.LocalDatabaseManager.GetInstance();

            if (dbManager != null)
            {
                return dbManager.GetLastLoginUser();
            }

            return null;
        }

        public List<UserInformation> GetLoginUserList()
        {
            Database.LocalDatabaseManager dbManager = Database.LocalDatabaseManager.GetInstance();

            if (dbManager != null)
            {
                return dbManager.GetLoginUserList();
            }

            return null;
        }

        /// <summary>
        /// Each of these getters runs a fresh query and returns an empty string instead of null
        /// when no user is stored.
        /// </summary>
        public string GetUserId()
        {
            UserInformation user = GetCurrentUser();
            return user == null ? "" : user.GetUserId();
        }

        public string GetPassword()
        {
            UserInformation user = GetCurrentUser();
            return user == null ? "" : user.GetPassword();
        }

        public string GetServerUrl()
        {
            UserInformation user = GetCurrentUser();
            return user == null ? "" : user.GetServerUrl();
        }

        public void SetAutoExecute(bool isAutoExecute)
        {
            RegistryKey registry = null;

            try
            {
                // The registry flag is written before the Run key is touched, so it is recorded
                // even if the Run key update fails.
                UtilManager.SetBooleanRegistry(_processName, "AutoExecute", isAutoExecute);

                // Programs listed under the per-user Run key start at logon. The value written
                // below is named after the app and points to this assembly's location.
                registry = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);

                Assembly assembly = Assembly.GetExecutingAssembly();

                if (isAutoExecute)
                {
                    registry.SetValue(UtilManager.getAppName(), assembly.Location);
                }
                else
                {
                    // RegistryKey.DeleteValue throws when the value does not exist; that exception
                    // ends in the catch below and is only logged.
                    registry.DeleteValue(UtilManager.getAppName());
                }
            }
            catch (Exception e)
            {
                UtilManager.WriteLog("LocalManager :: SetAutoExecute :: " + (isAutoExecute ? "yes" : "no") + " : Exception : " + e.Message);
            }
            finally
            {
                // OpenSubKey can return null, so the key is closed only if it was opened.
                if (registry != null)
                {
                    registry.Close();
                }
            }
        }

        public bool GetAutoExecute()
        {
            return UtilManager.GetBooleanRegistry(_processName, "AutoExecute");
        }

        public bool GetExecuteFromChecker()
        {
            return UtilManager.GetBooleanRegistry(_processName, "ExecuteFromChecker");
        }

        public void SetExecuteFromCheckerEnd()
        {
            // Sets ExecuteFromChecker to false, so GetExecuteFromChecker returns false afterwards.
            UtilManager.SetBooleanRegistry(_processName, "ExecuteFromChecker", false);
        }

        public void SetAutoLogin(bool isAutoLogin)
        {
            try
            {
                Database.LocalDatabaseManager dbManager = Database.LocalDatabaseManager.GetInstance();

                if (dbManager != null)
                {
                    dbManager.SetAutoLogin(isAutoLogin);
                }
            }
            catch (Exception e)
            {
                UtilManager.WriteLog("LocalManager :: SetAutoLogin :: Exception :: " + e.Message);
            }
        }

        public bool GetAutoLogin()
        {
            // Returns false when the database is unavailable, whereas the database itself reports
            // true when no auto-login row has been stored yet.
            Database.LocalDatabaseManager dbManager = Database.LocalDatabaseManager.GetInstance();

            if (dbManager != null)
            {
                return dbManager.GetAutoLogin();
            }

            return false;
        }

        public void SetUseTunnering(bool isUseTunnering)
        {
            try
            {
                Database.LocalDatabaseManager dbManager = Database.LocalDatabaseManager.GetInstance();

                if (dbManager != null)
                {
                    dbManager.SetUseTunnering(isUseTunnering);
                }
            }
            catch (Exception e)
            {
                UtilManager.WriteLog("LocalManager :: SetAutoLogin :: Exception :: " + e.Message);
            }
        }

        public bool GetUseTunnering()
        {
            Database.LocalDatabaseManager dbManager = Database.LocalDatabaseManager.GetInstance();

            if (dbManager != null)
            {
                return dbManager.GetUseTunnering();
            }

            return false;
        }

        /// <summary>
        /// IsRun mirrors IsLogin. Logging out therefore also ends ProcessChecker.RunProcess the
        /// next time it reads IsRun, and logging in lets it relaunch the watched process if that
        /// process disappears.
        /// </summary>
        public void SetIsLogin(bool isLogin)
        {
            _isLogin = isLogin;

            UtilManager.SetBooleanRegistry(_processName, "IsLogin", isLogin);

            UtilManager.SetBooleanRegistry(_processName, "IsRun", isLogin);
        }

        public bool GetIsLogin()
        {
            return _isLogin;
        }

        /**
         * 로컬 데이터베이스 관련 처리
         */

        public void InsertLoginServerInformation(LoginServerInforamtion server)
        {
            Database.LocalDatabaseManager dbManager = Database.LocalDatabaseManager.GetInstance();
            dbManager.InsertLoginServerInformation(server);
        }

        public void DeleteLoginServerInformation(LoginServerInforamtion server)
        {
            Database.LocalDatabaseManager dbManager = Database.LocalDatabaseManager.GetInstance();
            dbManager.DeleteLoginServerInformation(server);
        }

        public List<LoginServerInforamtion> GetLoginServerList()
        {
            Database.LocalDatabaseManager dbManager = Database.LocalDatabaseManager.GetInstance();
            return dbManager.GetLoginServerList();
        }

        /// <summary>
        /// Relies on GetLoginServerList returning newest first, so index 0 is the server inserted
        /// most recently; returns null when none are stored.
        /// </summary>
        public LoginServerInforamtion GetLastLoginServerInformation()
        {
            List<LoginServerInforamtion> list = GetLoginServerList();

            if (list.Count > 0)
            {
                return list[0];
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Name and address pair for a saved login server; the database layer stores nulls here as
    /// empty strings.
    /// </summary>
    public class LoginServerInforamtion
    {
        public string name { get; set; }
        public string address { get; set; }

        public LoginServerInforamtion(string name, string address)
        {
            this.name = name;
            this.address = address;
        }
    }

    class MailpodInformation
    {
        private string _server;
        private short _port;

        /// <summary>
        /// Parses the port into the 0–65535 range and keeps its 16 bits in a short, so "25" stays
        /// 25 and "50000" becomes -15536. Text that is not a number, or that is larger than 65535,
        /// makes ushort.Parse throw.
        /// </summary>
        public MailpodInformation(string server, string port)
        {
            _server = server;
            // 32767 보다 큰 포트는 Int16 으로 감싸서 보관한다 (SshChecker 가 받는 형태)
            _port = (short)ushort.Parse(port);
        }

        public string GetServer()
        {
            return _server;
        }

        public short GetPort()
        {
            return _port;
        }
    }

    /// <summary>
    /// Describes one mail server. The two constructors differ in whether SMTP, SMTPS and STARTTLS
    /// ports are given, which _usePort records.
    /// </summary>
    class MailServerInformation
    {
        private string _serverType;
        private string _server;

        private bool _usePort;

        /// <summary>
        /// Ports are shorts, so values above 32767 are held as negative numbers, as in
        /// MailpodInformation.
        /// </summary>
        private short _smtp;
        private short _smtps;
        private short _starttls;

        public MailServerInformation(string type, string server)
        {
            _serverType = type;
            _server = server;

            // Without ports, the three port fields keep their default 0, and GetUsePort is how to
            // tell that those zeros are not real ports.
            _usePort = false;
        }

        public MailServerInformation(string type, string server, short smtp, short smtps, short starttls)
        {
            _serverType = type;
            _server = server;

            _smtp = smtp;
            _smtps = smtps;
            _starttls = starttls;

            _usePort = true;
        }

        public string GetServerType()
        {
            return _serverType;
        }

        public string GetServer()
        {
            return _server;
        }

        public bool GetUsePort()
        {
            return _usePort;
        }

        public short GetSmtp()
        {
            return _smtp;
        }

        public short GetSmtps()
        {
            return _smtps;
        }

        public short GetStartTls()
        {
            return _starttls;
        }
    }
}
