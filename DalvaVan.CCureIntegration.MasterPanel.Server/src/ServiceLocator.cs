using Autofac;
using DalvaVan.CCureIntegration.MasterPanel.Server.DI;

namespace DalvaVan.CCureIntegration.MasterPanel.Server
{
    public static class ServiceLocator
    {
        private static IContainer _container;
        private static ILifetimeScope _scope;

        /// <summary>
        ///  Provides an opportunity to set the scope used to resolve instances
        /// </summary>
        /// <param name="scope"></param>
        public static void SetScope(ILifetimeScope scope)
        {
            _scope = scope;
        }

        /// <summary>
        /// Resolve method can be used to resolve anything registered with the IoC container
        /// </summary>
        /// <typeparam name="T">Type of the object to resolve</typeparam>
        /// <param name="name">Optional, is used when multiple instances are registered for the same type</param>
        /// <returns>Resolved instance</returns>
        public static T Resolve<T>(string name = null) where T : class
        {
            if (_scope == null)
            {
                _container = InitContainer();
                _scope = _container.BeginLifetimeScope();
            }

            return (name == null) ? _scope.Resolve<T>() : _scope.ResolveNamed<T>(name);
        }

        public static T Resolve<T, K>(K keyValue) where T : class
        {
            if (_scope == null)
            {
                _container = InitContainer();
                _scope = _container.BeginLifetimeScope();
            }

            return _scope.ResolveKeyed<T>(keyValue);
        }

        private static IContainer InitContainer()
        {
            var builder = new ContainerBuilder();

            builder.RegisterAssemblyModules(typeof(DevicesModule).Assembly);
            var container = builder.Build();
            return container;
        }
    }
}
