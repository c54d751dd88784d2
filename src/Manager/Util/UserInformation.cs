/*
 * Holds one user's login settings (ID, password, server URL and port), each normalized by
 * UtilManager.ConvertString when constructed. Getters return the stored values, and
 * CompareUserInformation tells whether two instances describe the same login.
 */
using System;

namespace MailBiz.Manager.Util
{
    class UserInformation
    {
        private string _userId;
        private string _password;
        private string _serverUrl;
        private string _port;

        /// <summary>
        /// ConvertString changes a value only if it contains a non-ASCII character. It then maps
        /// full-width forms U+FF01–U+FF5E to ASCII by subtracting 0xFEE0 and turns the ideographic
        /// space into a plain space, so a full-width "ｔｅｓｔ" is stored as "test".
        /// </summary>
        public UserInformation(string userId, string password, string serverUrl, string port)
        {
            _userId = UtilManager.ConvertString(userId);
            _password = UtilManager.ConvertString(password);
            _serverUrl = UtilManager.ConvertString(serverUrl);
            _port = UtilManager.ConvertString(port);
        }

        public string GetUserId()
        {
            return _userId;
        }

        public string GetPassword()
        {
            return _password;
        }

        public string GetServerUrl()
        {
            return _serverUrl;
        }

        public string GetPort()
        {
            return _port;
        }

        /// <summary>
        /// 사용자 정보 비교
        /// </summary>
        /// <param name="user"></param>
        /// <returns>true 성공 / false 실패</returns>
        public bool CompareUserInformation(UserInformation user)
        {
            // True only when all four values compare equal by CompareTo. Both sides were
            // normalized at construction, so full-width and half-width entries of the same ID
            // match.
            if(GetUserId().CompareTo(user.GetUserId()) == 0
                && GetPassword().CompareTo(user.GetPassword()) == 0
                && GetServerUrl().CompareTo(user.GetServerUrl()) == 0
                && GetPort().CompareTo(user.GetPort()) == 0
                )
            {
                return true;
            }
            return false;
        }
    }
}
