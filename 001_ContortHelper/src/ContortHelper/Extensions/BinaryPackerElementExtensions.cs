/*
 * Extension methods that read typed values from a map data element's string attributes. Most
 * readers fetch the raw attribute with a null default and return the caller's default when it is
 * missing, empty or whitespace. Otherwise they pass the text to a parser: a caller-supplied
 * function, an atlas lookup, a comma-split list, or ColorUtilities, EaseUtilities and
 * DepthUtilities. The vector, quaternion and matrix readers instead read one float attribute per
 * component, naming each one by joining the key and a component suffix or prefix.
 */
using Celeste;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContortHelper {
    public static class BinaryPackerElements {
        /// <summary>
        /// function only ever sees non-blank text, and any exception it throws reaches the caller.
        /// Example: for the text "5" with int.Parse it returns 5; for "  " it returns defaultValue
        /// without calling function.
        /// </summary>
        public static T AttrDelegate<T>(
            this BinaryPacker.Element element,
            string key,
            T defaultValue,
            Func<string, T> function
        ) {
            string s = element.Attr(key, null);
            if (string.IsNullOrWhiteSpace(s))
                return defaultValue;
            return function(s);
        }

        /// <summary>
        /// Tries the parsers in the order given and returns the first result that does not throw.
        /// Parsers that throw are skipped silently. If every parser throws, or enumerable is empty,
        /// defaultValue is returned. Example: for "0x1F" with int.Parse first, that parser throws
        /// FormatException and the next parser that accepts the text supplies the result.
        /// </summary>
        public static T AttrEnumerableOfFunc<T>(
            this BinaryPacker.Element element,
            string key,
            T defaultValue,
            IEnumerable<Func<string, T>> enumerable
        ) {
            string s = element.Attr(key, null);
            if (string.IsNullOrWhiteSpace(s))
                return defaultValue;
            foreach (var func in enumerable)
                try {
                    return func(s);
                } catch { }

            return defaultValue;
        }

        /// <summary>
        /// A blank attribute selects defaultValue as the atlas path. A stored path is used as
        /// written, without the trimming that AttrTextures applies.
        /// </summary>
        public static MTexture AttrTexture(this BinaryPacker.Element element, Atlas atlas, string key, string defaultValue) {
            string path = element.Attr(key, null);
            return atlas[string.IsNullOrWhiteSpace(path) ? defaultValue : path];
        }

        /// <summary>
        /// Splits on commas and trims each path, so "a, b" looks up "a" and "b". Both branches
        /// return lazy Select queries, so the atlas lookups run when the result is enumerated and
        /// run again on each enumeration. defaultValue must not be null when the attribute is
        /// blank, because Select is applied to it.
        /// </summary>
        public static IEnumerable<MTexture> AttrTextures(this BinaryPacker.Element element, Atlas atlas, string key, IEnumerable<string> defaultValue) {
            string paths = element.Attr(key, null);
            return string.IsNullOrWhiteSpace(paths)
                ? defaultValue.Select(item => atlas[item])
                : paths.Split(',').Select(item => atlas[item.Trim()]);
        }

        /// <summary>
        /// A blank attribute returns defaultValue itself, which may be null because the
        /// AttrEnumerableParse overloads default it to null. Otherwise the result is a lazy query:
        /// function runs on each trimmed piece only during enumeration and runs again on every
        /// enumeration, so its exceptions surface in the consumer. Example: "1, 2,3" gives the
        /// pieces "1", "2" and "3".
        /// </summary>
        public static IEnumerable<T> AttrEnumerable<T>(
            this BinaryPacker.Element element,
            string key,
            IEnumerable<T> defaultValue,
            Func<string, T> function
        ) {
            string s = element.Attr(key, null);
            if (string.IsNullOrWhiteSpace(s))
                return defaultValue;

            return s.Split(',').Select(item => function(item.Trim()));
        }

        /// <summary>
        /// Identity parse, so the result is the trimmed pieces themselves. "a,,b" gives three
        /// pieces, with an empty string in the middle.
        /// </summary>
        public static IEnumerable<string> AttrEnumerableParse(
            this BinaryPacker.Element element,
            string key,
            IEnumerable<string> defaultValue = null
        ) => element.AttrEnumerable(key, defaultValue, s => s);

        /// <summary>
        /// Pieces that bool.TryParse rejects become fallback instead of being dropped, so the count
        /// always equals the number of comma pieces. Example: "true,x,False" with fallback false
        /// gives true, false, false, because the parse ignores case.
        /// </summary>
        public static IEnumerable<bool> AttrEnumerableParse(
            this BinaryPacker.Element element,
            string key,
            IEnumerable<bool> defaultValue = null,
            bool fallback = false
        ) => element.AttrEnumerable(key, defaultValue, s => bool.TryParse(s, out bool b) ? b : fallback);

        /// <summary>
        /// Uses the same per-piece rule with int.TryParse. Example: "3,a,-2" with fallback 0 gives
        /// 3, 0, -2. Text outside the int range also fails TryParse and becomes fallback.
        /// </summary>
        public static IEnumerable<int> AttrEnumerableParse(
            this BinaryPacker.Element element,
            string key,
            IEnumerable<int> defaultValue = null,
            int fallback = 0
        ) => element.AttrEnumerable(key, defaultValue, s => int.TryParse(s, out int i) ? i : fallback);

        /// <summary>
        /// float.TryParse here uses the current culture's number format. Unparseable pieces become
        /// fallback, so "1.5,z" with the default fallback gives 1.5 and 0 under an invariant-style
        /// culture.
        /// </summary>
        public static IEnumerable<float> AttrEnumerableParse(
            this BinaryPacker.Element element,
            string key,
            IEnumerable<float> defaultValue = null,
            float fallback = 0f
        ) => element.AttrEnumerable(key, defaultValue, s => float.TryParse(s, out float f) ? f : fallback);

        /// <summary>
        /// The blank check happens before ColorUtilities.Color is called, and defaultValue is also
        /// passed on to it. The default Color has every channel at 0, which is transparent black.
        /// </summary>
        public static Color AttrColor(this BinaryPacker.Element element, string key, Color defaultValue = default) {
            string s = element.Attr(key, null);
            return string.IsNullOrWhiteSpace(s) ? defaultValue : ColorUtilities.Color(s, defaultValue);
        }

        /// <summary>
        /// A blank attribute returns defaultValue, which may be null. Otherwise the whole unsplit
        /// string goes to ColorUtilities.Colors together with defaultValue.
        /// </summary>
        public static IEnumerable<Color> AttrColors(this BinaryPacker.Element element, string key, IEnumerable<Color> defaultValue = null) {
            string s = element.Attr(key, null);
            return string.IsNullOrWhiteSpace(s) ? defaultValue : ColorUtilities.Colors(s, defaultValue);
        }

        /// <summary>
        /// Returns null when the attribute is blank and no default is given, so callers must check
        /// the result before invoking it.
        /// </summary>
        public static Ease.Easer AttrEaser(this BinaryPacker.Element element, string key, Ease.Easer defaultValue = null) {
            string s = element.Attr(key, null);
            return string.IsNullOrWhiteSpace(s) ? defaultValue : EaseUtilities.Easer(s, defaultValue);
        }

        /// <summary>
        /// Non-blank text goes to DepthUtilities.Depth together with defaultValue. A blank
        /// attribute gives defaultValue, which is 0 unless one is passed.
        /// </summary>
        public static int AttrDepth(this BinaryPacker.Element element, string key, int defaultValue = 0) {
            string s = element.Attr(key, null);
            return string.IsNullOrWhiteSpace(s) ? defaultValue : DepthUtilities.Depth(s, defaultValue);
        }

        #region Vectors

        /// <summary>
        /// Each component is a separate float attribute named from key plus a suffix, or a prefix
        /// when concatIsPrefix is set. Example: key "offset" reads "offsetX" and "offsetY", or
        /// "Xoffset" and "Yoffset" as prefixes. Each absent component falls back to its own
        /// default, so an element with only offsetY gives (defaultX, offsetY).
        /// </summary>
        public static Vector2 AttrVector2(this BinaryPacker.Element element,
            string key,
            float defaultX = 0f, float defaultY = 0f,
            string concatX = "X", string concatY = "Y",
            bool concatIsPrefix = false
        ) => new(
            element.AttrFloat(concatIsPrefix ? concatX + key : key + concatX, defaultX),
            element.AttrFloat(concatIsPrefix ? concatY + key : key + concatY, defaultY)
        );

        /// <summary>
        /// Works like the float-default overload but takes the per-component defaults from
        /// defaultValue, so passing Vector2.One makes any absent component 1.
        /// </summary>
        public static Vector2 AttrVector2(this BinaryPacker.Element element,
            string key,
            Vector2 defaultValue,
            string concatX = "X", string concatY = "Y",
            bool concatIsPrefix = false
        ) => new(
            element.AttrFloat(concatIsPrefix ? concatX + key : key + concatX, defaultValue.X),
            element.AttrFloat(concatIsPrefix ? concatY + key : key + concatY, defaultValue.Y)
        );

        /// <summary>
        /// Reads three attributes, key+X, key+Y and key+Z by default, and each one falls back to
        /// its default independently.
        /// </summary>
        public static Vector3 AttrVector3(this BinaryPacker.Element element,
            string key,
            float defaultX = 0f, float defaultY = 0f, float defaultZ = 0f,
            string concatX = "X", string concatY = "Y", string concatZ = "Z",
            bool concatIsPrefix = false
        ) => new(
            element.AttrFloat(concatIsPrefix ? concatX + key : key + concatX, defaultX),
            element.AttrFloat(concatIsPrefix ? concatY + key : key + concatY, defaultY),
            element.AttrFloat(concatIsPrefix ? concatZ + key : key + concatZ, defaultZ)
        );

        /// <summary>
        /// Takes the defaults from the matching components of defaultValue.
        /// </summary>
        public static Vector3 AttrVector3(this BinaryPacker.Element element,
            string key,
            Vector3 defaultValue,
            string concatX = "X", string concatY = "Y", string concatZ = "Z",
            bool concatIsPrefix = false
        ) => new(
            element.AttrFloat(concatIsPrefix ? concatX + key : key + concatX, defaultValue.X),
            element.AttrFloat(concatIsPrefix ? concatY + key : key + concatY, defaultValue.Y),
            element.AttrFloat(concatIsPrefix ? concatZ + key : key + concatZ, defaultValue.Z)
        );

        /// <summary>
        /// Reads four attributes with the suffixes X, Y, Z and W, and each one falls back
        /// independently.
        /// </summary>
        public static Vector4 AttrVector4(this BinaryPacker.Element element,
            string key,
            float defaultX = 0f, float defaultY = 0f, float defaultZ = 0f, float defaultW = 0f,
            string concatX = "X", string concatY = "Y", string concatZ = "Z", string concatW = "W",
            bool concatIsPrefix = false
        ) => new(
            element.AttrFloat(concatIsPrefix ? concatX + key : key + concatX, defaultX),
            element.AttrFloat(concatIsPrefix ? concatY + key : key + concatY, defaultY),
            element.AttrFloat(concatIsPrefix ? concatZ + key : key + concatZ, defaultZ),
            element.AttrFloat(concatIsPrefix ? concatW + key : key + concatW, defaultW)
        );

        /// <summary>
        /// Takes the defaults from the matching components of defaultValue.
        /// </summary>
        public static Vector4 AttrVector4(this BinaryPacker.Element element,
            string key,
            Vector4 defaultValue,
            string concatX = "X", string concatY = "Y", string concatZ = "Z", string concatW = "W",
            bool concatIsPrefix = false
        ) => new(
            element.AttrFloat(concatIsPrefix ? concatX + key : key + concatX, defaultValue.X),
            element.AttrFloat(concatIsPrefix ? concatY + key : key + concatY, defaultValue.Y),
            element.AttrFloat(concatIsPrefix ? concatZ + key : key + concatZ, defaultValue.Z),
            element.AttrFloat(concatIsPrefix ? concatW + key : key + concatW, defaultValue.W)
        );

        /// <summary>
        /// The components go into the Quaternion as read, without normalisation. With every default
        /// at 0, an element that lacks all four attributes gives a zero quaternion, not the
        /// identity, which has W = 1.
        /// </summary>
        public static Quaternion AttrQuaternion(this BinaryPacker.Element element,
            string key,
            float defaultX = 0f, float defaultY = 0f, float defaultZ = 0f, float defaultW = 0f,
            string concatX = "X", string concatY = "Y", string concatZ = "Z", string concatW = "W",
            bool concatIsPrefix = false
        ) => new(
            element.AttrFloat(concatIsPrefix ? concatX + key : key + concatX, defaultX),
            element.AttrFloat(concatIsPrefix ? concatY + key : key + concatY, defaultY),
            element.AttrFloat(concatIsPrefix ? concatZ + key : key + concatZ, defaultZ),
            element.AttrFloat(concatIsPrefix ? concatW + key : key + concatW, defaultW)
        );

        /// <summary>
        /// Takes the defaults from defaultValue, so passing Quaternion.Identity leaves an absent W
        /// at 1.
        /// </summary>
        public static Quaternion AttrQuaternion(this BinaryPacker.Element element,
            string key,
            Quaternion defaultValue,
            string concatX = "X", string concatY = "Y", string concatZ = "Z", string concatW = "W",
            bool concatIsPrefix = false
        ) => new(
            element.AttrFloat(concatIsPrefix ? concatX + key : key + concatX, defaultValue.X),
            element.AttrFloat(concatIsPrefix ? concatY + key : key + concatY, defaultValue.Y),
            element.AttrFloat(concatIsPrefix ? concatZ + key : key + concatZ, defaultValue.Z),
            element.AttrFloat(concatIsPrefix ? concatW + key : key + concatW, defaultValue.W)
        );

        /// <summary>
        /// Reads sixteen attributes, key+M11 through key+M44 row by row, and passes them to the
        /// Matrix constructor in that order. With every default at 0, an element that lacks them
        /// all gives the zero matrix, not Matrix.Identity, so pass 1 for defaultM11, defaultM22,
        /// defaultM33 and defaultM44 to get the identity.
        /// </summary>
        public static Matrix AttrMatrix(this BinaryPacker.Element element,
            string key,
            float defaultM11 = 0f, float defaultM12 = 0f, float defaultM13 = 0f, float defaultM14 = 0f,
            float defaultM21 = 0f, float defaultM22 = 0f, float defaultM23 = 0f, float defaultM24 = 0f,
            float defaultM31 = 0f, float defaultM32 = 0f, float defaultM33 = 0f, float defaultM34 = 0f,
            float defaultM41 = 0f, float defaultM42 = 0f, float defaultM43 = 0f, float defaultM44 = 0f,
            string concatM11 = "M11", string concatM12 = "M12", string concatM13 = "M13", string concatM14 = "M14",
            string concatM21 = "M21", string concatM22 = "M22", string concatM23 = "M23", string concatM24 = "M24",
            string concatM31 = "M31", string concatM32 = "M32", string concatM33 = "M33", string concatM34 = "M34",
            string concatM41 = "M41", string concatM42 = "M42", string concatM43 = "M43", string concatM44 = "M44",
            bool concatIsPrefix = false
        ) => new(
            element.AttrFloat(concatIsPrefix ? concatM11 + key : key + concatM11, defaultM11),
            element.AttrFloat(concatIsPrefix ? concatM12 + key : key + concatM12, defaultM12),
            element.AttrFloat(concatIsPrefix ? concatM13 + key : key + concatM13, defaultM13),
            element.AttrFloat(concatIsPrefix ? concatM14 + key : key + concatM14, defaultM14),
            element.AttrFloat(concatIsPrefix ? concatM21 + key : key + concatM21, defaultM21),
            element.AttrFloat(concatIsPrefix ? concatM22 + key : key + concatM22, defaultM22),
            element.AttrFloat(concatIsPrefix ? concatM23 + key : key + concatM23, defaultM23),
            element.AttrFloat(concatIsPrefix ? concatM24 + key : key + concatM24, defaultM24),
            element.AttrFloat(concatIsPrefix ? concatM31 + key : key + concatM31, defaultM31),
            element.AttrFloat(concatIsPrefix ? concatM32 + key : key + concatM32, defaultM32),
            element.AttrFloat(concatIsPrefix ? concatM33 + key : key + concatM33, defaultM33),
            element.AttrFloat(concatIsPrefix ? concatM34 + key : key + concatM34, defaultM34),
            element.AttrFloat(concatIsPrefix ? concatM41 + key : key + concatM41, defaultM41),
            element.AttrFloat(concatIsPrefix ? concatM42 + key : key + concatM42, defaultM42),
            element.AttrFloat(concatIsPrefix ? concatM43 + key : key + concatM43, defaultM43),
            element.AttrFloat(concatIsPrefix ? concatM44 + key : key + concatM44, defaultM44)
        );

        /// <summary>
        /// Takes each default from the matching field of defaultValue, so passing Matrix.Identity
        /// leaves every unset entry at its identity value.
        /// </summary>
        public static Matrix AttrMatrix(this BinaryPacker.Element element,
            string key,
            Matrix defaultValue,
            string concatM11 = "M11", string concatM12 = "M12", string concatM13 = "M13", string concatM14 = "M14",
            string concatM21 = "M21", string concatM22 = "M22", string concatM23 = "M23", string concatM24 = "M24",
            string concatM31 = "M31", string concatM32 = "M32", string concatM33 = "M33", string concatM34 = "M34",
            string concatM41 = "M41", string concatM42 = "M42", string concatM43 = "M43", string concatM44 = "M44",
            bool concatIsPrefix = false
        ) => new(
            element.AttrFloat(concatIsPrefix ? concatM11 + key : key + concatM11, defaultValue.M11),
            element.AttrFloat(concatIsPrefix ? concatM12 + key : key + concatM12, defaultValue.M12),
            element.AttrFloat(concatIsPrefix ? concatM13 + key : key + concatM13, defaultValue.M13),
            element.AttrFloat(concatIsPrefix ? concatM14 + key : key + concatM14, defaultValue.M14),
            element.AttrFloat(concatIsPrefix ? concatM21 + key : key + concatM21, defaultValue.M21),
            element.AttrFloat(concatIsPrefix ? concatM22 + key : key + concatM22, defaultValue.M22),
            element.AttrFloat(concatIsPrefix ? concatM23 + key : key + concatM23, defaultValue.M23),
            element.AttrFloat(concatIsPrefix ? concatM24 + key : key + concatM24, defaultValue.M24),
            element.AttrFloat(concatIsPrefix ? concatM31 + key : key + concatM31, defaultValue.M31),
            element.AttrFloat(concatIsPrefix ? concatM32 + key : key + concatM32, defaultValue.M32),
            element.AttrFloat(concatIsPrefix ? concatM33 + key : key + concatM33, defaultValue.M33),
            element.AttrFloat(concatIsPrefix ? concatM34 + key : key + concatM34, defaultValue.M34),
            element.AttrFloat(concatIsPrefix ? concatM41 + key : key + concatM41, defaultValue.M41),
            element.AttrFloat(concatIsPrefix ? concatM42 + key : key + concatM42, defaultValue.M42),
            element.AttrFloat(concatIsPrefix ? concatM43 + key : key + concatM43, defaultValue.M43),
            element.AttrFloat(concatIsPrefix ? concatM44 + key : key + concatM44, defaultValue.M44)
        );

        #endregion
    }
}
