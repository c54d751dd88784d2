/*
 * Watches a process by name and restarts it from a path stored in the registry when it has stopped
 * while a user is logged in. RunProcess checks once per second and keeps going while the IsRun
 * registry flag is true. Both IsRun and IsLogin are written by LocalManager.SetIsLogin, so logging
 * in or out switches relaunching on or off.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace MailBiz.Manager.Util
{
    class ProcessChecker
    {
        private static readonly string REGISTRY_IS_LOGIN = "IsLogin";
        private static readonly string REGISTRY_IS_RUN = "IsRun";
        private static readonly string REGISTRY_AGENT_EXECUTE_PATH = "AgentExecutePath";
        private static readonly string REGISTRY_CHECKER_EXECUTE_PATH = "CheckerExecutePath";

        /// <summary>
        /// The check runs before IsRun is first read, so at least one check happens even when IsRun
        /// is already false. The loop blocks the calling thread until IsRun becomes false.
        /// </summary>
        public void RunProcess(string processName, string processKey, bool isAgent)
        {
            bool isRun = true;

            while (isRun)
            {
                CheckProcess(processName, processKey, isAgent);
                Thread.Sleep(1000);

                isRun = UtilManager.GetBooleanRegistry(processKey, REGISTRY_IS_RUN);
            }
        }

        private void CheckProcess(string processName, string processKey, bool isAgent)
        {
            bool isProcessAlive = UtilManager.IsProcessRunning(processName);
            bool isLogin = UtilManager.GetBooleanRegistry(processKey, REGISTRY_IS_LOGIN);

            // 2021.03.24 : 1.0.0.0 추가
            // 로그인을 하지 않은 상태에서 프로세스가 종료되면 MailBizChecker 에 의해 다시 실행되는 문제가 있어서 코드추가
            // MailBizChecker와 MailBiz 공통
            if (!isProcessAlive & isLogin)
            {
                // The agent path is the one LocalManager records at start-up; the other mode reads
                // CheckerExecutePath instead.
                string executePath = UtilManager.GetStringRegistry(processKey, isAgent ? REGISTRY_AGENT_EXECUTE_PATH : REGISTRY_CHECKER_EXECUTE_PATH);

                if (executePath != null && File.Exists(executePath))
                {
                    UtilManager.WriteLog("MailBizAgentChecker :: RunProcess :: Execute :: start ");

                    try
                    {
                        // Disposing the Process object releases only its handle; the started
                        // program keeps running.
                        using (Process process = new Process())
                        {
                            process.StartInfo.FileName = executePath;
                            process.StartInfo.CreateNoWindow = true;
                            process.Start();
                        }
                    }
                    catch (Exception e)
                    {
                        UtilManager.WriteLog("MailBizAgentChecker :: RunProcess :: Execute :: Exception :: " + e.Message);
                    }
                }
                else
                {
                    UtilManager.WriteLog("MailBizAgentChecker :: RunProcess :: Execute :: Failed");
                }
            }
        }
    }
}
