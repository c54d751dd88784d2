/*
 * Holds SSH connection settings (user, password, host, port and key) as strings exactly as given
 * to the constructor, with no checks or conversion. Each value is read back through its own
 * getter, and the port stays a string.
 */
namespace MailBiz.Manager.Util
{
    class SshInformation
    {
        private string _user;
        private string _password;
        private string _host;
        private string _port;
        private string _key;

        public SshInformation(string user, string password, string host, string port, string key)
        {
            _user = user;
            _password = password;
            _host = host;
            _port = port;
            _key = key;
        }

        public string GetUser()
        {
            return _user;
        }

        public string GetPassword()
        {
            return _password;
        }

        public string GetHost()
        {
            return _host;
        }

        public string GetPort()
        {
            return _port;
        }

        public string GetSshKey()
        {
            return _key;
        }
    }
}
