/*
 * Registers the mod with Everest and exposes its session and settings as typed static properties
 * through the single Instance set in the constructor. Load attaches each feature's hooks and
 * events, and Unload removes them.
 */
using System;

namespace Celeste.Mod.Pelrelio
{
    public class PelrelioModule : EverestModule {
        public static PelrelioModule Instance;

        public PelrelioModule() {
            Instance = this;
        }

        public override Type SessionType => typeof(PelrelioSession);
        /// <summary>
        /// Casts the base session object, so it only works once the constructor has set Instance.
        /// </summary>
        public static PelrelioSession Session => (PelrelioSession) Instance._Session;

        public override Type SettingsType => typeof(PelrelioSettings);
        public static PelrelioSettings Settings => (PelrelioSettings) Instance._Settings;

        public override void Load() {
            BoostCapModifier.OnLoad();
            BoostCapTrigger.Load();
            BoostPad.OnLoad();
            FixedSpeedTrigger.Load();
            new TimePlayerSettings();
            TimePlayerSettings.OnLoad();
            HazardHooks.OnLoad();
            CustomRainBG.OnLoad();
            TimeGrabTrigger.Load();
            TimeRotateSpinner.OnLoad();
            TimeController.Load();
        }

        public override void Initialize() {
            HazardHooks.LoadOptionals();
        }

        /// <summary>
        /// Mirrors Load's list, apart from the TimePlayerSettings construction.
        /// </summary>
        public override void Unload() {
            BoostCapModifier.OnUnload();
            BoostCapTrigger.Unload();
            BoostPad.OnUnload();
            FixedSpeedTrigger.Unload();
            TimePlayerSettings.OnUnload();
            HazardHooks.OnUnload();
            CustomRainBG.OnUnload();
            TimeGrabTrigger.Unload();
            TimeRotateSpinner.OnUnload();
            TimeController.Unload();
        }

    }
}
