using System.Collections.Generic;
using Celeste;
using Celeste.Mod;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace ContortHelper {
    /// <summary>
    /// Holds the <see cref="CustomEffect"/>s applied, in order, to the gameplay buffer each frame.
    /// </summary>
    public static class EffectsManager {
        private static readonly List<CustomEffect> effects = new();
        private static readonly Dictionary<string, Effect> loaded = new();

        public static IReadOnlyList<CustomEffect> Effects => effects;

        /// <summary>
        /// Loads a compiled effect from the mod's content, once per path.
        /// </summary>
        /// <returns>The effect, or <c>null</c> (with a warning) for an empty or unknown path.</returns>
        public static Effect LoadEffect(string path) {
            if (string.IsNullOrWhiteSpace(path)) {
                Logger.Log(LogLevel.Warn, "ContortHelper", "No effect path given");
                return null;
            }
            if (loaded.TryGetValue(path, out Effect effect))
                return effect;
            ModAsset asset = Everest.Content.Get(path);
            if (asset?.Data == null) {
                Logger.Log(LogLevel.Warn, "ContortHelper", $"Effect '{path}' not found");
                return null;
            }
            return loaded[path] = new Effect(Engine.Graphics.GraphicsDevice, asset.Data);
        }

        /// <summary>
        /// Whether two effects are the same: the same object, or the same loaded <see cref="Effect"/>.
        /// </summary>
        private static bool Same(CustomEffect a, CustomEffect b) => a == b || a.Effect != null && a.Effect == b.Effect;

        public static void SafeAdd(CustomEffect effect) {
            if (!effects.Exists(e => Same(e, effect)))
                effects.Add(effect);
        }

        public static void SafeRemove(CustomEffect effect) => effects.RemoveAll(e => Same(e, effect));

        public static void SafeClear() => effects.Clear();

        /// <summary>
        /// Applies each added effect, in order, to <see cref="GameplayBuffers.Gameplay"/>.
        /// </summary>
        public static void Apply() {
            foreach (CustomEffect effect in effects)
                effect.Apply(GameplayBuffers.Gameplay);
        }
    }
}
