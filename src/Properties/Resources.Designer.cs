//------------------------------------------------------------------------------
// Strongly typed access to Properties/Resources.resx, in the form that Visual Studio's
// ResXFileCodeGenerator writes. Add a property here for each key added to the resx.
//------------------------------------------------------------------------------

namespace MailBiz.Properties
{
    using System.Globalization;
    using System.Resources;

    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("MailBiz.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string RESOURCE_AES_DECRYPT_ERROR_MESSAGE => ResourceManager.GetString("RESOURCE_AES_DECRYPT_ERROR_MESSAGE", Culture);
        internal static string RESOURCE_AES_ENCRYPT_ERROR_MESSAGE => ResourceManager.GetString("RESOURCE_AES_ENCRYPT_ERROR_MESSAGE", Culture);
        internal static string RESOURCE_ALERT_INFO_INFORMATION => ResourceManager.GetString("RESOURCE_ALERT_INFO_INFORMATION", Culture);
        internal static string RESOURCE_APP_NAME => ResourceManager.GetString("RESOURCE_APP_NAME", Culture);
        internal static string RESOURCE_AUTO_EXECUTE_LABEL => ResourceManager.GetString("RESOURCE_AUTO_EXECUTE_LABEL", Culture);
        internal static string RESOURCE_AUTO_LOGIN_LABEL => ResourceManager.GetString("RESOURCE_AUTO_LOGIN_LABEL", Culture);
        internal static string RESOURCE_CANCEL => ResourceManager.GetString("RESOURCE_CANCEL", Culture);
        internal static string RESOURCE_CANCEL_LOGIN_MESSAGE => ResourceManager.GetString("RESOURCE_CANCEL_LOGIN_MESSAGE", Culture);
        internal static string RESOURCE_DELETE => ResourceManager.GetString("RESOURCE_DELETE", Culture);
        internal static string RESOURCE_LANGUAGE => ResourceManager.GetString("RESOURCE_LANGUAGE", Culture);
        internal static string RESOURCE_LOGIN => ResourceManager.GetString("RESOURCE_LOGIN", Culture);
        internal static string RESOURCE_LOGIN_CONNECT_FAILED_MESSAGE => ResourceManager.GetString("RESOURCE_LOGIN_CONNECT_FAILED_MESSAGE", Culture);
        internal static string RESOURCE_LOGIN_INFORMATION => ResourceManager.GetString("RESOURCE_LOGIN_INFORMATION", Culture);
        internal static string RESOURCE_LOGIN_INFORMATION_LIST => ResourceManager.GetString("RESOURCE_LOGIN_INFORMATION_LIST", Culture);
        internal static string RESOURCE_LOGIN_REQUEST_CONNECT_SERVER_MESSAGE => ResourceManager.GetString("RESOURCE_LOGIN_REQUEST_CONNECT_SERVER_MESSAGE", Culture);
        internal static string RESOURCE_LOGIN_SERVER_ADDRESS => ResourceManager.GetString("RESOURCE_LOGIN_SERVER_ADDRESS", Culture);
        internal static string RESOURCE_LOGIN_SERVER_ADDRESS_INSERT_MESSAGE => ResourceManager.GetString("RESOURCE_LOGIN_SERVER_ADDRESS_INSERT_MESSAGE", Culture);
        internal static string RESOURCE_LOGIN_SERVER_ADDRESS_URL_FORMAT_FAILED_MESSAGE => ResourceManager.GetString("RESOURCE_LOGIN_SERVER_ADDRESS_URL_FORMAT_FAILED_MESSAGE", Culture);
        internal static string RESOURCE_LOGIN_SERVER_INFORMATION => ResourceManager.GetString("RESOURCE_LOGIN_SERVER_INFORMATION", Culture);
        internal static string RESOURCE_LOGIN_SERVER_INFORMATION_INSERT => ResourceManager.GetString("RESOURCE_LOGIN_SERVER_INFORMATION_INSERT", Culture);
        internal static string RESOURCE_LOGIN_SERVER_NAME => ResourceManager.GetString("RESOURCE_LOGIN_SERVER_NAME", Culture);
        internal static string RESOURCE_LOGIN_SERVER_NAME_INSERT_MESSAGE => ResourceManager.GetString("RESOURCE_LOGIN_SERVER_NAME_INSERT_MESSAGE", Culture);
        internal static string RESOURCE_LOGOUT => ResourceManager.GetString("RESOURCE_LOGOUT", Culture);
        internal static string RESOURCE_MAIL_SERVER_IN => ResourceManager.GetString("RESOURCE_MAIL_SERVER_IN", Culture);
        internal static string RESOURCE_MAIL_SERVER_LIST => ResourceManager.GetString("RESOURCE_MAIL_SERVER_LIST", Culture);
        internal static string RESOURCE_MAIL_SERVER_OUT => ResourceManager.GetString("RESOURCE_MAIL_SERVER_OUT", Culture);
        internal static string RESOURCE_OK => ResourceManager.GetString("RESOURCE_OK", Culture);
        internal static string RESOURCE_PASSWORD => ResourceManager.GetString("RESOURCE_PASSWORD", Culture);
        internal static string RESOURCE_PASSWORD_INSERT_MESSAGE => ResourceManager.GetString("RESOURCE_PASSWORD_INSERT_MESSAGE", Culture);
        internal static string RESOURCE_REBOOT_MESSAGE => ResourceManager.GetString("RESOURCE_REBOOT_MESSAGE", Culture);
        internal static string RESOURCE_SERVER_NAME_LIMIT_MESSAGE => ResourceManager.GetString("RESOURCE_SERVER_NAME_LIMIT_MESSAGE", Culture);
        internal static string RESOURCE_SERVER_URL => ResourceManager.GetString("RESOURCE_SERVER_URL", Culture);
        internal static string RESOURCE_SERVER_URL_INSERT_MESSAGE => ResourceManager.GetString("RESOURCE_SERVER_URL_INSERT_MESSAGE", Culture);
        internal static string RESOURCE_SETTING => ResourceManager.GetString("RESOURCE_SETTING", Culture);
        internal static string RESOURCE_SSH_SERVICE_INIT_ERROR_MESSAGE => ResourceManager.GetString("RESOURCE_SSH_SERVICE_INIT_ERROR_MESSAGE", Culture);
        internal static string RESOURCE_UNKNOWN_ERROR_MESSAGE => ResourceManager.GetString("RESOURCE_UNKNOWN_ERROR_MESSAGE", Culture);
        internal static string RESOURCE_UPDATE_FILE_DOWNLOAD_CANCEL_MESSAGE => ResourceManager.GetString("RESOURCE_UPDATE_FILE_DOWNLOAD_CANCEL_MESSAGE", Culture);
        internal static string RESOURCE_UPDATE_NEW_VERSION_FAILED_MESSAGE => ResourceManager.GetString("RESOURCE_UPDATE_NEW_VERSION_FAILED_MESSAGE", Culture);
        internal static string RESOURCE_UPDATE_NEW_VERSION_MESSAGE => ResourceManager.GetString("RESOURCE_UPDATE_NEW_VERSION_MESSAGE", Culture);
        internal static string RESOURCE_USE_TUNNERING_LABEL => ResourceManager.GetString("RESOURCE_USE_TUNNERING_LABEL", Culture);
        internal static string RESOURCE_USER_ID => ResourceManager.GetString("RESOURCE_USER_ID", Culture);
        internal static string RESOURCE_USER_ID_INSERT_MESSAGE => ResourceManager.GetString("RESOURCE_USER_ID_INSERT_MESSAGE", Culture);
    }
}
