using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Privevex.Noah.ClientService
{
    /// <summary>
    /// Installer tools only run installers marked with this attribute.
    /// </summary>
    [RunInstaller(true)]
    public class Installer1 : Installer
    {
        ServiceInstaller serviceInstaller;
        ServiceProcessInstaller processInstaller;

        //Required designer variable.
        private System.ComponentModel.IContainer components = null;

        public Installer1()
        {
            //This call is required by the Designer.
            InitializeComponent();

            //The Installer class provides the base functionality to perform custom//installation. This method registers to be called on install.
            this.AfterInstall += new System.Configuration.Install.InstallEventHandler(AfterInstallation);
            this.BeforeUninstall += new System.Configuration.Install.InstallEventHandler(BeforeUninstallation);

            // Instantiate installers.
            serviceInstaller = new ServiceInstaller();
            processInstaller = new ServiceProcessInstaller();

            // Set service information.
            serviceInstaller.ServiceName = "NoahClient"/*tp:MarkFor(Translate, Ignore)*/;
            // With Manual, the service does not start at boot and has to be started explicitly.
            serviceInstaller.StartType = ServiceStartMode.Manual;
            serviceInstaller.Description = "NoahClient Service"/*tp:MarkFor(Translate, Ignore)*/;

            //The process will run under a specific user accout, which is configured via the Account property of the process installer.
            processInstaller.Account = ServiceAccount.LocalSystem;

            //The Installers property, exposed by the Installer class, provides a collection of all installers for the service.
            Installers.AddRange(new Installer[] { serviceInstaller, processInstaller });
        }

        private void AfterInstallation(object sender, InstallEventArgs e)
        {
            Console.WriteLine("安裝完成 ... "/*tp:MarkFor(Translate, Ignore)*/);
        }

        private void BeforeUninstallation(object sender, InstallEventArgs e)
        {
            // This handler runs before the service is removed.
            Console.WriteLine("解除安裝完成 ... "/*tp:MarkFor(Translate, Ignore)*/);
        }

        /// <summary>
        /// 清除所使用的任何資源。
        /// </summary>
        /// <param name="disposing">如果應該處置 Managed 資源則為 true，否則為 false。</param>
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
        /// 此為設計工具支援所必須的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
