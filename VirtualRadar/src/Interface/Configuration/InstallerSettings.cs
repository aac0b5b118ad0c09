using System;

namespace VirtualRadar.Interface.Configuration
{
    /// <summary>
    /// The settings that are fixed when the program is installed.
    /// </summary>
    public class InstallerSettings
    {
        /// <summary>
        /// Gets or sets the port that the web server listens on.
        /// </summary>
        public int WebServerPort { get; set; }

        /// <summary>
        /// Initialises a new object.
        /// </summary>
        public InstallerSettings()
        {
            WebServerPort = 8080;
        }
    }
}
