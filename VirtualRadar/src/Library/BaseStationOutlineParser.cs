using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using VirtualRadar.Interface.BaseStation;

namespace VirtualRadar.Library
{
    /// <summary>
    /// The default implementation of <see cref="IBaseStationOutlineParser"/>.
    /// </summary>
    /// <remarks>
    /// The text is read a line at a time. Blank lines and lines that start with a semicolon are
    /// skipped, a line of '$TYPE=n' sets the type of the outline, a line wrapped in braces starts
    /// a new set of points and every other line is one point, X then Y, separated by a comma or
    /// white space.
    /// </remarks>
    class BaseStationOutlineParser : IBaseStationOutlineParser
    {
        private static readonly char[] _PointSeparators = new char[] { ',', ' ', '\t' };

        /// <summary>
        /// See interface docs.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public IBaseStationOutline Parse(string name, string text)
        {
            BaseStationOutline result = new BaseStationOutline() { Name = name };
            List<PointF> set = new List<PointF>();

            using(StringReader reader = new StringReader(text)) {
                for(string line = reader.ReadLine();line != null;line = reader.ReadLine()) {
                    line = line.Trim();
                    if(line.Length == 0 || line[0] == ';') continue;

                    if(line.StartsWith("$TYPE=", StringComparison.Ordinal)) {
                        result.Type = ParseType(line.Substring(6));
                    } else if(line[0] == '{' && line[line.Length - 1] == '}') {
                        // Points before the first brace line form the first set, and a set with
                        // no points is not kept.
                        if(set.Count > 0) result.Points.Add(set);
                        set = new List<PointF>();
                    } else {
                        set.Add(ParsePoint(line));
                    }
                }
            }
            if(set.Count > 0) result.Points.Add(set);

            return result;
        }

        /// <summary>
        /// Returns the outline type whose value is in the text.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private BaseStationOutlineType ParseType(string text)
        {
            int value;
            if(!Int32.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) || !Enum.IsDefined(typeof(BaseStationOutlineType), value)) {
                throw new FormatException(String.Format("'{0}' is not a valid outline type", text));
            }

            return (BaseStationOutlineType)value;
        }

        /// <summary>
        /// Returns the point whose X and Y are in the line.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        private PointF ParsePoint(string line)
        {
            string[] parts = line.Split(_PointSeparators, StringSplitOptions.RemoveEmptyEntries);
            float x = 0f, y = 0f;
            if(parts.Length != 2 ||
               !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) ||
               !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)) {
                throw new FormatException(String.Format("'{0}' is not a point", line));
            }

            return new PointF(x, y);
        }
    }
}
