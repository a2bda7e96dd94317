using System;
using Celeste;
using Celeste.Mod;
using Monocle;

namespace ContortHelper {
    /// <summary>
    /// The module Everest loads: holds the settings and joins <see cref="EffectsManager"/> to the level's rendering.
    /// </summary>
    public class ContortModule : EverestModule {
        public static ContortModule Instance;

        public static ContortSettings Settings => (ContortSettings) Instance._Settings;

        public override Type SettingsType => typeof(ContortSettings);

        public ContortModule() {
            Instance = this;
        }

        public override void Load() {
            On.Celeste.GameplayRenderer.Render += OnGameplayRender;
        }

        public override void Unload() {
            On.Celeste.GameplayRenderer.Render -= OnGameplayRender;
        }

        /// <summary>
        /// Draws the gameplay, then applies the added effects to the gameplay buffer.
        /// </summary>
        private static void OnGameplayRender(On.Celeste.GameplayRenderer.orig_Render orig, GameplayRenderer self, Scene scene) {
            orig(self, scene);
            EffectsManager.Apply();
        }
    }
}
