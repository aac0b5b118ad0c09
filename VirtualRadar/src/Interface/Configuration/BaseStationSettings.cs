using System;

namespace VirtualRadar.Interface.Configuration
{
    /// <summary>
    /// The configuration settings that describe the BaseStation files.
    /// </summary>
    public class BaseStationSettings
    {
        /// <summary>
        /// Gets or sets the folder that holds the outline (*.out) files.
        /// </summary>
        public string OutlinesFolder { get; set; }
    }
}
