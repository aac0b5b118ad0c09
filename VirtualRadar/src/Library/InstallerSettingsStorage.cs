using System;
using System.IO;
using VirtualRadar.Interface.Configuration;

namespace VirtualRadar.Library
{
    /// <summary>
    /// The default implementation of <see cref="IInstallerSettingsStorage"/>. It loads the
    /// settings from InstallerConfiguration.xml in the program's own folder.
    /// </summary>
    class InstallerSettingsStorage : IInstallerSettingsStorage
    {
        /// <summary>
        /// See interface docs.
        /// </summary>
        /// <returns></returns>
        public InstallerSettings Load()
        {
            return XmlFile.Load<InstallerSettings>(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallerConfiguration.xml"));
        }
    }
}
