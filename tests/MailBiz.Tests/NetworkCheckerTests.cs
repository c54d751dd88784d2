/*
 * Tests NetworkChecker.ConnectionTest against a loopback TcpListener on a port the OS picks (port
 * 0). The theory sends one greeting line and expects true only for a 220 reply. The facts cover a
 * server that accepts but never writes, which must give false within ten seconds, and a port whose
 * listener was stopped, so the connection is refused.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MailBiz.Manager.NetworkChecker;
using Xunit;

namespace MailBiz.Tests
{
    public class NetworkCheckerTests
    {
        [Theory]
        [InlineData("220 mail.example.com ESMTP ready\r\n", true)]
        [InlineData("554 no service here\r\n", false)]
        public void ConnectionTestIsTrueOnlyForA220Greeting(string greeting, bool expected)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;

            Thread server = new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    byte[] bytes = Encoding.ASCII.GetBytes(greeting);
                    client.GetStream().Write(bytes, 0, bytes.Length);
                    // The server keeps the socket open for half a second after writing, so the
                    // reply is there to read before the connection closes.
                    Thread.Sleep(500);
                }
            });
            server.Start();

            bool result = NetworkChecker.GetInstance().ConnectionTest("127.0.0.1", port, false);

            server.Join();
            listener.Stop();
            Assert.Equal(expected, result);
        }

        [Fact]
        public void ConnectionTestGivesUpOnAServerThatNeverGreets()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;

            bool result = true;
            Thread check = new Thread(() => result = NetworkChecker.GetInstance().ConnectionTest("127.0.0.1", port, false));
            check.Start();
            using (TcpClient silent = listener.AcceptTcpClient())
            {
                // Joined inside the using block so the silent connection stays open while the
                // check waits; the join fails the test if no answer comes within 10 seconds.
                Assert.True(check.Join(10000));
            }
            listener.Stop();
            Assert.False(result);
        }

        [Fact]
        public void ConnectionTestIsFalseWhereNothingListens()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Assert.False(NetworkChecker.GetInstance().ConnectionTest("127.0.0.1", port, false));
        }
    }
}
