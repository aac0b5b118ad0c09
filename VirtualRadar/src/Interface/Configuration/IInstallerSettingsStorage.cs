using System;

namespace VirtualRadar.Interface.Configuration
{
    /// <summary>
    /// The interface for objects that load the installer settings.
    /// </summary>
    public interface IInstallerSettingsStorage
    {
        /// <summary>
        /// Loads the installer settings, returning the defaults if none have been saved.
        /// </summary>
        /// <returns></returns>
        InstallerSettings Load();
    }
}
