/*
 * Points DownloadFileAsync at a loopback port with nothing listening, so the download fails. The
 * test then expects the cancel delegate within ten seconds, no call to the complete delegate, and
 * the temporary file removed.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MailBiz.Manager.Request;
using Xunit;

namespace MailBiz.Tests
{
    public class RequestManagerTests
    {
        [Fact]
        public void AFailedUpdateDownloadIsReportedAsCancelledAndItsFileDeleted()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The listener is only used to find a free port; stopping it leaves nothing to connect
            // to.
            listener.Stop();
            string fileName = Path.GetTempFileName();
            ManualResetEvent completed = new ManualResetEvent(false);
            ManualResetEvent cancelled = new ManualResetEvent(false);
            RequestManager requestManager = RequestManager.GetInstance();
            requestManager.SetDownloadCompleteDelegate(name => completed.Set());
            requestManager.SetDownloadCancelDelegate(() => cancelled.Set());
            // WebClient reports through the current context; with none it uses the thread pool.
            SynchronizationContext.SetSynchronizationContext(null);

            Assert.True(requestManager.DownloadFileAsync(new WebClient(), "http://127.0.0.1:" + port + "/update.exe", fileName));

            Assert.True(cancelled.WaitOne(10000));
            // WaitOne(0) just reads the event, since the cancel has already arrived.
            Assert.False(completed.WaitOne(0));
            Assert.False(File.Exists(fileName));
        }
    }
}
