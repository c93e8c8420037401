using System;
using System.Linq;
using System.Reflection;
using SoftwareHouse.CrossFire.Common.Core;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.Integration
{
    public static class ErrorLoggerProvider
    {
        /// <summary>
        /// Method to create a new <see cref="ErrorLogger"/> instance with utility name taken from AssemblyTitleAttribute
        /// </summary>
        /// <returns>The ErrorLogger instance</returns>
        public static ErrorLogger GetErrorLogger() =>
            Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false).FirstOrDefault(
                o => o is AssemblyTitleAttribute) is AssemblyTitleAttribute attrib
                ? new ErrorLogger(attrib.Title)
                : throw new Exception("No assembly title defined");
    }
}
