using System;

namespace VirtualRadar.Interface.Configuration
{
    /// <summary>
    /// The interface for objects that load the configuration.
    /// </summary>
    public interface IConfigurationStorage
    {
        /// <summary>
        /// Gets or sets the folder that holds the configuration file.
        /// </summary>
        string Folder { get; set; }

        /// <summary>
        /// Loads the configuration, returning the defaults if none has been saved.
        /// </summary>
        /// <returns></returns>
        Configuration Load();
    }
}
