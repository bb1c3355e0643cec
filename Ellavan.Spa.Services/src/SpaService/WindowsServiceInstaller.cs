/*
 * Registers the Windows service for installation: RunInstaller(true) lets installer tools find
 * this class, which adds a process installer and a service installer whose service and display
 * names are both ELLAVAN_ followed by the sub-product name.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using Ellavan.Spa.Core;

namespace Ellavan.Spa.Services.SpaService
{
    [RunInstaller(true)]
    public class WindowsServiceInstaller : Installer
    {
        private IContainer components = null;

        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;

        public WindowsServiceInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new ServiceProcessInstaller();
            this.serviceInstaller = new ServiceInstaller();

            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;

            this.serviceInstaller.Description = string.Empty;
            this.serviceInstaller.DisplayName = @"ELLAVAN_" + ProductInfo.Get().SubProductName;
            this.serviceInstaller.ServiceName = @"ELLAVAN_" + ProductInfo.Get().SubProductName;

            this.Installers.AddRange(new Installer[] { this.serviceProcessInstaller, this.serviceInstaller });
        }
    }
}
