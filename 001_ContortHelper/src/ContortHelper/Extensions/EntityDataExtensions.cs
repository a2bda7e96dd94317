using Celeste;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContortHelper {
    /// <summary>
    /// The <see cref="EntityData"/> twin of <see cref="BinaryPackerElements"/>: typed values read from map attributes, with their defaults.
    /// </summary>
    public static class EntityDatas {
        public static Color Color(this EntityData data, string key, Color defaultValue = default)
            => ColorUtilities.Color(data.Attr(key, null), defaultValue);

        /// <returns>The listed colours; <paramref name="defaultValue"/>, or none, when the attribute is empty.</returns>
        public static IEnumerable<Color> Colors(this EntityData data, string key, IEnumerable<Color> defaultValue = null)
            => ColorUtilities.Colors(data.Attr(key, null), defaultValue);

        public static Ease.Easer Easer(this EntityData data, string key, Ease.Easer defaultValue = null)
            => EaseUtilities.Easer(data.Attr(key, null), defaultValue);

        public static int Depth(this EntityData data, string key, int defaultValue = 0)
            => DepthUtilities.Depth(data.Attr(key, null), defaultValue);

        /// <returns><paramref name="function"/> of the attribute, or <paramref name="defaultValue"/> when it is empty.</returns>
        public static T Func<T>(this EntityData data, string key, T defaultValue, Func<string, T> function) {
            string s = data.Attr(key, null);
            return string.IsNullOrWhiteSpace(s) ? defaultValue : function(s);
        }

        /// <returns>The textures of the comma-separated paths, or of <paramref name="defaultPath"/> when the attribute is empty.</returns>
        public static IEnumerable<MTexture> Textures(this EntityData data, Atlas atlas, string key, string defaultPath) {
            string paths = data.Attr(key, null);
            return (string.IsNullOrWhiteSpace(paths) ? defaultPath : paths).Split(',').Select(path => atlas[path.Trim()]);
        }

        /// <returns>The comma-separated items; <paramref name="defaultValue"/>, or none, when the attribute is empty.</returns>
        public static IEnumerable<string> EnumerableParse(this EntityData data, string key, IEnumerable<string> defaultValue = null) {
            string s = data.Attr(key, null);
            return string.IsNullOrWhiteSpace(s) ? defaultValue ?? Enumerable.Empty<string>() : s.Split(',').Select(item => item.Trim());
        }

        public static Vector2 Vector2(this EntityData data,
            string key,
            float defaultX = 0f, float defaultY = 0f,
            string concatX = "X", string concatY = "Y",
            bool concatIsPrefix = false
        ) => new(
            data.Float(concatIsPrefix ? concatX + key : key + concatX, defaultX),
            data.Float(concatIsPrefix ? concatY + key : key + concatY, defaultY)
        );
    }
}
