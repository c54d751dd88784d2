/*
 * Handles startup and shutdown of the WPF application around an SSH tunnel. A "stop" argument
 * clears the login flag and kills other processes of the app's name. Otherwise a second running
 * copy marks itself as a duplicate and shuts down. On exit, and on fatal unhandled exceptions, the
 * tunnel is torn down through StopTunneling unless the duplicate flag set in OnStartup is true. On
 * exit, a duplicate instead brings the existing window forward.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

using MailBiz.Manager.Util;
using MailBiz.Properties;

namespace MailBiz
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set to true only when another process with this one's name is already running. OnExit
        /// then skips the tunnel teardown and activates the other instance's window.
        /// </summary>
        private bool _isMultiProcess = false;

        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "ShowWindowAsync")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, uint wMsg, int wParam, int lParam);

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Only the first argument counts, so "stop" must come first on the command line.
            var isStop = CheckStop(e);

            // 실행 중인 프로그램을 강제 종료
            if (isStop)
            {
                var localManager = LocalManager.GetInstance();
                localManager.SetIsLogin(false);

                // The tunnel itself is stopped later: the flag stays false, so OnExit calls
                // StopTunneling.
                KillProcess(MailBiz.Properties.Resources.RESOURCE_APP_NAME);
                _isMultiProcess = false;
                Current.Shutdown();
            }
            else
            {
                // 프로그램 중복 실행 방지
                var currentProcess = Process.GetCurrentProcess();
                var processList = Process.GetProcesses();
                // The count includes this process, so one running copy plus this one gives 2,
                // which is greater than 1.
                var processCount = processList.Where(p => p.ProcessName == currentProcess.ProcessName).Count();
                if (processCount > 1)
                {
                    _isMultiProcess = true;

                    // No return follows, so execution continues and the exception handlers below
                    // are still registered.
                    Current.Shutdown();
                }
            }

            // Exception 처리
            AppDomain.CurrentDomain.UnhandledException += ExceptionCallback;
            // The handlers cover the AppDomain, the WPF dispatcher, unobserved tasks and Windows
            // Forms threads. ExceptionCallback decides which of these actually stop the tunnel.
            DispatcherUnhandledException += ExceptionCallback;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += ExceptionCallback;
            System.Windows.Forms.Application.ThreadException += ExceptionCallback;
        }

        /// <summary>
        /// This can run again from OnExit, so the teardown may be attempted twice. An unobserved
        /// task exception or a Windows Forms thread exception doesn't end the program, so the
        /// tunnel stays up for those.
        /// </summary>
        private void ExceptionCallback(object sender, EventArgs e)
        {
            if (e is System.Threading.Tasks.UnobservedTaskExceptionEventArgs || e is System.Threading.ThreadExceptionEventArgs)
            {
                return;
            }

            ExitTunneling();
        }

        private void ExitTunneling()
        {
            // A duplicate instance never tears down the tunnel, so it leaves the running
            // instance's tunnel alone.
            if (_isMultiProcess == false)
            {
                StopTunneling();
            }
        }

        /// <summary>
        /// The one tunnel teardown, shared with MainWindow. The steps run in order. Each runs only
        /// if the previous one returned 0, and the first failure is logged with its code, which is
        /// returned (0 when all succeeded).
        /// </summary>
        internal static int StopTunneling()
        {
            var sshChecker = SshChecker.GetInstance();
            int nRet = sshChecker.RemoveAllForwardInformation();

            if (nRet == 0)
            {
                nRet = sshChecker.StopTunnering();

                if (nRet == 0)
                {
                    nRet = sshChecker.UnregisterServer();

                    if (nRet == 0)
                    {
                        UtilManager.WriteLog("App :: StopTunneling :: UnregisterServer ::  Success");
                    }
                    else
                    {
                        UtilManager.WriteLog("App :: StopTunneling :: UnregisterServer :: Failed :: " + nRet.ToString());
                    }
                }
                else
                {
                    UtilManager.WriteLog("App :: StopTunneling :: StopTunnering :: Failed :: " + nRet.ToString());
                }
            }
            else
            {
                UtilManager.WriteLog("App :: StopTunneling :: RemoveAllForwardInformation :: Failed :: " + nRet.ToString());
            }

            return nRet;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Teardown runs before base.OnExit, while the process is still fully running.
            ExitTunneling();

            base.OnExit(e);

            if (_isMultiProcess)
            {
                // The existing instance is found by a window title equal to the app name resource.
                // If no such window exists, nothing is activated.
                IntPtr hWnd = FindWindow(null, MailBiz.Properties.Resources.RESOURCE_APP_NAME);
                if (!hWnd.Equals(IntPtr.Zero))
                {
                    // 1 is SW_SHOWNORMAL, which restores the window if it is minimized, before it
                    // is brought to the front.
                    ShowWindowAsync(hWnd, 1);
                    SetForegroundWindow(hWnd);
                }
            }
        }

        private bool CheckStop(StartupEventArgs e)
        {
            var isStop = false;

            UtilManager.WriteLog("App :: Application_Startup :: start :: " + e.Args.Length.ToString());

            if (e.Args.Length > 0)
            {
                var arg = e.Args[0];

                if (arg != null)
                {
                    // The comparison ignores case but needs an exact match: "STOP" sets the flag,
                    // "stopnow" does not.
                    isStop = (arg.ToLower().CompareTo("stop") == 0);
                }
            }

            UtilManager.WriteLog("App :: Application_Startup :: end :: " + (isStop ? "Stop" : ""));

            return isStop;
        }

        private void KillProcess(string processName)
        {
            var processes = Process.GetProcessesByName(processName);
            var currentProc = Process.GetCurrentProcess();

            foreach (var p in processes)
            {
                // Skipping our own Id keeps the process running, so it can finish with Shutdown
                // and OnExit.
                if (currentProc.Id != p.Id)
                {
                    p.Kill();
                    UtilManager.WriteLog("App :: KillProcess :: " + p.Id.ToString());
                }
            }
        }
    }
}
