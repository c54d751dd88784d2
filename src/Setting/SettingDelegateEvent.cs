using System.Collections.Generic;
using MailBiz.Manager.Util;

namespace MailBiz.Setting
{
    public delegate void DelegateBack();

    /// <summary>
    /// Reports the new tunneling setting chosen in settings.
    /// </summary>
    public delegate void DelegateUseTunnering(bool useTunnering);

    /// <summary>
    /// Asks the host to sign the user out.
    /// </summary>
    public delegate void DelegateLogout();

    /// <summary>
    /// Reports the sign-in servers deleted in settings.
    /// </summary>
    public delegate void DelegateDeletedServers(List<LoginServerInforamtion> servers);
}
