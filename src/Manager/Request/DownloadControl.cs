/*
 * Declares callbacks for download byte progress, completion with a file name, and cancellation.
 */
namespace MailBiz.Manager.Request
{
    public delegate void DelegateDownloadProgress(long received, long total);

    public delegate void DelegateDownloadComplete(string fileName);

    public delegate void DelegateDownloadCancel();
}
