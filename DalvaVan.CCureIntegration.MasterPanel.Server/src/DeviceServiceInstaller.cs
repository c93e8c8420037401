using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;

namespace DalvaVan.CCureIntegration.MasterPanel.Server
{
    [RunInstaller(true)]
    public class DeviceServiceInstaller : Installer
    {
        private IContainer components;
        private ServiceInstaller deviceSvcInstaller;
        private ServiceProcessInstaller deviceSvcProcessInstaller;

        public DeviceServiceInstaller()
        {
            this.InitializeComponent();

            // Grab a list of services to determine if we need to provide additional dependencies
            var devices = ServiceController.GetServices();

            // This is the name of the service created by the CrossfrieServerComponentIU package
            var controller = devices.FirstOrDefault(s => s.ServiceName == "CrossFireServerComponentFramework");

            // If its found add it to the dependency list
            if (controller != null)
                deviceSvcInstaller.ServicesDependedOn = new[] { controller.ServiceName }; // ServiceName is the short version of the name (not the display name). It should match the name you want to wait for to start.
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.deviceSvcInstaller = new ServiceInstaller();
            this.deviceSvcProcessInstaller = new ServiceProcessInstaller();

            this.deviceSvcInstaller.Description = "Windows Service for CCure Master Panel Integration";
            this.deviceSvcInstaller.DisplayName = "DalvaVan Test Service";
            this.deviceSvcInstaller.ServiceName = "DalvaVan.CCureIntegration.MasterPanel.Server.Service";
            this.deviceSvcInstaller.ServicesDependedOn = new[] { "CrossFire" };
            this.deviceSvcInstaller.StartType = ServiceStartMode.Automatic;

            this.deviceSvcProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.deviceSvcProcessInstaller.Password = null;
            this.deviceSvcProcessInstaller.Username = null;

            this.Installers.AddRange(new Installer[] { this.deviceSvcInstaller, this.deviceSvcProcessInstaller });
        }
    }
}
