/*
 * Declares callback signatures for login, toasts, server and user entry, and the loading
 * indicator, whose show callback carries a WebClient and a message.
 */
using System.Net;
using MailBiz.Manager.Util;

namespace MailBiz.Login
{
    public delegate void DelegateLogin();
    
    public delegate void DelegateShowToast(string message);

    public delegate void DelegateAllCloseToast();

    public delegate void DelegateInsertServer(LoginServerInforamtion server);

    public delegate void DelegateInsertUser(string userId, string password);

    public delegate void DelegateCancelLoading(string message);

    public delegate void DelegateHiddenLoading();

    public delegate void DelegateShowLoading(WebClient client, string message);
}
