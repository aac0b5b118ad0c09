using System;
using Microsoft.Practices.Unity;
using VirtualRadar.Interface.BaseStation;
using VirtualRadar.Interface.Configuration;

namespace VirtualRadar.Library
{
    /// <summary>
    /// Holds the container that creates the implementations of the program's interfaces.
    /// </summary>
    static class IocContainer
    {
        /// <summary>
        /// Gets the container. The configuration storage is one instance shared by every caller.
        /// </summary>
        public static IUnityContainer Container { get; private set; }

        /// <summary>
        /// Static ctor.
        /// </summary>
        static IocContainer()
        {
            Container = new UnityContainer();
            Container.RegisterType<IConfigurationStorage, ConfigurationStorage>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IInstallerSettingsStorage, InstallerSettingsStorage>();
            Container.RegisterType<IBaseStationOutlineParser, BaseStationOutlineParser>();
        }
    }
}
