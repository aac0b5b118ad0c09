using System;
using System.Collections.Generic;
using System.Drawing;
using VirtualRadar.Interface.BaseStation;

namespace VirtualRadar.Library
{
    /// <summary>
    /// The default implementation of <see cref="IBaseStationOutline"/>.
    /// </summary>
    class BaseStationOutline : IBaseStationOutline
    {
        /// <summary>
        /// See interface docs.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// See interface docs.
        /// </summary>
        public BaseStationOutlineType Type { get; set; }

        /// <summary>
        /// See interface docs.
        /// </summary>
        public List<List<PointF>> Points { get; private set; }

        /// <summary>
        /// Initialises a new object.
        /// </summary>
        public BaseStationOutline()
        {
            Points = new List<List<PointF>>();
        }
    }
}
