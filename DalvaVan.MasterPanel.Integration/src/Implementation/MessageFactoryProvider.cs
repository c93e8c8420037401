/*
 * Resolves a message driver by name and returns the factory that driver creates, or null when no
 * driver can be loaded. The name is tried first as a file path from the working directory and then
 * in the directory of the process's main executable. Only if neither file exists is the name
 * looked up in the assembly's embedded resources. Failures while loading from a file or a resource
 * are logged and turned into null rather than thrown, leaving callers to check the result.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ace;
using NLog;
using DalvaVan.MasterPanel.Integration.Properties;
using DalvaVan.MasterPanel.Integration.Interfaces;

namespace DalvaVan.MasterPanel.Integration.Implementation
{
    public class MessageFactoryProvider : IMessageFactoryProvider
    {
        public IMessageFactory ForDriver(string driverName)
        {
            var messageDriver = LoadMessageDriver(driverName);
            // If no driver loads, this yields null instead of throwing, and the MasterPanelDevice
            // constructor rejects that null.
            return messageDriver?.CreateFactory();
        }

        private IMessageDriver LoadMessageDriver(string driverName)
        {
            // Search in current directory, then in application directory
            var path = GetValidPath(driverName);
            if (string.IsNullOrEmpty(path))
            {
                // otherwise, from embedded resources
                return LoadFromResource(driverName);
            }
            return LoadFromFile(path);
        }

        private string GetValidPath(string driverName)
        {
            var path = driverName;
            if (!File.Exists(path))
            {
                // Example: a bare file name missing from the working directory is retried as that
                // name inside the executable's directory.
                path = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), path);
                if (!File.Exists(path))
                {
                    path = null;
                }
            }
            _log.Info(!string.IsNullOrEmpty(path) ? $"Loading driver from file {path}" : $"Driver {driverName} not found");
            return path;
        }

        private IMessageDriver LoadFromFile(string path)
        {
            try
            {
                using (var file = File.OpenRead(path))
                {
                    var driver = file != null ? Ace.Messages.MessageDriverLoader.LoadDriver(file) : null;
                    _log.Info(driver != null
                        ? $"Message Driver loaded from {path}"
                        : $"Failed to load Message Driver from {path}");
                    return driver;
                }
            }
            catch (Exception x)
            {
                _log.Error(x, $"Exception trying to load MessageDriver from path {path}");
                return null;
            }
        }

        private IMessageDriver LoadFromResource(string driverName)
        {
            try
            {
                // Resource entries are looked up with every dot in the driver name replaced by an
                // underscore, so "a.b" is looked up as "a_b".
                driverName = driverName.Replace('.', '_');
                // If no resource has that name, GetObject returns null and the MemoryStream
                // constructor throws. The catch block logs that and returns null.
                using (var stream = new MemoryStream((byte[])Resources.ResourceManager.GetObject(driverName)))
                {
                    return stream != null ? Ace.Messages.MessageDriverLoader.LoadDriver(stream) : null;
                }
            }
            catch (Exception x)
            {
                _log.Error(x, $"Exception loading driver from resources {driverName}");
                return null;
            }
        }

        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
    }
}
