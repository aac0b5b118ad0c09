using System;
using System.IO;
using VirtualRadar.Interface.Configuration;

namespace VirtualRadar.Library
{
    /// <summary>
    /// The default implementation of <see cref="IConfigurationStorage"/>. It loads the
    /// configuration from Configuration.xml.
    /// </summary>
    class ConfigurationStorage : IConfigurationStorage
    {
        /// <summary>
        /// The name of the configuration file within <see cref="Folder"/>.
        /// </summary>
        public const string FileName = "Configuration.xml";

        /// <summary>
        /// See interface docs. Defaults to the VirtualRadar folder under the user's local
        /// application data folder.
        /// </summary>
        public string Folder { get; set; }

        /// <summary>
        /// Initialises a new object.
        /// </summary>
        public ConfigurationStorage()
        {
            Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VirtualRadar");
        }

        /// <summary>
        /// See interface docs.
        /// </summary>
        /// <returns></returns>
        public Configuration Load()
        {
            return XmlFile.Load<Configuration>(Path.Combine(Folder, FileName));
        }
    }
}
