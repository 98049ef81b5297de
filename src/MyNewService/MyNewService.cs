/*
 * Hosts the Windows service. The constructor builds designer components, creates the "MySource"
 * event source in "MyNewLog" if it is missing, and binds the event log to it. Any failure there is
 * written to the text log instead. OnStart creates the HTTP server, whose constructor picks a port
 * and starts its listening thread, and OnStop stops that server. Dispose releases the designer
 * container when one exists.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Timers;

namespace MyNewService
{
    public class MyNewService : ServiceBase
    {
        int eventId;
        SimpleHTTPServer server;
        private System.ComponentModel.IContainer components;
        private System.Diagnostics.EventLog eventLog1;

        public MyNewService()
        {
            try
            {
                Log.LogInfo("=========================【MyNewService Initialize】=========================");

                // This must run before the Source and Log assignments below, because it is what
                // creates eventLog1.
                InitializeComponent();
                Log.LogInfo("=========================【MyNewService】:1=========================");

                // If source creation throws, the catch below skips the Source and Log assignments,
                // so eventLog1 stays unbound while the service still constructs.
                if (!EventLog.SourceExists("MySource"))
                {
                    Log.LogInfo("=========================【MyNewService】:2=========================");

                    EventLog.CreateEventSource("MySource", "MyNewLog");
                    Log.LogInfo("=========================【MyNewService】:3=========================");
                }

                Log.LogInfo("=========================【MyNewService】:4=========================");
                // Assign the EventLog instance its source.
                eventLog1.Source = "MySource";
                eventLog1.Log = "MyNewLog";
                eventId = 0;
                Log.LogInfo("=========================【MyNewService】:5=========================");
            }
            catch (Exception e)
            {
                Log.LogInfo("[MyNewService Exception_]:" + e.ToString());
            }
        }

        protected override void OnStart(string[] args)
        {
            Log.LogInfo("=========================【MyNewService】:6=========================");

            // Port selection happens here synchronously, but singleton setup and listening happen
            // on the server's own thread. OnStart returns as soon as that thread is started.
            server = new SimpleHTTPServer();
            Log.LogInfo("=========================【MyNewService】:7=========================");
        }

        protected override void OnStop()
        {
            Log.LogInfo("=========================【MyNewService】:8=========================");

            // This aborts the listening thread and stops the listener if one was created.
            server.Stop();
            Log.LogInfo("=========================【MyNewService】:9=========================");
        }

        public void OnTimer(object sender, ElapsedEventArgs args)
        {
        }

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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Log.LogInfo("=========================【InitializeComponent】:1=========================");
            this.eventLog1 = new System.Diagnostics.EventLog();
            Log.LogInfo("=========================【InitializeComponent】:2=========================");
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).BeginInit();
            Log.LogInfo("=========================【InitializeComponent】:3=========================");
            // 
            // MyNewService
            // 
            this.ServiceName = "altarixSvc";
            Log.LogInfo("=========================【InitializeComponent】:4=========================");
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).EndInit();
            Log.LogInfo("=========================【InitializeComponent】:5=========================");
        }

        #endregion
    }
}
