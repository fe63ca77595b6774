/*
 * Decodes a VV vertical visibility group into hundreds of feet, leaving -1 when the height is
 * reported as ///.
 */
using System;
using Garvelix.Aviation;
using System.Globalization;

namespace Garvelix.Aviation.Weather
{
    public class VerticalVisibility
    {
        public int VisibilityHundredsOfFeet = -1;

        internal static VerticalVisibility Parse(string part)
        {
            part = part.Substring(2);
            if (part.EndsWith("CB"))
                part = part.Substring(0, part.Length - 2);
            if (part.EndsWith("TCU"))
                part = part.Substring(0, part.Length - 3);

            // The VV prefix and any CB or TCU suffix are stripped first, so VV003 gives 3, meaning
            // 300 feet.
            return (part != "///" ? new VerticalVisibility { VisibilityHundredsOfFeet = int.Parse(part, CultureInfo.InvariantCulture) } : new VerticalVisibility());
        }
    }
}
