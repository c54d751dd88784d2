namespace MailBiz.Manager.NetworkChecker
{
    /// <summary>
    /// Reports whether the network is reachable.
    /// </summary>
    public delegate void DelegateCheckNetworkAvailable(bool isNetworkAvailable);

    public delegate bool DelegateStopTunnering();

    /// <summary>
    /// Returns the result of a mail server check, given tunneling state and network availability.
    /// </summary>
    public delegate bool DelegateCheckMailPodServer(bool onTunneling, bool isNetworkAvailable);

    public delegate void DelegateFailedInternetAvailable();
}
