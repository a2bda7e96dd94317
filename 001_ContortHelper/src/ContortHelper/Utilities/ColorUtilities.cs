using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Monocle;
using XnaColor = Microsoft.Xna.Framework.Color;

namespace ContortHelper {
    public static class ColorUtilities {
        /// <summary>
        /// A colour from six hex digits (such as <c>fe2074</c>, a leading <c>#</c> allowed), else <paramref name="defaultValue"/>.
        /// </summary>
        public static XnaColor Color(string text, XnaColor defaultValue) {
            string hex = text?.Trim().TrimStart('#');
            return hex?.Length == 6 && int.TryParse(hex, NumberStyles.HexNumber, null, out _) ? Calc.HexToColor(hex) : defaultValue;
        }

        /// <summary>
        /// The colours of a comma-separated list (an unreadable item is white); <paramref name="defaultValue"/>, or none, for an empty text.
        /// </summary>
        public static IEnumerable<XnaColor> Colors(string text, IEnumerable<XnaColor> defaultValue = null)
            => string.IsNullOrWhiteSpace(text)
                ? defaultValue ?? Enumerable.Empty<XnaColor>()
                : text.Split(',').Select(item => Color(item, XnaColor.White));
    }
}
