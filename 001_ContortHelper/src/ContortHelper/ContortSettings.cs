using Celeste.Mod;

namespace ContortHelper {
    /// <summary>
    /// The player's settings: each turns a kind of effect on or off.
    /// </summary>
    public class ContortSettings : EverestModuleSettings {
        public bool CustomEffects { get; set; } = true;
        public bool LightningEffects { get; set; } = true;
        public bool WipeEffects { get; set; } = true;
        public bool GlitchEffects { get; set; } = true;
        public bool AnxietyEffects { get; set; } = true;
        public bool RumbleEffects { get; set; } = true;
        public bool ShakeEffects { get; set; } = true;
        public bool FreezeEffects { get; set; } = true;
        public bool FlashEffects { get; set; } = true;

        /// <summary>An effect runs when its setting is on.</summary>
        public static bool CanContinue(bool setting) => setting;

        /// <summary>An effect runs when its setting is on, or always when it is needed.</summary>
        public static bool CanContinue(bool setting, bool needed) => setting || needed;

        /// <summary>An effect runs when its setting is on, or always when it neither flashes (epileptic) nor shakes.</summary>
        public static bool CanContinue(bool setting, bool epileptic, bool shaky) => setting || !epileptic && !shaky;
    }
}
