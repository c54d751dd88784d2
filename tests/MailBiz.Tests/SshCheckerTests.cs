/*
 * Drives the SshChecker singleton the way the tunnel library would: StartedTunnel registers and
 * starts a tunnel, asserting each step, while ReportStatus and the log test call SshChecker's
 * static callbacks directly. The tests check that a stop asks for no retry and that a start with
 * no server ends with STOP_EMPTY_SERVER_INFO. They also check that a dropped link asks for a retry
 * and an exit for a logout, that the process reads as running, and which forwarded-connection logs
 * reach the send-log delegate.
 */
using System.Threading;
using MailBiz.Manager.Util;
using Xunit;

namespace MailBiz.Tests
{
    /// <summary>
    /// SshChecker through the tunnel library's stand-in (stubs/dordavel_api). SshChecker is one
    /// instance per process, so its tests stay in this one class.
    /// </summary>
    public class SshCheckerTests
    {
        // The library's status values: 1 stopped; errors 6 disconnected, 7 exit.
        private const int STATUS_STOPPED = 1;
        private const int ERROR_DISCONNECTED = 6;
        private const int ERROR_EXIT = 7;

        /// <summary>
        /// Each call must return 0 and the status must read START_TUNNERING_SUCCESS, so a later
        /// failure points at the test's own step rather than the setup.
        /// </summary>
        private static SshChecker StartedTunnel()
        {
            SshChecker sshChecker = SshChecker.GetInstance();
            Assert.Equal(0, sshChecker.RegisterServer("localhost", "agent", "secret", 22));
            Assert.Equal(0, sshChecker.StartTunnering());
            Assert.Equal(SshChecker.SshServiceStatus.START_TUNNERING_SUCCESS, sshChecker.GetServiceStatus());
            return sshChecker;
        }

        /// <summary>
        /// The struct is passed by ref with a throwaway context, as the status callback's signature
        /// requires.
        /// </summary>
        private static void ReportStatus(int statusType, int error)
        {
            SshChecker.dordavel_ssh_status_info status = new SshChecker.dordavel_ssh_status_info { ssh_status_type = statusType, ssh_error = error };
            int context = 0;
            SshChecker.CallbackSShServiceStatus(ref status, ref context);
        }

        /// <summary>
        /// Builds the 128-byte address block with the port big-endian in bytes 2 and 3 and the
        /// address in bytes 4 to 7. Port 587 gives bytes 2 and 75, which the log test expects read
        /// back as the matching address and port text.
        /// </summary>
        private static SshChecker.dordavel_network_sock_addr IPv4(byte a, byte b, byte c, byte d, int port)
        {
            byte[] bytes = new byte[128];
            bytes[0] = 2;
            bytes[2] = (byte)(port >> 8);
            bytes[3] = (byte)port;
            bytes[4] = a;
            bytes[5] = b;
            bytes[6] = c;
            bytes[7] = d;
            return new SshChecker.dordavel_network_sock_addr { bytes = bytes };
        }

        [Fact]
        public void StartAfterRegisterSucceedsAndStopEndsWithoutRetry()
        {
            ManualResetEvent retried = new ManualResetEvent(false);
            SshChecker sshChecker = StartedTunnel();
            // Set after the start, so only the stop could trigger it; delegates stay on the
            // singleton for the later tests.
            sshChecker.SetDelegateRetryTunneringCallback(() => retried.Set());

            Assert.Equal(0, sshChecker.StopTunnering());

            Assert.Equal(SshChecker.SshServiceStatus.STOP_TUNNERING_SUCCESS, sshChecker.GetServiceStatus());
            // Half a second gives a retry, if one were raised, time to arrive.
            Assert.False(retried.WaitOne(500));
        }

        [Fact]
        public void StartWithNoServerRegisteredDoesNotSucceed()
        {
            SshChecker sshChecker = SshChecker.GetInstance();
            // An earlier test can leave a server registered on the shared instance, so it is
            // cleared first.
            sshChecker.UnregisterServer();

            // The return code is not checked; the status and the status code are.
            sshChecker.StartTunnering();

            Assert.NotEqual(SshChecker.SshServiceStatus.START_TUNNERING_SUCCESS, sshChecker.GetServiceStatus());
            Assert.Equal(SshChecker.SshServiceStatusCode.STOP_EMPTY_SERVER_INFO, sshChecker.GetCurrentServiceStatusCode());
        }

        [Fact]
        public void ADroppedLinkAsksForARetryAndAnExitForALogout()
        {
            ManualResetEvent retried = new ManualResetEvent(false);
            ManualResetEvent loggedOut = new ManualResetEvent(false);
            SshChecker.SshServiceStatusCode logoutCode = SshChecker.SshServiceStatusCode.INIT;
            SshChecker sshChecker = StartedTunnel();
            sshChecker.SetDelegateRetryTunneringCallback(() => retried.Set());
            sshChecker.SetDelegateLogoutCallback(code =>
            {
                logoutCode = code;
                loggedOut.Set();
            });

            // The disconnect is reported first and must yield a retry before the exit is reported.
            ReportStatus(STATUS_STOPPED, ERROR_DISCONNECTED);
            Assert.True(retried.WaitOne(5000));

            ReportStatus(STATUS_STOPPED, ERROR_EXIT);
            Assert.True(loggedOut.WaitOne(5000));
            Assert.Equal(SshChecker.SshServiceStatusCode.STOP_EXIT, logoutCode);
            Assert.Equal(SshChecker.SshServiceStatus.EXIT, sshChecker.GetServiceStatus());
        }

        [Fact]
        public void ProcessStatusIsRunningBeforeSignIn()
        {
            uint status = SshChecker.PROCESS_STATUS_UNKNOWN;

            Assert.Equal(0, SshChecker.GetInstance().GetProcessStatusInfo(ref status));
            Assert.Equal(SshChecker.PROCESS_STATUS_RUNNING, status);
        }

        [Fact]
        public void AForwardedConnectionIsSentOnOnlyWhenItsAddressesReadAsText()
        {
            string[] sent = null;
            SshChecker.SetDelegateSendLogCallback((processPath, remoteAddress, forwardAddress) =>
            {
                sent = new[] { processPath, remoteAddress, forwardAddress };
            });
            SshChecker.dordavel_ssh_log_info log = new SshChecker.dordavel_ssh_log_info
            {
                process_name = @"C:\Program Files\Mail\mail.exe",
                remote_address = IPv4(192, 0, 2, 10, 587),
                forward_address = IPv4(10, 0, 0, 2, 25),
            };
            int context = 0;

            SshChecker.CallbackSShServiceLog(ref log, ref context);
            Assert.Equal(new[] { @"C:\Program Files\Mail\mail.exe", "192.0.2.10:587", "10.0.0.2:25" }, sent);

            sent = null;
            log.forward_address = new SshChecker.dordavel_network_sock_addr { bytes = new byte[128] };
            SshChecker.CallbackSShServiceLog(ref log, ref context);
            Assert.Null(sent);
        }
    }
}
