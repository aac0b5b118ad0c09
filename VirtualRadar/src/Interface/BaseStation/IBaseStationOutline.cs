using System;
using System.Collections.Generic;
using System.Drawing;

namespace VirtualRadar.Interface.BaseStation
{
    /// <summary>
    /// The interface for an outline read from a BaseStation outline file.
    /// </summary>
    public interface IBaseStationOutline
    {
        /// <summary>
        /// Gets the name of the outline.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the kind of outline.
        /// </summary>
        BaseStationOutlineType Type { get; }

        /// <summary>
        /// Gets the sets of points that make up the outline. Each set is drawn on its own.
        /// </summary>
        List<List<PointF>> Points { get; }
    }
}
