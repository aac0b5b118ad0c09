using System;

namespace VirtualRadar
{
    /// <summary>
    /// Events that are raised for the whole program.
    /// </summary>
    class GlobalEvents
    {
        /// <summary>
        /// Raised by OnConfigurationChanged.
        /// </summary>
        public event EventHandler ConfigurationChanged;

        /// <summary>
        /// Raises ConfigurationChanged.
        /// </summary>
        /// <param name="args"></param>
        public virtual void OnConfigurationChanged(EventArgs args)
        {
            if(ConfigurationChanged != null) ConfigurationChanged(this, args);
        }
    }
}
