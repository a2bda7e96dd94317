using Celeste;
using Microsoft.Xna.Framework;
using Monocle;

namespace ContortHelper {
    /// <summary>
    /// Spawns <see cref="BetterLightningStrike"/>s for the lightning triggers and controllers.
    /// </summary>
    public static class LightningStrikeTrigger {
        /// <summary>
        /// Adds a <see cref="BetterLightningStrike"/> at <paramref name="position"/> reaching down to the camera's bottom.
        /// </summary>
        public static void SpawnLightningStrike(Level level, Vector2 position, int depth, Color color, float alpha, float thickness, float speed)
            => level.Add(new BetterLightningStrike(position, Calc.Random.Next(), level.Camera.Bottom - position.Y, 0f, depth, color, alpha, thickness, speed));

        /// <summary>
        /// A random point across the camera's width, above its top.
        /// </summary>
        public static Vector2 RandomVisibleStrikePosition(Level level)
            => new(Calc.Range(Calc.Random, level.Camera.Left, level.Camera.Right), level.Camera.Top - 80f);
    }
}
