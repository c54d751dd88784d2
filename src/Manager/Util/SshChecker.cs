/*
 * Wraps a native SSH tunneling library behind one shared SshChecker object. Callers register a
 * server and identity files, add local forward rules, and start or stop the tunnel; each of these
 * steps calls an imported native function and returns its numeric result, with 0 treated as
 * success. Before each native call the object records the requested step in a shared status field.
 * The library reports back through two callbacks registered in RegisterServer: a status callback
 * that maps the native status and error pair to SshServiceStatusCode and updates the field or
 * starts a thread running a logout or retry handler, and a log callback that turns socket
 * addresses into strings for a send-log handler.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime;
using System.Runtime.InteropServices;
using static System.Net.Mime.MediaTypeNames;
using System.Security.Policy;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Net;
using System.Threading;

namespace MailBiz.Manager.Util
{
    /// <summary>
    /// One shared instance, reached through GetInstance, holds the recorded step and the callback
    /// delegates; the native callbacks are static and look up that instance themselves.
    /// </summary>
    class SshChecker
    {
        #region dordavel_network
        /// <summary>
        /// IP protocol numbers written into dordavel_api_network_proxy_info.protocol; the forward
        /// builders here set only the TCP value.
        /// </summary>
        private const byte __dordavel_network_internet_protocol_tcp = 6;
        private const byte __dordavel_network_internet_protocol_udp = 17;

        /// <summary>
        /// Values for dordavel_network_sock_addr_info.type that choose which member of the
        /// dordavel_api_network_address union is read; both forward builders set the range kind.
        /// </summary>
        private const Int32 __dordavel_network_sock_addr_single = 1;
        private const Int32 __dordavel_network_sock_addr_range = 2;

        #endregion

        #region dordavel_ssh
        /// <summary>
        /// Values of dordavel_ssh_status_info.ssh_status_type; ConvertServiceInfoToStatusCode picks
        /// the STOP_, UNKNOWN_ or RUN_ family of codes from them.
        /// </summary>
        private const Int32 __dordavel_ssh_status_unknown = 0;
        private const Int32 __dordavel_ssh_status_stopped = 1;
        private const Int32 __dordavel_ssh_status_running = 2;

        /// <summary>
        /// Values of dordavel_ssh_status_info.ssh_error; the status callback checks the exit value
        /// before it looks at the status type.
        /// </summary>
        private const Int32 __dordavel_ssh_error_unknown = 0;
        private const Int32 __dordavel_ssh_error_no_error = 1;
        private const Int32 __dordavel_ssh_error_empty_server_info = 2;
        private const Int32 __dordavel_ssh_error_register_server_info_failed = 3;
        private const Int32 __dordavel_ssh_error_connection_failed = 4;
        private const Int32 __dordavel_ssh_error_login_failed = 5;
        private const Int32 __dordavel_ssh_error_disconnected = 6;
        private const Int32 __dordavel_ssh_error_exit = 7;
        private const Int32 __dordavel_ssh_error_init_failed = 8;

        /// <summary>
        /// SizeConst values for the fixed-length string fields of the marshaled structs, so each
        /// native field is exactly this many characters and a longer string is cut to fit with its
        /// terminating null.
        /// </summary>
        private const int __dordavel_max_host_name = 1024 + 1;
        private const int __dordavel_max_user_name = 32;
        private const int __dordavel_max_user_password = 1024;
        private const int __dordavel_max_win32_path = 260;

        public const int __dordavel_max_identity_file_count = 100;

        #endregion

        #region singleton
        /// <summary>
        /// Created on the first GetInstance call and kept for the life of the process, which also
        /// keeps the callback delegates below reachable.
        /// </summary>
        private static SshChecker __sshChecker = null;

        #endregion
        #region session data
        /// <summary>
        /// Holds REGISTER (value 0) until the first call, because an enum field starts at zero;
        /// every public operation overwrites it before its native call, and the status callback
        /// reads it to decide whether a stop should trigger a retry.
        /// </summary>
        private SshChecker.SshServiceStatus _serviceStatus; // current service status value that manager has recently requested

        /// <summary>
        /// Managed signatures of the native log and status callbacks; both receive their structs by
        /// reference plus an integer context.
        /// </summary>
        private delegate void DelegateCallbackLog(ref dordavel_ssh_log_info log_info, ref int context);
        private delegate void DelegateCallbackStatus(ref dordavel_ssh_status_info status_info, ref int context);

        /// <summary>
        /// The delegates handed to the native library are stored in fields so the garbage collector
        /// cannot collect them while the library still holds their function pointers.
        /// </summary>
        private DelegateCallbackStatus _sshStatusCallback = null;
        private DelegateCallbackLog _sshLogCallback = null;

        /// <summary>
        /// Handler types supplied by callers: logout receives the status code that ended the
        /// session, retry takes no arguments, and send-log receives the process path followed by
        /// the remote and then the forward address.
        /// </summary>
        public delegate void DelegateLogoutCallback(SshChecker.SshServiceStatusCode code);
        public delegate void DelegateRetryTunneringCallback();
        public delegate void DelegateSendLogCallback(string processPath, string remoteAddress, string forwardAddress);

        private DelegateLogoutCallback _delegateLogoutCallback = null;
        private DelegateRetryTunneringCallback _delegateRetryTunneringCallback = null;
        /// <summary>
        /// Static because CallbackSShServiceLog is static and reads this handler without going
        /// through the instance.
        /// </summary>
        private static DelegateSendLogCallback __delegateSendLogCallback = null;
        #endregion

        #region SshChecker constructor/destructor

        /// <summary>
        /// Every import below returns a UInt32 result code that the wrappers log when it is nonzero
        /// and return cast to int.
        /// </summary>
        [DllImport(@"lib\dordavel_api\dordavel_api64.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 dordavel_ssh_server_register(ref dordavel_ssh_server_info server_info);

        [DllImport(@"lib\dordavel_api\dordavel_api64.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 dordavel_ssh_add_identity_file_info(ref dordavel_ssh_identity_file_info identity_file_info);

        [DllImport(@"lib\dordavel_api\dordavel_api64.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 dordavel_ssh_clear_identity_file_info();

        [DllImport(@"lib\dordavel_api\dordavel_api64.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 dordavel_ssh_server_unregister();

        [DllImport(@"lib\dordavel_api\dordavel_api64.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 dordavel_ssh_add_local_forward_info(ref dordavel_api_network_proxy_info full_info);

        [DllImport(@"lib\dordavel_api\dordavel_api64.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 dordavel_ssh_remove_local_forward_info(ref dordavel_api_network_proxy_info part_info);

        [DllImport(@"lib\dordavel_api\dordavel_api64.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 dordavel_ssh_clear_local_forward_info();

        [DllImport(@"lib\dordavel_api\dordavel_api64.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 dordavel_ssh_start();

        [DllImport(@"lib\dordavel_api\dordavel_api64.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 dordavel_ssh_stop();

        [DllImport(@"lib\dordavel_api\dordavel_api64.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 dordavel_ssh_get_status_info(ref dordavel_ssh_status_info status_info);

        [DllImport(@"lib\dordavel_api\dordavel_api64.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 dordavel_ssh_callback_initialize();

        [DllImport(@"lib\dordavel_api\dordavel_api64.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 dordavel_ssh_callback_finalize();

        [DllImport(@"lib\dordavel_api\dordavel_api64.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 dordavel_ssh_status_callback_register(
            [MarshalAs(UnmanagedType.FunctionPtr)] DelegateCallbackStatus callback,
            ref int context);

        [DllImport(@"lib\dordavel_api\dordavel_api64.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 dordavel_ssh_log_callback_register(
            [MarshalAs(UnmanagedType.FunctionPtr)] DelegateCallbackLog callback,
            ref int context);

        /// <summary>
        /// Called twice by GetAddressFromStruct, first to learn the needed buffer length through
        /// output_cch and then to fill the buffer.
        /// </summary>
        [DllImport(@"lib\dordavel_api\dordavel_api64.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 dordavel_ssh_convert_sock_addr_to_string(StringBuilder output,
                                                                            ref UInt32 output_cch,
                                                                            ref dordavel_network_sock_addr sock_addr);

        /// <summary>
        /// Reports a process status through the ref parameter and waits up to the given timeout,
        /// which GetProcessStatusInfo sets in milliseconds.
        /// </summary>
        [DllImport(@"lib\dordavel_api\dordavel_api64.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 dordavel_get_process_status_info(
            ref UInt32 status,
            UInt32 timeout);

        /// <summary>
        /// Supplies the value written into local_redirect_pid of each forward rule.
        /// </summary>
        [DllImport("kernel32")]
        private static extern UInt32 GetCurrentProcessId();

        public static uint PROCESS_STATUS_UNKNOWN = 0;
        public static uint PROCESS_STATUS_INIT = 1;
        public static uint PROCESS_STATUS_RUNNING = 2;
        public static uint PROCESS_STATUS_WAITING_FOR_REBOOT = 3;


        #endregion

        #region ssh service status
        /// <summary>
        /// Records the last step requested of the native library; within this class
        /// START_TUNNERING_SUCCESS, STOP_TUNNERING_SUCCESS and EXIT are set only by the status
        /// callback, and the remaining values are set by the public wrappers.
        /// </summary>
        public enum SshServiceStatus : int
        {
            REGISTER = 0,
            CLEAR_FILE_INFO,
            ADD_FILE_INFO,
            START_TUNNERING,
            START_TUNNERING_SUCCESS,
            INSERT_FORWARD,
            REMOVE_FORWARD,
            STOP_TUNNERING,
            STOP_TUNNERING_SUCCESS,
            STOP_FAILED,
            UNREGISTER,
            EXIT
        }

        /// <summary>
        /// Each code pairs a status type (RUN_, STOP_ or UNKNOWN_) with an error; INIT is returned
        /// when a pair has no mapping, for example a running status with a connection-failed error.
        /// </summary>
        public enum SshServiceStatusCode : int
        {
            RUN_SUCCESS = 0, //success
            RUN_UNKNOWN_ERROR_FAILED, // failed :: unknown error

            STOP_SUCCESS, // success 종료
            STOP_FAILED, // failed :: status information is unknown

            STOP_CONNECTION_FAILED, // failed :: connection failed
            STOP_DISCONNECTED, // failed :: tunneling is running && disconnected
            STOP_EMPTY_SERVER_INFO, // failed :: tunneling is running && error :: empty server info
            STOP_EXIT, // failed :: exit
            STOP_LOGIN_FAILED, // failed :: login failed
            STOP_SERVER_INFO_FAILED, // failed :: server :: invalid info
            STOP_UNKNOWN_ERROR_FAILED, // failed
            STOP_SSH_INIT_FAILED,

            UNKNOWN_SUCCESS, // please check the status info
            UNKNOWN_FAILED, // failed

            UNKNOWN_CONNECTION_FAILED, // failed :: connection failed
            UNKNOWN_DISCONNECTED, // failed :: tunneling is running && disconnected
            UNKNOWN_EMPTY_SERVER_INFO, // failed :: tunneling is running && error :: empty server info
            UNKNOWN_EXIT, // failed :: exit
            UNKNOWN_LOGIN_FAILED, // failed :: login failed
            UNKNOWN_SERVER_INFO_FAILED, // failed :: server :: invalid info
            UNKNOWN_UNKNOWN_ERROR_FAILED, // failed

            UNKNOWN_SSH_INIT_FAILED,

            INIT
        }

        #endregion

        #region Static callback function

        /// <summary>
        /// Mirrors the Winsock sockaddr_in6 layout; without a StructLayout attribute a C# struct is
        /// laid out sequentially, giving 2+2+4+16+4 = 28 bytes when marshaled.
        /// </summary>
        private struct SOCKADDR_IN_6
        {
            public UInt16 sin6_family;
            public UInt16 sin6_port;
            public UInt32 sin6_flowinfo;   /* IPv6 flow information */
            public IN_ADDR_6 sin6_addr;		/* IPv6 address */
            public UInt32 sin6_scope_id;   /* Scope ID */
        }
        /// <summary>
        /// The 16 address bytes are marshaled inline because of ByValArray, so the array must be
        /// allocated before the struct is marshaled.
        /// </summary>
        private struct IN_ADDR_6
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] s6_addr;
        }
        /// <summary>
        /// Fills every element with initValue; it is used to make the all-zero start and all-0xFF
        /// end of the IPv6 range.
        /// </summary>
        private void SettingByteArray(ref byte[] bytes, byte initValue)
        {
            for(int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = initValue;
            }
        }

        #endregion
        #region callback

        /// <summary>
        /// Called by the native library for each tunneled connection it logs; it runs on whatever
        /// thread the library uses, not on the UI thread.
        /// </summary>
        public static void CallbackSShServiceLog(ref dordavel_ssh_log_info log_info, ref int context)
		{
            // Either address string may be null when GetAddressFromStruct fails, and in that case
            // the handler is skipped below.
            string processPath = log_info.process_name;
            string forwardAddress = GetAddressFromStruct(log_info.forward_address);
            string remoteAddress = GetAddressFromStruct(log_info.remote_address);

            UtilManager.WriteLog("SshChecker :: CallbackSShServiceLog :: " + log_info.process_name);
            UtilManager.WriteLog("SshCecker :: CallbackSShServiceLog :: forward :: " + forwardAddress);
            UtilManager.WriteLog("SshCecker :: CallbackSShServiceLog :: remote :: " + remoteAddress);

            if (processPath != null && forwardAddress != null && remoteAddress != null)
            {
                // Arguments follow the delegate's order, remote before forward, which is the
                // reverse of the order in which they were converted above.
                __delegateSendLogCallback?.Invoke(processPath, remoteAddress, forwardAddress);
                
            }
            else
            {
                UtilManager.WriteLog("SshCecker :: CallbackSShServiceLog :: failed");
            }

        }

        /// <summary>
        /// Runs on a native library thread whenever the tunnel status changes; the first matching
        /// branch wins, so an exit error is handled the same way whatever its status type.
        /// </summary>
        public static void CallbackSShServiceStatus(ref dordavel_ssh_status_info status_info, ref int context)
		{

            // Uses the shared instance because the native callback is static and carries no object
            // reference.
            SshChecker sshChecker = GetInstance();

            SshChecker.SshServiceStatusCode statusCode = sshChecker.ConvertServiceInfoToStatusCode(status_info);

            UtilManager.WriteLog("SshChecker :: CallbackSShServiceStatus ::  :: " + statusCode.ToString());

            // Only a running status with no error reaches RUN_SUCCESS, which marks the tunnel as
            // up; a later disconnect uses that mark to decide whether to retry.
            if(statusCode == SshChecker.SshServiceStatusCode.RUN_SUCCESS)
            {
                sshChecker.SetServiceStatus(SshChecker.SshServiceStatus.START_TUNNERING_SUCCESS);
            }
            else if(status_info.ssh_error == __dordavel_ssh_error_exit)// error exit check
            {
                // statusCode here is STOP_EXIT or UNKNOWN_EXIT, or INIT when the status type is
                // running, since the running mapping has no exit case.
                sshChecker.SetServiceStatus(SshChecker.SshServiceStatus.EXIT);

                // The logout handler runs on its own thread so the native callback returns without
                // waiting for it.
                Thread thread = new Thread(() =>
                {
                    sshChecker.LogoutCallback(statusCode);
                });

                thread.Start();
            }
            else if (status_info.ssh_status_type == __dordavel_ssh_status_stopped)
            {
                // Reached only for a stopped status whose error is not exit, so statusCode is one
                // of the STOP_ codes other than STOP_EXIT, or INIT.
                switch(statusCode)
                {
                    // A clean stop only updates the recorded step; no handler is called.
                    case SshChecker.SshServiceStatusCode.STOP_SUCCESS:
                        {
                            sshChecker.SetServiceStatus(SshChecker.SshServiceStatus.STOP_TUNNERING_SUCCESS);
                            break;
                        }
                    case SshChecker.SshServiceStatusCode.STOP_UNKNOWN_ERROR_FAILED:
                        {
                            /// dont handle this case
                            break;
                        }
                    default:
                        {
                            // retry tunneling

                            SshChecker.SshServiceStatus serviceStatus = sshChecker.GetServiceStatus();

                            // Retries only when the last recorded step is START_TUNNERING_SUCCESS,
                            // meaning a tunnel that had come up has stopped. After StopTunnering
                            // the step is STOP_TUNNERING, so a requested stop does not retry; for
                            // example STOP_DISCONNECTED after a successful start does.
                            if( serviceStatus == SshChecker.SshServiceStatus.START_TUNNERING_SUCCESS)
                            {
                                // As with logout, the retry handler runs on a separate thread so
                                // the callback can return first.
                                Thread thread = new Thread(() =>
                                {
                                    sshChecker.RetryTunneringCallback();
                                });

                                thread.Start();
                            }

                            break;
                        }
                }
                
            }
            
        }

        #endregion

        #region convert status to status code values        
        /// <summary>
        /// Maps the type and error pair to a code through three independent checks; the type values
        /// are distinct, so at most one switch assigns a value.
        /// </summary>
        private SshChecker.SshServiceStatusCode ConvertServiceInfoToStatusCode(SshChecker.dordavel_ssh_status_info sshStatus)
        {
           
            // Returned unchanged when no switch matches, including the -1 and -1 pair that
            // GetCurrentServiceStatusCode sets after a failed query.
            SshChecker.SshServiceStatusCode status = SshChecker.SshServiceStatusCode.INIT;

            // run
            if (sshStatus.ssh_status_type == __dordavel_ssh_status_running)
            {
                // Only the no-error and unknown-error cases map while running; any other error
                // leaves INIT.
                switch (sshStatus.ssh_error)
                {
                    case __dordavel_ssh_error_no_error:
                        {
                            status = SshChecker.SshServiceStatusCode.RUN_SUCCESS; // success
                            break;
                        }
                    case __dordavel_ssh_error_unknown:
                        {
                            status = SshChecker.SshServiceStatusCode.RUN_UNKNOWN_ERROR_FAILED; // error
                            break;
                        }

                }
            }

            // stop
            if (sshStatus.ssh_status_type == __dordavel_ssh_status_stopped)
			{
                // stop
                switch (sshStatus.ssh_error)
                {

                    // In the stopped group every error constant has a case, so a stopped status
                    // with a listed error never yields INIT.
                    case __dordavel_ssh_error_connection_failed:
                        {
                            status = SshChecker.SshServiceStatusCode.STOP_CONNECTION_FAILED; // connection failed
                            break;
                        }

                    case __dordavel_ssh_error_disconnected:
                        {
                            status = SshChecker.SshServiceStatusCode.STOP_DISCONNECTED; // disconnected
                            break;
                        }

                    case __dordavel_ssh_error_empty_server_info:
                        {
                            status = SshChecker.SshServiceStatusCode.STOP_EMPTY_SERVER_INFO; // empty server info
                            break;
                        }

                    case __dordavel_ssh_error_exit:
                        {
                            status = SshChecker.SshServiceStatusCode.STOP_EXIT; // exit
                            break;
                        }

                    case __dordavel_ssh_error_login_failed:
                        {
                            status = SshChecker.SshServiceStatusCode.STOP_LOGIN_FAILED; // login failed
                            break;
                        }

                    case __dordavel_ssh_error_no_error:
                        {
                            status = SshChecker.SshServiceStatusCode.STOP_SUCCESS; // success
                            break;
                        }

                    case __dordavel_ssh_error_register_server_info_failed:
                        {
                            status = SshChecker.SshServiceStatusCode.STOP_SERVER_INFO_FAILED; // store info failed
                            break;
                        }

                    case __dordavel_ssh_error_unknown:
                        {
                            status = SshChecker.SshServiceStatusCode.STOP_UNKNOWN_ERROR_FAILED; // unknown error
                            break;
                        }
                    case __dordavel_ssh_error_init_failed:
                        {
                            status = SshChecker.SshServiceStatusCode.STOP_SSH_INIT_FAILED; // init failed
                            break;
                        }
                }

			}

            // Covers the same errors as the stopped group with UNKNOWN_ codes.
            if (sshStatus.ssh_status_type == __dordavel_ssh_status_unknown)
			{
                // unknown
                switch (sshStatus.ssh_error)
                {
                    case __dordavel_ssh_error_connection_failed:
                        {
                            status = SshChecker.SshServiceStatusCode.UNKNOWN_CONNECTION_FAILED; // connection failed
                            break;
                        }
                    case __dordavel_ssh_error_disconnected:
                        {
                            status = SshChecker.SshServiceStatusCode.UNKNOWN_DISCONNECTED; // disconnected
                            break;
                        }
                    case __dordavel_ssh_error_empty_server_info:
                        {
                            status = SshChecker.SshServiceStatusCode.UNKNOWN_EMPTY_SERVER_INFO; // empty server info
                            break;
                        }
                    case __dordavel_ssh_error_exit:
                        {
                            status = SshChecker.SshServiceStatusCode.UNKNOWN_EXIT; // exit
                            break;
                        }
                    case __dordavel_ssh_error_login_failed:
                        {
                            status = SshChecker.SshServiceStatusCode.UNKNOWN_LOGIN_FAILED; // login failed
                            break;
                        }
                    case __dordavel_ssh_error_no_error:
                        {
                            status = SshChecker.SshServiceStatusCode.UNKNOWN_SUCCESS; // success
                            break;
                        }
                    case __dordavel_ssh_error_register_server_info_failed:
                        {
                            status = SshChecker.SshServiceStatusCode.UNKNOWN_SERVER_INFO_FAILED; // store info failed
                            break;
                        }
                    case __dordavel_ssh_error_unknown:
                        {
                            status = SshChecker.SshServiceStatusCode.UNKNOWN_UNKNOWN_ERROR_FAILED; // unknown error
                            break;
                        }
                    case __dordavel_ssh_error_init_failed:
                        {
                            status = SshChecker.SshServiceStatusCode.UNKNOWN_SSH_INIT_FAILED; // init failed
                            break;
                        }

                }
            }

            return status;
        }
        #endregion

        #region public method
        /// <summary>
        /// Creates the instance on first use without locking; later calls return the same object.
        /// </summary>
        public static SshChecker GetInstance()
        {
            if (__sshChecker == null)
            {
                __sshChecker = new SshChecker();
            }

            return __sshChecker;

        }

        /// <summary>
        /// Private so that GetInstance is the only way to obtain the object; the two delegate
        /// wrappers are built once here and reused by RegisterServer.
        /// </summary>
        private SshChecker()
        {
            _sshStatusCallback = new DelegateCallbackStatus(CallbackSShServiceStatus);
            _sshLogCallback = new DelegateCallbackLog(CallbackSShServiceLog);
            
        }

        public SshChecker.SshServiceStatus GetServiceStatus()
        {
            return _serviceStatus;
        }

        public void SetServiceStatus(SshChecker.SshServiceStatus status)
        {
            _serviceStatus = status;
        }

        public void SetDelegateRetryTunneringCallback(DelegateRetryTunneringCallback retryCallback)
        {
            _delegateRetryTunneringCallback = retryCallback;
        }

        /// <summary>
        /// Public and called from the worker thread started by the status callback; it does nothing
        /// when no handler has been set.
        /// </summary>
        public void RetryTunneringCallback()
        {
            _delegateRetryTunneringCallback?.Invoke();
        }

        public void SetDelegateLogoutCallback(DelegateLogoutCallback logoutCallback )
        {
            _delegateLogoutCallback = logoutCallback;
        }

        public static void SetDelegateSendLogCallback(DelegateSendLogCallback sendLogCallback)
        {
            __delegateSendLogCallback = sendLogCallback;
        }

        /// <summary>
        /// Called on the worker thread started for an exit error; it does nothing when no handler
        /// has been set.
        /// </summary>
        private void LogoutCallback(SshChecker.SshServiceStatusCode code)
        {
            _delegateLogoutCallback?.Invoke(code);
        }


        #endregion

        #region Struct address to string
        /// <summary>
        /// Converts the native socket address to text in two calls and returns null on any failure,
        /// which makes CallbackSShServiceLog skip its handler.
        /// </summary>
        private static string GetAddressFromStruct(dordavel_network_sock_addr addr)
        {
            // A size of 0 makes the first call a length query: the empty builder cannot hold the
            // text, and the library writes the needed length back into size.
            UInt32 size = 0;
            string addressString = null;

            // 1st get the bytes_required

            StringBuilder stringBuilder = new StringBuilder("" ,(int)size);

            UInt32 result = dordavel_ssh_convert_sock_addr_to_string(stringBuilder, ref size, ref addr);

            // 122 is the result the code treats as the needed length having been written to size,
            // as the comment says; any other first result, including 0, returns null.
            if ( result == 122 )// get bytes required
			{
                // Sized with the length returned by the query so the second call can write the
                // whole string.
                stringBuilder = new StringBuilder("", (int)size);

                result = dordavel_ssh_convert_sock_addr_to_string(stringBuilder, ref size, ref addr);

                // A nonzero second result leaves addressString null.
                if (result == 0)
				{
                    addressString = stringBuilder.ToString();
                }
			}

            return addressString;

        }
        #endregion

        #region ssh service status info

        /// <summary>
        /// Queries the current status directly rather than waiting for a callback; the result goes
        /// through the same mapping as the callback.
        /// </summary>
        public SshChecker.SshServiceStatusCode GetCurrentServiceStatusCode()
        {
            SshChecker.dordavel_ssh_status_info sshStatus = new dordavel_ssh_status_info();

            UInt32 result = dordavel_ssh_get_status_info(ref sshStatus);

            // On a failed query both fields are set to -1, which matches no case in the mapping,
            // so the method returns INIT.
            if (result != 0)
			{
                //가져오기 실패 
                sshStatus.ssh_error = -1;
                sshStatus.ssh_status_type = -1;
			}

            return ConvertServiceInfoToStatusCode(sshStatus);
        }

        #endregion

        #region register server
        /// <summary>
        /// Sets up the callback channel, registers both callbacks, and then registers the server.
        /// Each callback step runs only when the previous one returned 0, but the server
        /// registration runs regardless and its result alone is returned; for example, an
        /// initialize failure of 5 followed by a successful register returns 0.
        /// </summary>
        public int RegisterServer(string host, string userName, string userPassword, ushort port)
        {
            

            _serviceStatus = SshChecker.SshServiceStatus.REGISTER;

			// Initializes the native callback machinery that the two registrations below depend
			// on; UnregisterServer finalizes it.
			UInt32 result = dordavel_ssh_callback_initialize();

            UtilManager.WriteLog("SshChecker :: RegisterServer :: dordavel_api_initialize_ssh_callback :: " + result.ToString());

            if ( result == 0 ) 
			{
                //close notification
                int context = 0;
                // context is a local variable passed by reference; the status callback receives a
                // context argument but does not read it.
                result = dordavel_ssh_status_callback_register(_sshStatusCallback, ref context);

                UtilManager.WriteLog("SshChecker :: RegisterServer :: dordavel_api_register_ssh_status_notification_callback :: " + result.ToString());
            }

            if (result == 0)
            {
                int context = 0;
                result = dordavel_ssh_log_callback_register(_sshLogCallback, ref context);

                UtilManager.WriteLog("SshChecker :: RegisterServer :: dordavel_api_register_ssh_tunneling_write_log_callback :: " + result.ToString());
            }
            

            // Fixed session settings: a keep-alive every 60 seconds with up to 3 attempts, a
            // 1-second connection timeout, and a 60-second packet read timeout.
            dordavel_ssh_server_info serverInfo = new dordavel_ssh_server_info()
            {
                host_name = host,
                port = port,
                user_name = userName,
                user_password = userPassword,
                alive_interval_sec = 60,
                alive_count_max = 3,
                ssh_server_connection_timeout_sec = 1,
                ssh_packet_read_timeout_sec = 60,
            };


            // Overwrites the callback registration result, so those failures are visible only in
            // the log.
            result = dordavel_ssh_server_register(ref serverInfo);

            if (result != 0)
            {
                UtilManager.WriteLog("SshChecker :: RegisterServer :: dordavel_api_register_server :: code " + result.ToString());
            }

            return (int)result;


        }

        
        /// <summary>
        /// Clears the identity files registered so far; it is typically called before
        /// AddIdentityFileInfo to start from an empty list.
        /// </summary>
        public int ClearIdentityFileInfo()
        {
            _serviceStatus = SshChecker.SshServiceStatus.CLEAR_FILE_INFO;

            UInt32 result = dordavel_ssh_clear_identity_file_info();

            if(result != 0)
            {
                UtilManager.WriteLog("SshChecker :: RegisterServer :: dordavel_api_clear_identity_file_info :: code " + result.ToString());
            }

            return (int)result;
        }

        /// <summary>
        /// Registers one key file with an empty certificate path; the path must fit the
        /// 260-character field or it is cut.
        /// </summary>
        public int AddIdentityFileInfo(string sshFilePath)
        {
            _serviceStatus = SshChecker.SshServiceStatus.ADD_FILE_INFO;
            dordavel_ssh_identity_file_info identityFileInfo = new dordavel_ssh_identity_file_info()
            {
                identity_file_path = sshFilePath,
                certificate_file_path = ""
            };

            UInt32 result = dordavel_ssh_add_identity_file_info(ref identityFileInfo);

            if (result != 0)
            {
                UtilManager.WriteLog("SshChecker :: RegisterServer :: dordavel_api_add_identity_file_info :: code " + result.ToString());
            }

            return (int)result;


            
        }

        #endregion

        #region unregister server
        /// <summary>
        /// Unregisters the server and then finalizes the callbacks; the unregister result is only
        /// logged, and the method returns the finalize result.
        /// </summary>
        public int UnregisterServer()
        {
            _serviceStatus = SshChecker.SshServiceStatus.UNREGISTER;

            UInt32 result = dordavel_ssh_server_unregister();

            UtilManager.WriteLog("SshChecker :: UnregisterServer :: UnregisterServer :: code " + result.ToString());

            result = dordavel_ssh_callback_finalize();

            UtilManager.WriteLog("SshChecker :: UnregisterServer :: dordavel_api_finalize_ssh_callback :: code " + result.ToString());

            return (int)result;

        }
        #endregion

        #region start end tunnering
        /// <summary>
        /// Marks the step as START_TUNNERING before the call; the status callback later changes it
        /// to START_TUNNERING_SUCCESS once a running status with no error arrives.
        /// </summary>
        public int StartTunnering()
        {
            _serviceStatus = SshChecker.SshServiceStatus.START_TUNNERING;

            UInt32 result = dordavel_ssh_start();

            if(result != 0)
            {
                UtilManager.WriteLog("SshChecker :: StartTunnering :: dordavel_api_start_ssh :: code " + result.ToString());
            }

            return (int)result;

        }

        /// <summary>
        /// Setting STOP_TUNNERING first keeps the status callback from treating the resulting
        /// stopped notification as a dropped tunnel to retry.
        /// </summary>
        public int StopTunnering()
        {
            _serviceStatus = SshChecker.SshServiceStatus.STOP_TUNNERING;

            UInt32 result = dordavel_ssh_stop();
            if(result != 0)
            {
                UtilManager.WriteLog("SshChecker :: EndTunnering :: dordavel_api_stop_ssh :: code " + result.ToString());
            }

            return (int)result;

        }
        #endregion

        #region local forward
        /// <summary>
        /// Adds one TCP forward rule that sends every address in the IPv4 or IPv6 range on hookPort
        /// to forwardIp on the same port. Because hookPort is Int16, ports above 32767 are passed
        /// as negative values that have the same bit pattern.
        /// </summary>
        public int InsertForwardInformation(string forwardIp, Int16 hookPort, bool isIpv6 = false)
        {
            _serviceStatus = SshChecker.SshServiceStatus.INSERT_FORWARD;

            // setting 
            SshChecker.dordavel_api_network_proxy_info proxyInfo = new SshChecker.dordavel_api_network_proxy_info();

            // Either branch fills the same proxyInfo; the IPv6 branch changes only the target
            // range, and the forwarder is still built as IPv4.
            if (isIpv6 == true)
            {
                SetForwardInfomationIPV6(forwardIp, hookPort, ref proxyInfo);
            }
            else
            {
                SetForwardInfomation(forwardIp, hookPort, ref proxyInfo);
            }
            

            // A nonzero result is logged with the port; a zero result is logged as success.
            UInt32 result = dordavel_ssh_add_local_forward_info(ref proxyInfo);
            if(result != 0)
            {

                UtilManager.WriteLog("SshChecker :: InsertForwardInformation :: dordavel_api_add_local_forward_info :: (port : " 
                    + hookPort.ToString() + ") code :" + result.ToString());

            }
            else
            {
                UtilManager.WriteLog("SshChecker :: InsertForwardInformation :: success :: (port : " + hookPort.ToString() + ") code :" + result.ToString());
            }

            return (int)result;


        }

        /// <summary>
        /// Removes every forward rule at once; the imported single-rule removal is not called in
        /// this class.
        /// </summary>
        public int RemoveAllForwardInformation()
        {
            _serviceStatus = SshChecker.SshServiceStatus.REMOVE_FORWARD;
            UInt32 result = dordavel_ssh_clear_local_forward_info();

            if (result !=0)
            {

                UtilManager.WriteLog("SshChecker :: RemoveAllForwardInformation :: dordavel_api_clear_local_forward_info :: code " + result.ToString());
            }

            return (int)result;

        }
        #endregion 

        #region tunneling status
        /// <summary>
        /// The native function writes the status into the caller's variable; the return value is
        /// only the call's result code.
        /// </summary>
        public int GetProcessStatusInfo(ref UInt32 status)
        {
            // The timeout is in milliseconds, so 10000 is ten seconds.
            UInt32 timeOut = 10000; // 10 sec
            UInt32 ret = dordavel_get_process_status_info(ref status, timeOut);

            if (ret != 0)
            {
                UtilManager.WriteLog("SshChecker :: GetProcessStatusInfo :: dordavel_get_process_status_info :: code " + ret.ToString());
            }

            return (int)ret;

        }
        #endregion

        #region Common

        #region SetForwardInfomation
        /// <summary>
        /// Builds three IPv4 socket addresses (range start, range end and forwarder), each with
        /// hookPort, and copies their marshaled bytes into the fixed 128-byte buffers of proxyInfo.
        /// </summary>
        private void SetForwardInfomation(string forwarderIp, Int16 hookPort, ref SshChecker.dordavel_api_network_proxy_info proxyInfo)
        {

            // IPv4 start

            SshChecker.SOCKADDR_IN startIPV4 = new SshChecker.SOCKADDR_IN();
            // sin_zero is a ByValArray of 8 and must be allocated before marshaling.
            startIPV4.sin_zero = new char[8];
            // 2 is the Winsock AF_INET family value.
            startIPV4.sin_family = 2;
            startIPV4.sin_addr.S_un.S_addr = (uint)MakeIpAdressToLong("0.0.0.0");
            // HostToNetworkOrder on an Int16 swaps the bytes on a little-endian machine; port 8080
            // (0x1F90) is stored as 0x901F, which lies in memory as 1F 90, the big-endian order
            // sockaddr expects.
            startIPV4.sin_port = (ushort)IPAddress.HostToNetworkOrder(hookPort);
            Array.Clear(startIPV4.sin_zero, 0, 8);

            // IPv4 end
            SshChecker.SOCKADDR_IN endIPV4 = new SshChecker.SOCKADDR_IN();
            endIPV4.sin_zero = new char[8];
            endIPV4.sin_family = 2;
            endIPV4.sin_addr.S_un.S_addr = (uint)MakeIpAdressToLong("255.255.255.255");
            endIPV4.sin_port = (ushort)IPAddress.HostToNetworkOrder(hookPort);
            Array.Clear(endIPV4.sin_zero, 0, 8);

            // forwarder
            SshChecker.SOCKADDR_IN forwarderIPV4 = new SshChecker.SOCKADDR_IN();
            forwarderIPV4.sin_zero = new char[8];
            forwarderIPV4.sin_family = 2;
            forwarderIPV4.sin_addr.S_un.S_addr = (uint)MakeIpAdressToLong(forwarderIp);
            forwarderIPV4.sin_port = (ushort)IPAddress.HostToNetworkOrder(hookPort);
            Array.Clear(forwarderIPV4.sin_zero, 0, 8);


            // proxy info

            proxyInfo.local_redirect_pid = GetCurrentProcessId();
            // All rules built here are TCP and point to this process as the redirect target.
            proxyInfo.protocol = __dordavel_network_internet_protocol_tcp;
            // Selects the range member of the address union, so the library reads from and to
            // rather than single.
            proxyInfo.proxy_target.type = __dordavel_network_sock_addr_range;

            // Each buffer is created at 128 bytes and the marshaled struct is copied to its start,
            // leaving the rest zero; Array.Copy throws if the struct is longer than 128 bytes.
            byte[] startBytesIPV4 = StructToByte(startIPV4);
            proxyInfo.proxy_target.address.range.from.bytes = new byte[128];
            Array.Copy(startBytesIPV4, proxyInfo.proxy_target.address.range.from.bytes, startBytesIPV4.Length);

            byte[] endBytesIPV4 = StructToByte(endIPV4);
            proxyInfo.proxy_target.address.range.to.bytes = new byte[128];
            Array.Copy(endBytesIPV4, proxyInfo.proxy_target.address.range.to.bytes, endBytesIPV4.Length);

            byte[] forwardBytesIPV4 = StructToByte(forwarderIPV4);
            proxyInfo.proxy_addr.bytes = new byte[128];
            Array.Copy(forwardBytesIPV4, proxyInfo.proxy_addr.bytes, forwardBytesIPV4.Length);


        }

        /// <summary>
        /// Same as SetForwardInfomation but with an IPv6 target range from :: to all-0xFF; flow
        /// info and scope ID stay 0.
        /// </summary>
        private void SetForwardInfomationIPV6(string forwarderIp, Int16 hookPort, ref SshChecker.dordavel_api_network_proxy_info proxyInfo)
        {

            // IPv6 start
            SshChecker.SOCKADDR_IN_6 startIPV6 = new SshChecker.SOCKADDR_IN_6();
            // 23 is the Windows value of AF_INET6.
            startIPV6.sin6_family = 23;
            startIPV6.sin6_addr = new SshChecker.IN_ADDR_6();
            startIPV6.sin6_addr.s6_addr = new byte[16];
            SettingByteArray(ref startIPV6.sin6_addr.s6_addr, 0x00);
            startIPV6.sin6_port = (ushort)IPAddress.HostToNetworkOrder(hookPort);

            // IPv6 end
            SshChecker.SOCKADDR_IN_6 endIPV6 = new SshChecker.SOCKADDR_IN_6();
            endIPV6.sin6_family = 23;
            endIPV6.sin6_addr = new SshChecker.IN_ADDR_6();
            endIPV6.sin6_addr.s6_addr = new byte[16];
            // Setting all 16 bytes to 0xFF makes the end of the range the highest IPv6 address.
            SettingByteArray(ref endIPV6.sin6_addr.s6_addr, 0xFF);
            endIPV6.sin6_port = (ushort)IPAddress.HostToNetworkOrder(hookPort);

            // forwarder
            SshChecker.SOCKADDR_IN forwarderIPV4 = new SshChecker.SOCKADDR_IN();
            // The forwarder is an IPv4 sockaddr here too, so forwarderIp must be a dotted IPv4
            // string even when the range is IPv6.
            forwarderIPV4.sin_zero = new char[8];
            forwarderIPV4.sin_family = 2;
            forwarderIPV4.sin_addr.S_un.S_addr = (uint)MakeIpAdressToLong(forwarderIp);
            forwarderIPV4.sin_port = (ushort)IPAddress.HostToNetworkOrder(hookPort);
            Array.Clear(forwarderIPV4.sin_zero, 0, 8);


            // proxy info

            proxyInfo.local_redirect_pid = GetCurrentProcessId();
            proxyInfo.protocol = __dordavel_network_internet_protocol_tcp;
            proxyInfo.proxy_target.type = __dordavel_network_sock_addr_range;

            // The 28-byte sockaddr_in6 fits within the 128-byte field, and the remaining bytes
            // stay zero.
            byte[] startBytesIPV6 = StructToByte(startIPV6);
            proxyInfo.proxy_target.address.range.from.bytes = new byte[128];
            Array.Copy(startBytesIPV6, proxyInfo.proxy_target.address.range.from.bytes, startBytesIPV6.Length);

            byte[] endBytesIPV6 = StructToByte(endIPV6);
            proxyInfo.proxy_target.address.range.to.bytes = new byte[128];
            Array.Copy(endBytesIPV6, proxyInfo.proxy_target.address.range.to.bytes, endBytesIPV6.Length);

            byte[] forwardBytesIPV4 = StructToByte(forwarderIPV4);
            proxyInfo.proxy_addr.bytes = new byte[128];
            Array.Copy(forwardBytesIPV4, proxyInfo.proxy_addr.bytes, forwardBytesIPV4.Length);


        }
        #endregion

        #region setting struct

        /// <summary>
        /// convert a struct to its marshaled byte array
        /// </summary>
        private byte[] StructToByte(object userObj)
        {
            // Uses the struct's marshaled size, not its managed size, so ByValArray and explicit
            // offsets decide the byte count.
            int nSize = Marshal.SizeOf(userObj);
            byte[] arrBytes = new byte[nSize];
            IntPtr ptr = Marshal.AllocHGlobal(nSize);
            // The struct is marshaled into unmanaged memory and copied back into the array, and
            // the buffer is then freed.
            Marshal.StructureToPtr(userObj, ptr, true);
            Marshal.Copy(ptr, arrBytes, 0, nSize);
            Marshal.FreeHGlobal(ptr);

            return arrBytes;
        }

        /// <summary>
        /// Packs a dotted IPv4 string so that the first octet lands in the lowest byte, which gives
        /// network byte order when the value is stored as a little-endian uint. Fewer than four
        /// parts throws IndexOutOfRangeException, and non-numeric parts throw FormatException.
        /// </summary>
        private long MakeIpAdressToLong(string ip)
        {
            string[] ipAddressArray = ip.Split('.');
            long ret = 16777216 * Convert.ToInt32(ipAddressArray[3]) + 65536 * Convert.ToInt32(ipAddressArray[2]) + 256 * Convert.ToInt32(ipAddressArray[1]) + Convert.ToInt32(ipAddressArray[0]);

            return ret;
        }

        #endregion

        #endregion

        #region struct define
        /// <summary>
        /// One forward rule as passed to the native add and remove functions: redirect process ID,
        /// protocol, forwarder address, and target address or range.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct dordavel_api_network_proxy_info
        {
            [MarshalAs(UnmanagedType.U4, SizeConst = 4)]
            public UInt32 local_redirect_pid;

            [MarshalAs(UnmanagedType.U1, SizeConst = 1)]
            public byte protocol;

            [MarshalAs(UnmanagedType.Struct, SizeConst = 256)]
            public dordavel_network_sock_addr proxy_addr;

            [MarshalAs(UnmanagedType.Struct, SizeConst = 256)]
            public dordavel_network_sock_addr_info proxy_target;
        }

        /// <summary>
        /// type chooses whether address is read as a single address or a range.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct dordavel_network_sock_addr_info
        {
            [MarshalAs(UnmanagedType.I4, SizeConst = 4)]
            public Int32 type;
            [MarshalAs(UnmanagedType.Struct, SizeConst = 512)]
            public dordavel_api_network_address address;
        }
        /// <summary>
        /// A union in which single and range both start at offset 0, so single overlays the from
        /// part of range.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct dordavel_api_network_address
        {
            [MarshalAs(UnmanagedType.Struct, SizeConst = 256)]
            [FieldOffset(0)]
            public dordavel_network_sock_addr single;

            [MarshalAs(UnmanagedType.Struct, SizeConst = 512)]
            [FieldOffset(0)]
            public dordavel_network_sock_addr_range range;
        }
        /// <summary>
        /// Two 128-byte sockaddr buffers, written by the forward builders with the same port and
        /// the lowest and highest addresses.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct dordavel_network_sock_addr_range
        {
            [MarshalAs(UnmanagedType.Struct, SizeConst = 256)]
            public dordavel_network_sock_addr from;
            [MarshalAs(UnmanagedType.Struct, SizeConst = 256)]
            public dordavel_network_sock_addr to;
        }

        /// <summary>
        /// A 128-byte opaque buffer holding a marshaled sockaddr; the builders allocate it at
        /// exactly 128 bytes, and GetAddressFromStruct passes it back to the native library to
        /// format.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct dordavel_network_sock_addr
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] bytes;
        }

        /// <summary>
        /// Server registration block; the string fields are fixed-length inline buffers sized by
        /// the constants above.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct dordavel_ssh_server_info
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = __dordavel_max_host_name)]
            public string host_name;

            [MarshalAs(UnmanagedType.U2, SizeConst = 2)]
            public ushort port;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = __dordavel_max_user_name)]
            public string user_name;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = __dordavel_max_user_password)]
            public string user_password;

            [MarshalAs(UnmanagedType.U4, SizeConst = 4)]
            public UInt32 alive_interval_sec;

            [MarshalAs(UnmanagedType.U4, SizeConst = 4)]
            public UInt32 alive_count_max;

            [MarshalAs(UnmanagedType.U4, SizeConst = 4)]
            public UInt32 ssh_server_connection_timeout_sec;

            [MarshalAs(UnmanagedType.U4, SizeConst = 4)]
            public UInt32 ssh_packet_read_timeout_sec;
        }
        /// <summary>
        /// Has no StructLayout attribute, so it uses the default sequential layout with two
        /// 260-character path buffers.
        /// </summary>
        private struct dordavel_ssh_identity_file_info
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = __dordavel_max_win32_path)]
            public string identity_file_path;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = __dordavel_max_win32_path)]
            public string certificate_file_path;
        }

        /// <summary>
        /// Filled by the native library for each log callback; the two addresses are converted
        /// through GetAddressFromStruct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct dordavel_ssh_log_info
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = __dordavel_max_win32_path)]
            public string process_name;

            [MarshalAs(UnmanagedType.Struct, SizeConst = 256)]
            public dordavel_network_sock_addr remote_address;

            [MarshalAs(UnmanagedType.Struct, SizeConst = 256)]
            public dordavel_network_sock_addr forward_address;

        };

		/// <summary>
		/// Both fields are compared with the status-type and error constants declared at the top of
		/// the class.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct dordavel_ssh_status_info
        {
            [MarshalAs(UnmanagedType.I4, SizeConst = 4)]
            public Int32 ssh_status_type;

            [MarshalAs(UnmanagedType.I4, SizeConst = 4)]
            public Int32 ssh_error;
        }
        [StructLayout(LayoutKind.Sequential)]
        private struct SOCKADDR
        {
            public ushort sa_family;           // address family

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]//14바이트 = 주소를 나타내는 c언어에서 문자열의 길이(=char)
            public char[] sa_data;
        }

        /// <summary>
        /// Explicit offsets place family at 0, port at 2 and the address at 4, which are the
        /// offsets the IPv4 builders fill.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct SOCKADDR_IN
        {
            [FieldOffset(0)]
            public Int16 sin_family;

            [FieldOffset(2)]
            public ushort sin_port;

            [FieldOffset(4)]
            public IN_ADDR sin_addr;

            [FieldOffset(4 + 116)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] sin_zero;
        }
        /// <summary>
        /// Wraps the union so that the address is written through S_un.S_addr.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct IN_ADDR
        {
            [FieldOffset(0)]
            public _S_un S_un;
        }
        /// <summary>
        /// All three views share offset 0; the builders write only the 32-bit S_addr view.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct _S_un
        {
            [FieldOffset(0)]
            public _S_un_b S_un_b;

            [FieldOffset(0)]
            public _S_un_w S_un_w;

            [FieldOffset(0)]
            public uint S_addr;
        }
        /// <summary>
        /// Byte view of the IPv4 address overlaying S_addr; it is not written in this class.
        /// </summary>
        struct _S_un_b
        {
            public byte s_b1;
            public byte s_b2;
            public byte s_b3;
            public byte s_b4;
        }
        struct _S_un_w
        {
            public byte s_w1;
            public byte s_w2;
        }
        #endregion
    }
}
