/*
 * Holds the mod's one setting, a TimeStop control, defaulting to left shoulder or T.
 */
using Microsoft.Xna.Framework.Input;

namespace Celeste.Mod.Pelrelio {
    public class PelrelioSettings : EverestModuleSettings {
        [DefaultButtonBinding(Buttons.LeftShoulder, Keys.T)]
        public ButtonBinding TimeStop { get; set; }
    }
}
