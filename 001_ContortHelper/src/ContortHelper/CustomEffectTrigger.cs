/*
 * Adds or removes one CustomEffect through EffectsManager each time the trigger's routine runs,
 * depending on its add attribute.
 */
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;


namespace ContortHelper {
    [CustomEntity("ContortHelper/CustomEffectTrigger")]
    public class CustomEffectTrigger : AbstractTrigger {
        private readonly CustomEffect effect;
        private readonly bool add;

        public CustomEffectTrigger(EntityData data, Vector2 offset, EntityID id) : base(data, offset, id) {
            // The effect is built once, so every activation adds or removes this same instance.
            effect = new CustomEffect(EffectsManager.LoadEffect(data.Attr("effect", null)), data.Bool("epileptic", true), data.Bool("shaky", true));
            add = data.Bool("add", true);
        }

        public override void Routine() {
            if (add) EffectsManager.SafeAdd(effect);
            else EffectsManager.SafeRemove(effect);
        }
    }
}
