/*
 * Installer that the .NET installation tools pick up through RunInstaller(true) to register the
 * server as a Windows service. InitializeComponent sets the service names and adds both installers
 * to Installers, which runs them during install and uninstall.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using System.Management;
using System.ComponentModel;

namespace UAVR
{
    /// <summary>
    /// Provides installer service for Ellavan Auditor installation encapsulating
    /// service configuration required by the system.
    /// </summary>
    [RunInstaller(true)]
    public class ServiceInstaller : Installer
    {
        public ServiceInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serviceInstaller = new System.ServiceProcess.ServiceInstaller();
            this.serviceProcessInstaller = new ServiceProcessInstaller();
            // 
            // serviceInstaller
            // 
            this.serviceInstaller.DisplayName = "Ellavan Auditor for Windows File Servers";
            this.serviceInstaller.ServiceName = "Ellavan Auditor for Windows File Servers";
            // 
            // serviceProcessInstaller
            // 
            this.serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            // 
            // ServiceInstaller
            // 
            this.Installers.AddRange(
                new Installer[] { this.serviceInstaller, this.serviceProcessInstaller });
        }

        private IContainer components;

        private System.ServiceProcess.ServiceInstaller serviceInstaller;

        private ServiceProcessInstaller serviceProcessInstaller;
    }
}
