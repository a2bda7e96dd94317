/*
 * Makes a map backdrop drive the level's HiresSnow slot with a BetterHiresSnow built from the
 * backdrop's attributes. The snow fades in when the backdrop becomes visible and fades out when it
 * stops being visible. The active flag records which fade last ran, so each visibility change
 * starts one tween, and tweens are attached to the player, so one must exist. When the backdrop is
 * visible and no snow is present, the last block of Update installs snow at full values without
 * fading.
 */
using System;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;


namespace ContortHelper {
    [CustomBackdrop(new[] {"ContortHelper/HighResolutionParticleBackdrop"})]
    [Obsolete("This class essentially replaces possibly-fundamental code involving 'Celeste.Level' and should be redone")]
    public class HighResolutionParticleBackdrop : Backdrop {
        private readonly MTexture particle, overlay;
        private readonly int amount;
        private readonly float alpha;
        private readonly float particleAlpha;
        private readonly float overlayAlpha;
        private readonly Vector2 direction;
        private readonly bool move;
        private readonly Ease.Easer easer;
        private readonly float duration;
        // True after a fade-in or instant install; false after a fade-out starts or when the snow
        // is found missing.
        private bool active;

        public HighResolutionParticleBackdrop(BinaryPacker.Element child) {
            Logger.Log(LogLevel.Warn, "ContortHelper", "Using a deprecated class! HighResolutionParticleBackdrop");
            particle = BinaryPackerElements.AttrTexture(child, OVR.Atlas, "particle", "snow");
            overlay = BinaryPackerElements.AttrTexture(child, OVR.Atlas, "overlay", "overlay");
            amount = child.AttrInt("amount", 50);
            alpha = child.AttrFloat("alpha", 1);
            particleAlpha = child.AttrFloat("particleAlpha", 1);
            overlayAlpha = child.AttrFloat("overlayAlpha", 0.45f);
            direction = BinaryPackerElements.AttrVector2(child, "direction", -1, 0f);
            move = child.AttrBool("move", true);
            easer = BinaryPackerElements.AttrEaser(child, "easer", Ease.CubeInOut);
            duration = child.AttrFloat("duration", 1);
        }

        public override void Update(Scene scene) {
            base.Update(scene);

            Level l = (Level) scene;
            Player player = scene.Tracker.GetEntity<Player>();
            if (IsVisible(l) && !active && player != null) {
                // With move set, the snow is also added to the scene as an entity so the scene
                // updates it; otherwise it is only assigned to the level.
                if (l.HiresSnow == null)
                    if (move)
                        scene.Add(l.HiresSnow = new BetterHiresSnow(particle, overlay, amount, 0f));
                    else
                        l.HiresSnow = new BetterHiresSnow(particle, overlay, amount, 0f);
                HiresSnow snow = l.HiresSnow;
                DynData<HiresSnow> self = new DynData<HiresSnow>(snow);
                snow.Alpha = 0;
                snow.ParticleAlpha = 0;
                snow.Direction = Vector2.Zero;
                Tween t = Tween.Create(Tween.TweenMode.Oneshot, easer, duration, true);
                t.OnUpdate = t2 => {
                    snow.Alpha = Calc.LerpClamp(0, alpha, t2.Eased);
                    snow.ParticleAlpha = Calc.LerpClamp(0, particleAlpha, t2.Eased);
                    snow.Direction = Vector2.Lerp(Vector2.Zero, direction, t2.Eased);
                    // Starts each step from the value written on the previous step, so the overlay
                    // alpha approaches its target ahead of the eased curve.
                    self["overlayAlpha"] = Calc.LerpClamp((float) self["overlayAlpha"], overlayAlpha, t2.Eased);
                };
                // Hosting the tween on the player means it advances only while the player entity
                // is updating.
                player.Add(t);
                active = true;
            } else if (!IsVisible(l) && active && player != null) {
                HiresSnow snow = l.HiresSnow;
                DynData<HiresSnow> self = new DynData<HiresSnow>(snow);
                if (snow == null) {
                    active = false;
                    return;
                }

                Tween t = Tween.Create(Tween.TweenMode.Oneshot, easer, duration, true);
                t.OnUpdate = t2 => {
                    snow.Alpha = Calc.LerpClamp(snow.Alpha, 0, t2.Eased);
                    snow.ParticleAlpha = Calc.LerpClamp(snow.ParticleAlpha, 0, t2.Eased);
                    snow.Direction = Vector2.Lerp(snow.Direction, Vector2.Zero, t2.Eased);
                    self["overlayAlpha"] = Calc.LerpClamp((float) self["overlayAlpha"], 0, t2.Eased);
                };
                // Clearing the slot on completion lets the final block below, or the next fade-in,
                // build a new instance.
                t.OnComplete = t2 => l.HiresSnow = null;
                player.Add(t);
                active = false;
            }

            // Reached every frame; after a fade-in the slot is filled, so this acts only when the
            // backdrop is visible with an empty slot, such as when no player existed to run the
            // fade.
            if (!IsVisible(l) || l.HiresSnow != null) return;
            if (move)
                scene.Add(l.HiresSnow = new BetterHiresSnow(particle, overlay, amount, overlayAlpha));
            else
                l.HiresSnow = new BetterHiresSnow(particle, overlay, amount, overlayAlpha);

            HiresSnow hiresSnow = l.HiresSnow;
            hiresSnow.Alpha = alpha;
            hiresSnow.ParticleAlpha = particleAlpha;
            hiresSnow.Direction = direction;
            active = true;
        }
    }
}
