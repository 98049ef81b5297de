/*
 * Process entry point: registers one MyNewService instance with the service control manager and
 * logs each stage. Any exception is caught so it is recorded rather than ending the process
 * unlogged.
 */
using System;
using System.ServiceProcess;

namespace MyNewService
{
    static class Program
    {
        static void Main()
        {
            Log.LogInfo("=========================【Main】:【START】=========================");

            try
            {
                Log.LogInfo("=========================【Main】:1=========================");
                // The main entry point for the process
                Log.LogInfo("=========================【Main】:2=========================");
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[]
                {
                new MyNewService()
                };
                Log.LogInfo("=========================【Main】:3=========================");
                // This blocks until every service in the array has stopped, and only then is the
                // next log line written.
                ServiceBase.Run(ServicesToRun);
                Log.LogInfo("=========================【Main】:4=========================");
            }
            catch (Exception e)
            {
                Log.LogInfo("[Main Exception_]:" + e.ToString());
            }
            Log.LogInfo("=========================【Main】:【END】=========================");
        }
    }
}
