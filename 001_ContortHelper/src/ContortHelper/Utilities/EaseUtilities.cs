using System.Reflection;
using Monocle;

namespace ContortHelper {
    public static class EaseUtilities {
        /// <summary>
        /// The <see cref="Ease"/> easer of that name (such as <c>CubeInOut</c>, any case), else <paramref name="defaultValue"/>.
        /// </summary>
        public static Ease.Easer Easer(string name, Ease.Easer defaultValue)
            => string.IsNullOrWhiteSpace(name)
                ? defaultValue
                : typeof(Ease).GetField(name.Trim(), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)?.GetValue(null) as Ease.Easer ?? defaultValue;
    }
}
