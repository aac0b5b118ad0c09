using System;

namespace VirtualRadar.Interface.Configuration
{
    /// <summary>
    /// The settings that the user can change, loaded from the configuration file.
    /// </summary>
    public class Configuration
    {
        #region Properties
        /// <summary>
        /// Gets or sets the settings for the web server. This is never null.
        /// </summary>
        public WebServerSettings WebServerSettings { get; set; }

        /// <summary>
        /// Gets or sets the settings that describe the BaseStation files. This is never null.
        /// </summary>
        public BaseStationSettings BaseStationSettings { get; set; }
        #endregion

        /// <summary>
        /// Initialises a new object.
        /// </summary>
        public Configuration()
        {
            WebServerSettings = new WebServerSettings();
            BaseStationSettings = new BaseStationSettings();
        }
    }
}
