using System;

namespace VirtualRadar.Interface
{
    /// <summary>
    /// Describes the kind of content that a web page served.
    /// </summary>
    public enum WebContentClassification
    {
        /// <summary>
        /// JSON text.
        /// </summary>
        Json,
    }
}
