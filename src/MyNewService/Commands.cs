/*
 * Runs shell commands through cmd.exe and returns their captured standard output. SetServiceStart
 * checks both arguments and then builds an "sc config" command. The public Execute logs the
 * command and applies a ten-second limit. The private Execute starts the process, waits, reads the
 * output and closes the process in every path. Failures and timeouts yield an empty string rather
 * than an exception.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace MyNewService
{
    class Commands
    {
        /// <summary>
        /// These are values for sc's "start=" option, and each one passes the argument check in
        /// SetServiceStart.
        /// </summary>
        public static string START_TYPE_DEMAND_ = "demand";
        // 设置windows自动启动
        public static string START_TYPE_AUTO_ = "auto";
        public static string START_TYPE_DISABLED_ = "disabled";

        public void SetServiceStart(String serviceName, String startType)
        {
            // Both values are pasted into a command line, so anything outside letters, digits,
            // underscore, dot and hyphen is rejected and nothing runs. For example, an empty name
            // or "svc&del" is rejected.
            if (!IsSafeArgument(serviceName) || !IsSafeArgument(startType))
            {
                Log.LogInfo("[command]:invalid argument");
                return;
            }
            Execute("sc config " + serviceName + " start= " + startType);
        }

        private static bool IsSafeArgument(String argument)
        {
            return !String.IsNullOrEmpty(argument) && Regex.IsMatch(argument, "^[A-Za-z0-9_.-]+$");
        }

        public String Execute(String dosCommand)
        {
            Log.LogInfo("[command]:" + dosCommand);

            // Ten seconds is the wait limit here; the private overload treats zero as waiting
            // without limit.
            return Execute(dosCommand, 10);
        }

        private String Execute(String command, int seconds)
        {
            String result = "";
            if (command != null && !command.Equals(""))
            {
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = "cmd.exe";
                startInfo.Arguments = "/C " + command;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardInput = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.CreateNoWindow = true;
                process.StartInfo = startInfo;

                try
                {
                    if (process.Start())
                    {
                        // Zero waits without limit. Otherwise, a process still running after
                        // seconds*1000 ms (10000 for the public overload) leaves result empty and
                        // its output unread.
                        if (seconds == 0)
                        {
                            process.WaitForExit();
                        }
                        else if (!process.WaitForExit(seconds * 1000))
                        {
                            // 超时不再等待输出
                            return result;
                        }
                        result = process.StandardOutput.ReadToEnd();
                    }
                }
                catch (Exception e)
                {
                    Log.LogInfo("[command Exception_]:" + e.ToString());
                }
                finally
                {
                    if (process != null)
                    {
                        process.Close();
                    }
                }
            }
            return result;
        }
    }
}
