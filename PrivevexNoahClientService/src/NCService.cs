/*
 * Hosts the client as a service: OnStart loads the logging configuration, reports start-pending to
 * the service control manager, starts a ClientApp through OnStart2, and then reports running.
 * OnStop stops the ClientApp that OnStart2 stored in the shared field. Power events act on global
 * root state: suspend turns off its ping timer, and resume calls Standby, then Resume, then turns
 * the ping timer back on. All status reports go through the private SetServiceStatus overload,
 * which fills a SERVICE_STATUS record and passes it to the native advapi32 call.
 */
#define TRACE

using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading;
using System.Runtime.InteropServices;
using log4net;
using Privevex.Noah.ClientCore;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.ClientService
{
    public class NCService : ServiceBase
    {
        public const string ClientServiceName = "NoahClient";

        /// <summary>
        /// Values are the Win32 service current-state codes; they are cast to int when reported.
        /// </summary>
        public enum State
        {
            SERVICE_STOPPED = 0x00000001,
            SERVICE_START_PENDING = 0x00000002,
            SERVICE_STOP_PENDING = 0x00000003,
            SERVICE_RUNNING = 0x00000004,
            SERVICE_CONTINUE_PENDING = 0x00000005,
            SERVICE_PAUSE_PENDING = 0x00000006,
            SERVICE_PAUSED = 0x00000007,
        }

        /// <summary>
        /// Field order follows the native SERVICE_STATUS layout of seven 32-bit values, because the
        /// struct is passed by ref to native code.
        /// </summary>
        private struct SERVICE_STATUS
        {
            public int serviceType;
            public int currentState;
            public int controlsAccepted;
            public int win32ExitCode;
            public int serviceSpecificExitCode;
            public int checkPoint;
            public int waitHint;
        }

        #region Interop

        [DllImport("advapi32.dll", EntryPoint = "SetServiceStatus")]
        private static extern bool SetServiceStatus(IntPtr hServiceStatus,
            ref SERVICE_STATUS lpServiceStatus);

        #endregion

        // Component designer variable
        private IContainer components = null;

        public NCService()
        {
            InitializeComponent();

            this.ServiceName = "NoahClient"/*tp:MarkFor(Translate, Ignore)*/;
            this.CanHandlePowerEvent = true;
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
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion

        protected override void OnStart(string[] args)
        {
            if (ServiceHandle != IntPtr.Zero)
            {
                // The wait hint of 240000 ms (four minutes), with checkpoint 1, covers config
                // loading and client startup. No report is sent when there is no handle.
                SetServiceStatus(ServiceHandle, State.SERVICE_START_PENDING, 0, 240000, 1);
            }

            Program.LoadConfigFile();

            OnStart2(args);

            // 告知管理員已啟動服務。
            if (ServiceHandle != IntPtr.Zero)
            {
                // Only reached when OnStart2 returns normally; a thrown start failure leaves
                // OnStart before running is reported.
                SetServiceStatus(ServiceHandle, State.SERVICE_RUNNING, 0, 0, 1);
            }
        }

        ClientApp nc = null;
        int InstanceID = 0;

        private void OnStart2(string[] args)
        {
            bool started;
            try
            {
                INoahClient clientCore;
                nc = new ClientApp();

                // Start fills the InstanceID field; the returned client core is left unused here.
                started = nc.Start(args, out clientCore, out InstanceID);
            }
            catch (Exception err)
            {
                Program.LogError("NCService::OnStart()"/*tp:MarkFor(Translate, Ignore)*/, err);
                // Rethrown after logging so the service host sees the start as failed.
                throw;
            }

            // A false result is turned into an exception, so the host treats it the same as a
            // thrown start failure.
            if (!started)
            {
                string e = "NoahClient 啟動失敗"/*tp:MarkFor(Translate, Ignore)*/;
                Program.LogError(e);
                throw new Exception(e);
            }

            Program.LogInfo("NCService::OnStart(), thread="/*tp:MarkFor(Translate, Ignore)*/
                     + Thread.CurrentThread.ManagedThreadId);
        }

        protected override void OnStop()
        {
            try
            {
                // Stop errors are logged and swallowed so the stop message below is still written.
                nc.Stop();
            }
            catch (Exception err)
            {
                Program.LogError("NCService::OnStop()"/*tp:MarkFor(Translate, Ignore)*/, err);
            }

            Program.LogInfo("NCService::OnStop(), thread="/*tp:MarkFor(Translate, Ignore)*/
                       + Thread.CurrentThread.ManagedThreadId);
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            LogManager.GetLogger("Privevex.Noah").DebugFormat("NCService::OnPowerEvent(), powerStatus = {0}"/*tp:MarkFor(Translate, Ignore)*/, powerStatus);

            if (powerStatus == PowerBroadcastStatus.Suspend)
            {
                // The ping timer is turned off only when a server exists, the same test used when
                // re-enabling it on resume.
                if (Global.g_Root != null && Global.g_NoahServer != null)
                    Global.g_Root.PingTimerEnable(false);
            }
            if (powerStatus == PowerBroadcastStatus.ResumeSuspend)
            {
                // Standby runs before Resume on every resume; each call is guarded separately on
                // the global root.
                if (Global.g_Root != null)
                    Global.g_Root.Standby();

                if (Global.g_Root != null)
                    Global.g_Root.Resume();

                if (Global.g_Root != null && Global.g_NoahServer != null)
                    Global.g_Root.PingTimerEnable(true);
            }

            return base.OnPowerEvent(powerStatus);
        }


        /// <summary>
        /// Callers pass 0 for scc, which is stored as controlsAccepted. The method returns true
        /// whenever the native call does not throw; a caught exception is traced and gives false.
        /// </summary>
        private bool SetServiceStatus(IntPtr handle, State state, ServiceControllerStatus scc, int waitHint, int checkPoint)
        {
            try
            {
                SERVICE_STATUS serviceStatus = new SERVICE_STATUS();
                serviceStatus.currentState = (int)state;
                serviceStatus.serviceType = 16; //SERVICE_WIN32_OWN_PROCESS 
                serviceStatus.controlsAccepted = (int)scc;
                serviceStatus.win32ExitCode = 0;
                serviceStatus.serviceSpecificExitCode = 0;
                serviceStatus.checkPoint = checkPoint;
                serviceStatus.waitHint = waitHint;

                SetServiceStatus(handle, ref serviceStatus);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("SetServiceStatus:" + ex.Message);
            }
            return false;
        }
    }
}
