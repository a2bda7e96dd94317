using Microsoft.Xna.Framework;
using Monocle;

namespace ContortHelper {
    public static class Vectors {
        /// <summary>
        /// A random value between <paramref name="range"/>'s X and Y.
        /// </summary>
        public static float Range(Vector2 range) => Calc.Range(Calc.Random, range.X, range.Y);
    }
}
