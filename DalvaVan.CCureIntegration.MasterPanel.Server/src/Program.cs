/*
 * Entry point that installs or removes the service when run from an interactive session, and runs
 * DeviceService when started by the Service Control Manager.
 */
using System;
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration;
using DalvaVan.CCureIntegration.MasterPanel.Server.Properties;

namespace DalvaVan.CCureIntegration.MasterPanel.Server
{
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        public static void Main(string[] args)
        {
            // try to run as a console for install/uninstall
            if (Environment.UserInteractive)
            {
                // Arguments are joined with no separator and lower-cased, so "--INSTALL" matches,
                // and so do "--in" followed by "stall". No arguments gives an empty string, which
                // falls through to the usage box.
                switch (string.Concat(args).ToLower())
                {
                    case "--install":
                        // InstallHelper runs the installers marked with RunInstaller in this
                        // assembly, which registers the service.
                        ManagedInstallerClass.InstallHelper(new[] { Assembly.GetExecutingAssembly().Location });
                        break;
                    case "--uninstall":
                        // The /u switch makes InstallHelper uninstall the same assembly instead of
                        // installing it.
                        ManagedInstallerClass.InstallHelper(new[] { "/u", Assembly.GetExecutingAssembly().Location });
                        break;
                    default:
                        System.Windows.Forms.MessageBox.Show(Resources.UsageMsg, Resources.UsageTitle,
                            System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                        break;
                }
            }
            else
            {
                // On a non-interactive start the service gets its error logger from
                // ErrorLoggerProvider, and ServiceBase.Run blocks until the service stops.
                var ServicesToRun = new ServiceBase[]
                {
                    new DeviceService(ErrorLoggerProvider.GetErrorLogger())
                };

                ServiceBase.Run(ServicesToRun);
            }
        }
    }
}
