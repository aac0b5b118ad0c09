using System;

namespace VirtualRadar.Interface.BaseStation
{
    /// <summary>
    /// The kinds of outline that a BaseStation outline file can describe.
    /// </summary>
    public enum BaseStationOutlineType
    {
        /// <summary>
        /// Lines drawn between the points.
        /// </summary>
        Line = 0,

        /// <summary>
        /// A decoration image.
        /// </summary>
        DecorationImage,

        /// <summary>
        /// A marker image.
        /// </summary>
        MarkerImage,

        /// <summary>
        /// An image placed by pixel.
        /// </summary>
        PixelImage,
    }
}
