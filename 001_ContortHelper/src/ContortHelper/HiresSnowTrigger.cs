/*
 * Turns a map trigger into a controller for the level's vanilla HiresSnow. Entering it either
 * clears the slot, or makes sure snow exists and fades it in from zero to the configured values.
 * Leaving it can fade the snow back out and clear the slot. Both tweens are components of the
 * trigger itself.
 */
using System;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;


namespace ContortHelper {
    [CustomEntity("ContortHelper/HiresSnowTrigger")]
    [Obsolete("A completely broken trigger")]
    public class HiresSnowTrigger : AbstractTrigger {
        private readonly float alpha;
        private readonly float particleAlpha;
        private readonly float overlayAlpha;
        private readonly Vector2 direction;
        private readonly bool move;
        private readonly Ease.Easer easer;
        private readonly float duration;
        private readonly bool revertOnLeave;
        private readonly bool remove;

        /// <summary>
        /// Attributes are read with no explicit defaults, so missing ones fall back to EntityData's
        /// zero and false values.
        /// </summary>
        public HiresSnowTrigger(EntityData data, Vector2 offset, EntityID id) : base(data, offset, id) {
            Logger.Log(LogLevel.Warn, "ContortHelper", "Using a deprecated class! HiresSnowTrigger");
            alpha = data.Float("alpha");
            particleAlpha = data.Float("particleAlpha");
            overlayAlpha = data.Float("overlayAlpha");
            direction = EntityDatas.Vector2(data, "direction");
            move = data.Bool("move");
            easer = EntityDatas.Easer(data, "easer");
            duration = data.Float("duration");
            revertOnLeave = data.Bool("revertOnLeave");
            remove = data.Bool("remove");
        }

        public override void Routine() {
            if (remove) {
                ((Level) Scene).HiresSnow = null;
            } else {
                // Existing snow is reused, but its alpha and direction are reset to zero before
                // the fade-in.
                if (((Level) Scene).HiresSnow == null)
                    if (move) {
                        // With move set, the new snow is also added to the scene as an entity;
                        // otherwise it is only stored on the level.
                        HiresSnow snow = new HiresSnow(0);
                        ((Level) Scene).HiresSnow = snow;
                        Scene.Add(snow);
                    } else {
                        ((Level) Scene).HiresSnow = new HiresSnow(0);
                    }

                HiresSnow hiresSnow = ((Level) Scene).HiresSnow;
                DynData<HiresSnow> self = new DynData<HiresSnow>(hiresSnow);
                hiresSnow.Alpha = 0;
                hiresSnow.ParticleAlpha = 0;
                hiresSnow.Direction = Vector2.Zero;
                Tween t = Tween.Create(Tween.TweenMode.Oneshot, easer, duration, true);
                t.OnUpdate = t2 => {
                    hiresSnow.Alpha = Calc.LerpClamp(0, alpha, t2.Eased);
                    hiresSnow.ParticleAlpha = Calc.LerpClamp(0, particleAlpha, t2.Eased);
                    hiresSnow.Direction = Vector2.Lerp(Vector2.Zero, direction, t2.Eased);
                    // Unlike the other three values, the overlay lerp starts from the value
                    // written on the previous step.
                    self["overlayAlpha"] = Calc.LerpClamp((float) self["overlayAlpha"], overlayAlpha, t2.Eased);
                };
                Add(t);
            }
        }

        public override void OnLeave(Player player) {
            base.OnLeave(player);
            if (!revertOnLeave || ((Level) Scene).HiresSnow == null) return;
            HiresSnow hiresSnow = ((Level) Scene).HiresSnow;
            DynData<HiresSnow> self = new DynData<HiresSnow>(hiresSnow);
            Tween t = Tween.Create(Tween.TweenMode.Oneshot, easer, duration, true);
            t.OnUpdate = t2 => {
                // The fade-out starts from the configured targets rather than the current values,
                // so leaving mid-fade jumps to them first.
                hiresSnow.Alpha = Calc.LerpClamp(alpha, 0, t2.Eased);
                hiresSnow.ParticleAlpha = Calc.LerpClamp(particleAlpha, 0, t2.Eased);
                hiresSnow.Direction = Vector2.Lerp(direction, Vector2.Zero, t2.Eased);
                self["overlayAlpha"] = Calc.LerpClamp(overlayAlpha, 0, t2.Eased);
            };
            // Clearing the slot after fading lets the next entry create fresh snow.
            t.OnComplete = t2 => ((Level) Scene).HiresSnow = null;
            Add(t);
        }
    }
}
