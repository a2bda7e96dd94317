/*
 * Runs EffectsManager.SafeClear whenever the trigger's routine fires, to clear the effects
 * EffectsManager holds; the trigger keeps no state of its own.
 */
using Celeste;
using Celeste.Mod.Entities;
using ContortHelper;
using Microsoft.Xna.Framework;
using MonoMod.Utils;


namespace ContortHelper {
    [CustomEntity("ContortHelper/ClearCustomEffectsTrigger")]
    public class ClearCustomEffectsTrigger : AbstractTrigger {
        public ClearCustomEffectsTrigger(EntityData data, Vector2 offset, EntityID id) : base(data, offset, id) {
        }

        public override void Routine() {
            EffectsManager.SafeClear();
        }
    }
}
