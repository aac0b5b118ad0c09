using System;

namespace VirtualRadar.Interface.BaseStation
{
    /// <summary>
    /// The interface for objects that parse the text of a BaseStation outline file.
    /// </summary>
    public interface IBaseStationOutlineParser
    {
        /// <summary>
        /// Parses the text of an outline file.
        /// </summary>
        /// <param name="name">The name to give the outline.</param>
        /// <param name="text">The content of the outline file.</param>
        /// <returns></returns>
        /// <exception cref="FormatException">Thrown if the text is not a valid outline.</exception>
        IBaseStationOutline Parse(string name, string text);
    }
}
