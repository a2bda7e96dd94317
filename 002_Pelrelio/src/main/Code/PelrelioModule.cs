using Celeste.Mod.Pelrelio.HealingHands;

namespace Celeste.Mod.Pelrelio
{
    public class PelrelioModule : EverestModule {
        public static PelrelioModule Instance;

        public PelrelioModule() {
            Instance = this;
        }

        public static PelrelioSession Session => (PelrelioSession) Instance._Session;
        public static PelrelioSettings Settings => (PelrelioSettings) Instance._Settings;

        public override void Load() {
            BoostCapModifier.OnLoad();
            BoostCapTrigger.Load();
            BoostPad.OnLoad();
            FixedSpeedTrigger.Load();
        }

        public override void Unload() {
            BoostCapModifier.OnUnload();
            BoostCapTrigger.Unload();
            BoostPad.OnUnload();
            FixedSpeedTrigger.Unload();
        }

    }
}
