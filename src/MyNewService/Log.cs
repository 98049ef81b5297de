/*
 * Appends timestamped lines to log.txt in the application's base directory, with one lock
 * serializing all writers.
 */
using System;
using System.IO;

namespace MyNewService
{
    static class Log
    {
        private static readonly object lock_ = new object();

        // 监听线程和服务线程都会写日志
        public static void LogInfo(string message)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");
            lock (lock_)
            {
                // The file is opened and closed on each call, so every line is on disk at once;
                // times are local with one-second resolution.
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
        }
    }
}
