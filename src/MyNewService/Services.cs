/*
 * Ensures that a named Windows service is set to start automatically and is running; Singleton
 * fixes that service to "Winmgmt". The controller found by ServiceIsExisted is cached in service_
 * and reused by later methods. CheckServiceState sets the start type through Commands and starts
 * or resumes the service if needed. If the start fails, it stops and restarts WMI.
 */
using System;
using System.ServiceProcess;

namespace MyNewService
{
    class Services
    {

        // Constructor
        public Services(string serviceName)
        {
            serviceName_ = serviceName;
        }

        // Methods ===============================

        private bool ServiceIsExisted()
        {
            // Once found, the cached controller is returned without enumerating again, so later
            // calls share the same ServiceController instance.
            if (service_ != null)
            {
                return true;
            }

            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController service in services)
            {
                // The match ignores case, so "winmgmt" and "Winmgmt" both find the service.
                if (service.ServiceName.ToLower().Equals(serviceName_.ToLower()))
                {
                    service_ = service;
                    return true;
                }
            }

            Log.LogInfo("不存在此服务");
            return false;
        }

        private String serviceName_;
        private ServiceController service_;

        private static Services singleton;
        /// <summary>
        /// Creates the instance lazily on the first call and runs CheckServiceState then; later
        /// calls return it without checking again.
        /// </summary>
        public static Services Singleton()
        {
            if (singleton == null)
            {
                singleton = new Services("Winmgmt");
                singleton.CheckServiceState();
            }

            return singleton;
        }

        public void CheckServiceState()
        {
            Log.LogInfo("=========================【Services】【START】=========================");
            Log.LogInfo("[serviceName_]:" + serviceName_);

            try
            {
                if (this.ServiceIsExisted())
                {
                    // The start type is changed before the status check, so it is applied whether
                    // or not the service was already running.
                    this.SetServiceStartAuto();
                    if (this.service_.Status == ServiceControllerStatus.Running)
                    {
                        Log.LogInfo("服务已经启动");
                    }
                    else
                    {
                        Log.LogInfo("服务没启动");
                        try
                        {
                            // A failed start or resume is logged and answered with RebuildWMI,
                            // while errors outside this block are only logged.
                            this.StartService();
                        }
                        catch (Exception ex)
                        {
                            Log.LogInfo("[Exception]:" + ex.ToString());
                            this.RebuildWMI();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogInfo("[Exception_]:" + ex.ToString());
            }
            Log.LogInfo("=========================【Services】【END】=========================");
        }

        private void StartService()
        {
            if (this.ServiceIsExisted())
            {
                Log.LogInfo("service_.Status:" + service_.Status);
                // 如果只是处理暂停，用Continue()则无参数
                if (service_.Status == ServiceControllerStatus.Stopped)
                {
                    Log.LogInfo("服务启动......");
                    service_.Start();
                    Log.LogInfo("服务已经启动......");
                }
                else if (service_.Status == ServiceControllerStatus.Paused)
                {
                    Log.LogInfo("服务恢复......");
                    service_.Continue();
                    Log.LogInfo("服务已经恢复......");
                }
            }
        }

        private void StopService()
        {
            if (this.ServiceIsExisted() && service_.Status == ServiceControllerStatus.Running)
            {
                Log.LogInfo("服务停止......");
                service_.Stop();
                Log.LogInfo("服务已经停止......");
            }
        }

        private void SetServiceStartAuto()
        {
            if (this.ServiceIsExisted())
            {
                Commands commands = new Commands();
                commands.SetServiceStart(serviceName_, Commands.START_TYPE_AUTO_);
            }
        }

        public void RebuildWMI()
        {
            if (this.ServiceIsExisted())
            {
                Commands commands = new Commands();
                commands.Execute("net stop winmgmt");
                GetOSystem getOSystem = new GetOSystem();
                // Only the XP branch issues a command of its own between the stop and the start.
                if (getOSystem.IsWindowsXP())
                {
                    commands.Execute("rundll32 wbemupgd, UpgradeRepository");
                }
                else if (!getOSystem.IsWindows7())
                {
                    getOSystem.IsWindows10();
                }
                commands.Execute("net start winmgmt");
            }
        }
    }
}
