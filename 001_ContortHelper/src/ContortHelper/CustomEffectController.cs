/*
 * Keeps one CustomEffect registered with EffectsManager while this controller entity is in a
 * scene. It adds the effect on Added and SceneBegin and removes it on Removed and SceneEnd.
 */
using Celeste;
using Celeste.Mod.Entities;
using ContortHelper;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using MonoMod.Cil;


namespace ContortHelper {
    [CustomEntity("ContortHelper/CustomEffectController")]
    public class CustomEffectController : ControllerEntity {
        private readonly CustomEffect effect;
        
        public CustomEffectController(CustomEffect effect) {
            this.effect = effect;
        }

        /// <summary>
        /// Map construction loads the shader named by the effect attribute; epileptic and shaky
        /// default to true, and AlwaysActive stays false.
        /// </summary>
        public CustomEffectController(EntityData data, Vector2 offset) : this(new CustomEffect(EffectsManager.LoadEffect(data.Attr("effect", null)), data.Bool("epileptic", true), data.Bool("shaky", true))) {
        }

        public override void Added(Scene scene) {
            EffectsManager.SafeAdd(effect);
            base.Added(scene);
        }

        public override void Removed(Scene scene) {
            EffectsManager.SafeRemove(effect);
            base.Removed(scene);
        }
        
        public override void SceneBegin(Scene scene) {
            EffectsManager.SafeAdd(effect);
            base.SceneBegin(scene);
        }
        
        public override void SceneEnd(Scene scene) {
            EffectsManager.SafeRemove(effect);
            base.SceneEnd(scene);
        }
    }
}
