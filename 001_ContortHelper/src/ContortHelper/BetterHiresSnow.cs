/*
 * Draws high-resolution snow with its own BetterParticle array while reusing HiresSnow's overlay
 * texture, scroll timer and overlay alpha, which it reaches through DynData by field name. The
 * constructor fills the particles and writes both textures into the base fields. Update runs the
 * base update, moves the particles and advances the timer. Render then draws the particles and the
 * scrolling overlay in one additive SpriteBatch pass.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Celeste;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using MonoMod.Utils;


namespace ContortHelper {
    [Obsolete("'HighResolutionParticleBackdrop' is obsolete")]
    public class BetterHiresSnow : HiresSnow {
        private struct BetterParticle {
            public float Scale;
            public Vector2 Position;
            public float Speed;
            public float Sin;
            public float Rotation;
            public Color Color;

            public void Reset(Vector2 direction) {
                float s = Calc.NextFloat(Calc.Random);
                // Raising the roll to the fourth power skews it toward zero, so most flakes are
                // small and nearly opaque: a roll of 0.5 becomes 0.0625, giving Scale 0.05 +
                // 0.0625 × 0.75 ≈ 0.097.
                s *= s * s * s;
                Scale = Calc.Map(s, 0f, 1f, 0.05f, 0.8f);
                Speed = Scale * Calc.Range(Calc.Random, 2500, 5000);
                Position = new Vector2(Calc.NextFloat(Calc.Random, Engine.Width), Calc.NextFloat(Calc.Random, Engine.Height));
                Sin = Calc.NextFloat(Calc.Random, (float) Math.PI*2);
                Rotation = Calc.NextFloat(Calc.Random, (float) Math.PI*2);
                // Larger flakes fade more: at s = 1 the colour is 80% of the way to transparent.
                Color = Color.Lerp(Color.White, Color.Transparent, s*0.8f);
            }
        }

        private readonly BetterParticle[] particles;
        
        public BetterHiresSnow(MTexture snow, MTexture overlay, int amount, float overlayAlpha = 0.45f) : base(overlayAlpha) {
            Logger.Log(LogLevel.Warn, "ContortHelper", "Using a deprecated class! BetterHiresSnow");
            particles = new BetterParticle[amount];
            ResetBetterParticles();
            // The textures go into the base class's own fields, which Render below reads back by
            // name.
            DynData<HiresSnow> selfData = new DynData<HiresSnow>(this);
            selfData["snow"] = snow;
            selfData["overlay"] = overlay;
        }

        private void ResetBetterParticles() {
            for (int i = 0; i < particles.Length; i++) {
                particles[i].Reset(Direction);
                particles[i].Position.X = Calc.NextFloat(Calc.Random, Engine.Width);
                particles[i].Position.Y = Calc.NextFloat(Calc.Random, Engine.Height);
            }
        }

        public override void Update(Scene scene) {
            base.Update(scene);
            DynData<HiresSnow> selfData = new DynData<HiresSnow>(this);
            if (AttachAlphaTo != null) {
                Alpha = AttachAlphaTo.Percent;
            }

            for (int i = 0; i < particles.Length; i++) {
                particles[i].Position += Direction * particles[i].Speed * Engine.DeltaTime;
                // Adds a vertical sway of up to 100 pixels per second, with its phase advanced by
                // elapsed time.
                particles[i].Position.Y += (float) (Math.Sin(particles[i].Sin) * 100.0) * Engine.DeltaTime;
                particles[i].Sin += Engine.DeltaTime;
                // Flakes more than 128 pixels outside the screen are re-rolled at a random
                // on-screen position with a new size and speed.
                if (particles[i].Position.X < -128f || particles[i].Position.X > Engine.Width + 128 || particles[i].Position.Y < -128f || particles[i].Position.Y > Engine.Height + 128) {
                    particles[i].Reset(Direction);
                }
            }

            // The unboxing cast needs the base timer field to hold a float; the value drives the
            // overlay scroll in Render.
            selfData["timer"] = (float) selfData["timer"] + Engine.DeltaTime;
        }
        
        [SuppressMessage("ReSharper", "SuspiciousTypeConversion.Global")]
        public override void Render(Scene scene) {
            DynData<HiresSnow> selfData = new DynData<HiresSnow>(this);
            float length = Calc.Clamp(Direction.Length(), 0f, 20f);
            float angle = 0f;
            Vector2 scale = Vector2.One;
            // Above a direction length of 1, all flakes share the wind angle and are stretched: at
            // length 10 the scale is (10, 0.2 + 0.5 × 0.8 = 0.6), and at the clamped 20 it is (20,
            // 0.2).
            if (length > 1f) {
                angle = Calc.Angle(Direction);
                scale = new Vector2(length, 0.2f + (1f - length / 20f) * 0.8f);
            }

            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearWrap, null, null, null, Engine.ScreenMatrix);
            float alpha = Alpha * ParticleAlpha;

            for (int i = 0; i < particles.Length; i++) {
                Color color = particles[i].Color;
                float rotation = particles[i].Rotation;
                // Alpha above 1 leaves colours unscaled rather than brightening them.
                if (alpha < 1f) {
                    color *= alpha;
                }

                ((MTexture) selfData["snow"]).DrawCentered(particles[i].Position, color, scale * particles[i].Scale, length > 1f ? angle : rotation);
            }

            // The wrapping sampler lets the negative, timer-based source offset tile the overlay
            // across a 1920×1080 region, scrolling 32 px/s horizontally and 20 px/s vertically,
            // tinted by Alpha times the base overlayAlpha.
            Draw.SpriteBatch.Draw(((MTexture) selfData["overlay"]).Texture.Texture_Safe, Vector2.Zero, new Rectangle(-(int) ((float) selfData["timer"] * 32f % ((MTexture) selfData["overlay"]).Width), -(int) ((float) selfData["timer"] * 20f % ((MTexture) selfData["overlay"]).Height), 1920, 1080), Color.White * (Alpha * (float) selfData["overlayAlpha"]));
            Draw.SpriteBatch.End();
        }
    }
}
