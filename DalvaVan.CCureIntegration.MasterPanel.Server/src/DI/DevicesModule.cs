using Autofac;
using NLog;
using DalvaVan.CCureIntegration.MasterPanel.Objects;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.ComponentNameProviders;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Interfaces;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.Journalling;
using DalvaVan.CCureIntegration.MasterPanel.Server.Integration.StateChanged;
using DalvaVan.MasterPanel.Integration.Implementation;
using DalvaVan.MasterPanel.Integration.Implementation.Classic;
using DalvaVan.MasterPanel.Integration.Interfaces;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace DalvaVan.CCureIntegration.MasterPanel.Server.DI
{
    internal class DevicesModule : Autofac.Module
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

        protected override void Load(ContainerBuilder builder)
        {
            builder
                .RegisterType<MessageFactoryProvider>()
                .As<IMessageFactoryProvider>()
                .InstancePerLifetimeScope();

            builder
                .Register(c => new ClassicMasterPanelDevice(c.Resolve<IMessageFactoryProvider>(),
                    GetReconnectTimeout())).Keyed<IMasterPanelDevice>(MasterPanelType.Classic);

            // This is the Default Zone name Provider and is registered as a named instance as we do 
            // optionally allow the user to change the ZoneNameProvider by dropping in a new dll. 
            // This is handled by the following Register statement but we need to fallback to this
            // Provider if the dll is not found or is not found etc.
            builder
                .RegisterType<ZoneNameProvider>()
                .Named<IZoneNameProvider>("Default")
                .InstancePerDependency();

            builder
                .Register(c => GetZoneNameProvider(c))
                .As<IZoneNameProvider>()
                .InstancePerDependency();
            
            // This is the Default Area name Provider and is registered as a named instance as we do 
            // optionally allow the user to change the AreaNameProvider by dropping in a new dll. 
            // This is handled by the following Register statement but we need to fallback to this
            // Provider if the dll is not found or is not found etc.
            builder
                .RegisterType<AreaNameProvider>()
                .Named<IAreaNameProvider>("Default")
                .InstancePerDependency();

            builder
                .Register(c => GetAreaNameProvider(c))
                .As<IAreaNameProvider>()
                .InstancePerDependency();            

            builder
                .Register(c => new MasterPanelController(c.ResolveKeyed<IMasterPanelDevice>(MasterPanelType.Classic),
                                                        c.Resolve<IPanelSynchronizer>(),
                                                        c.Resolve<IEnumerable<IStateChangedProcessor>>(),
                                                        c.Resolve<IEnumerable<IJournalWriter>>()))
                .Keyed<MasterPanelController>(MasterPanelType.Classic);

            builder
               .Register(c => new MasterPanelSynchronizer(GetZoneNameProvider(c),GetAreaNameProvider(c)))
               .As<IPanelSynchronizer>()
               .InstancePerDependency();

            builder
                .RegisterAssemblyTypes(typeof(ZoneStateChangedProcessor).Assembly)
                .Where(t => typeof(IStateChangedProcessor).IsAssignableFrom(t))
                .AsImplementedInterfaces();

            builder
                .RegisterAssemblyTypes(typeof(ZoneStateChangedJournalWriter).Assembly)
                .Where(t => typeof(IJournalWriter).IsAssignableFrom(t))
                .AsImplementedInterfaces();
        }

		/// <summary>
		/// Gets the location of the ZoneNameProvider Library from the appsettings.config file. This library should
		/// be located in the application folder and should implement the IZoneNameProvider interface if it is to
		/// compile successfully.
		/// </summary>
		/// <param name="c"></param>
        private IZoneNameProvider GetZoneNameProvider(IComponentContext c)
        {
            try
            {
                var key = ConfigurationManager.AppSettings.AllKeys.Contains("ZoneNameProvider");
                if (key)
                {
                    var value = ConfigurationManager.AppSettings["ZoneNameProvider"];
                    if (!string.IsNullOrEmpty(value))
                    {
                        var commaIndex = value.IndexOf(',');
                        var type = value.Substring(0, commaIndex);
                        var assemblyName = value.Substring(commaIndex + 1);
                        var assembly = Assembly.Load(assemblyName);
                        if (assembly != null)
                        {
                            var provider = assembly.CreateInstance(type);
                            if (provider is IZoneNameProvider zProvider)
                            {
                                return zProvider;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(e, "Unable to retrieve the ZoneNameProvider setting or resolve the object specified there. Reverting to Default ZoneNameProvider (Zone Name only)");
            }

            _log.Info("Using Default ZoneNameProvider");
            return c.ResolveNamed<IZoneNameProvider>("Default");
        }
		
		/// <summary>
		/// Gets the location of the AreaNameProvider Library from the appsettings.config file. This library should
		/// be located in the application folder and should implement the IAreaNameProvider interface if it is to
		/// compile successfully.
		/// </summary>
		/// <param name="c"></param>
        private IAreaNameProvider GetAreaNameProvider(IComponentContext c)
        {
            try
            {
                var key = ConfigurationManager.AppSettings.AllKeys.Contains("AreaNameProvider");
                if (key)
                {
                    var value = ConfigurationManager.AppSettings["AreaNameProvider"];
                    if (!string.IsNullOrEmpty(value))
                    {
                        var commaIndex = value.IndexOf(',');
                        var type = value.Substring(0, commaIndex);
                        var assemblyName = value.Substring(commaIndex + 1);
                        var assembly = Assembly.Load(assemblyName);
                        if (assembly != null)
                        {
                            var provider = assembly.CreateInstance(type);
                            if (provider is IAreaNameProvider aProvider)
                            {
                                return aProvider;
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                _log.Error(e, "Unable to retrieve the AreaNameProvider setting or resolve the object specified there. Reverting to Default AreaNameProvider (Area Name only)");
            }

            _log.Info("Using Default AreaNameProvider");
            return c.ResolveNamed<IAreaNameProvider>("Default");
        }

        private int GetReconnectTimeout()
        {
            var defaultTimeout = 5;
            try
            {
                var key = ConfigurationManager.AppSettings.AllKeys.Contains("ReconnectTimeout");
                if (key)
                {
                    var value = ConfigurationManager.AppSettings["ReconnectTimeout"];
                    if (!int.TryParse(value, out var timeout))
                    {
                        _log.Info($"Unable to parse ReconnectTimeout value of {value}. Returning Default of {defaultTimeout}");
                        return defaultTimeout;
                    }

                    return timeout;
                }
            }
            catch(Exception e)
            {
                _log.Error(e, $"Exception trying to read setting ReconnectTimeout from AppSettings. Returning Default of {defaultTimeout}");
            }

            return defaultTimeout;
        }
    }
}
