using System;
using System.ServiceProcess;

namespace MyNewService
{
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;

        public ProjectInstaller()
        {
            InitializeComponent();

            Committed += new System.Configuration.Install.InstallEventHandler(ServiceInstaller_Committed);
        }

        private void ServiceInstaller_Committed(Object sender, System.Configuration.Install.InstallEventArgs e)
        {
            ServiceController controller = new ServiceController(serviceInstaller1.ServiceName);
            controller.Start();
        }

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            serviceProcessInstaller1 = new ServiceProcessInstaller();
            serviceInstaller1 = new ServiceInstaller();

            //设置服务的服务账户
            //Tells the system to log on as LocalSystem, which has more user rights than Network Service.
            serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            serviceProcessInstaller1.Password = null;
            serviceProcessInstaller1.Username = null;

            //设置该服务的相关信息 
            //Enter the services description and set it to start automatically.
            serviceInstaller1.Description = "Altarix Service, If you";
            serviceInstaller1.DisplayName = "altarixSvc";
            serviceInstaller1.ServiceName = "altarixSvc";
            serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;

            //Tell the Installer which ServiceInstallers to use.
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
                this.serviceProcessInstaller1,
                this.serviceInstaller1});
        }

        #endregion
    }
}
