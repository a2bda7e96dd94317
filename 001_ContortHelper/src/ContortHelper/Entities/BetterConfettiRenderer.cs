/*
 * Simulates and draws one burst of confetti particles that launch upward, drift down with a sway,
 * fade out and then disappear. The constructor seeds every particle and records the longest
 * particle lifetime. Added plays the optional sound and starts a coroutine that removes the entity
 * once that lifetime has passed. Update moves and fades the particles each frame, and Render reads
 * the same particle array to draw a shadow and then the colored texture.
 */
using System;
using System.Collections;
using Celeste;
using Monocle;
using Microsoft.Xna.Framework;
using Calc = Monocle.Calc;

namespace ContortHelper {
    public class BetterConfettiRenderer : Entity, IConfetti {
        /// <summary>
        /// Per-particle state: Timer drives the sway phase, Percent runs from 0 to 1 over Duration
        /// seconds, and Approach is the sway radius, which grows only while the particle falls.
        /// </summary>
        private struct Confetti {
            public MTexture Texture;
            public Vector2 Position;
            public Vector2 Speed;
            public Color Color;
            public float Timer;
            public float Percent;
            public float Alpha;
            public float Approach;
            public float Duration;
        }

        public BetterConfettiRenderer(
            Vector2 position, string audioEvent, int amount, MTexture texture, Color[] colors, Vector2 offsetX,
            Vector2 offsetY,
            Vector2 duration, Vector2 fallSpread, Vector2 fallSpeed, float rotation
        ) : base(position) {
            this.audioEvent = audioEvent;
            this.fallSpread = fallSpread;
            this.fallSpeed = fallSpeed;
            this.rotation = rotation;
            particles = new Confetti[amount];
            for (int i = 0; i < particles.Length; i++) {
                particles[i].Texture = texture;
                particles[i].Position = position + new Vector2(Vectors.Range(offsetX), Vectors.Range(offsetY));
                // Launch direction is straight up (minus PiOver2, since screen Y points down),
                // tilted by up to half a radian either way, at 140 to 220 units per second.
                particles[i].Speed = Calc.AngleToVector(Calc.Range(Calc.Random, -0.5f, 0.5f) - MathHelper.PiOver2,
                    Calc.Range(Calc.Random, 140f, 220f));
                particles[i].Color = Calc.Choose(Calc.Random, colors)!;
                // A random starting phase keeps the particles from swaying in step.
                particles[i].Timer = Calc.NextFloat(Calc.Random);
                particles[i].Alpha = 1f;
                float range = Vectors.Range(duration);
                // maxDuration keeps the longest lifetime so the removal coroutine waits for the
                // last particle to finish.
                if (range > maxDuration)
                    maxDuration = range;
                particles[i].Duration = range;
            }
        }

        private Confetti[] particles;
        private readonly string audioEvent;
        private readonly Vector2 fallSpread;
        private readonly Vector2 fallSpeed;
        private readonly float rotation;
        private readonly float maxDuration;

        private IEnumerator Routine() {
            // A maxDuration of zero or less removes the renderer on the coroutine's first step.
            if (maxDuration > 0)
                yield return maxDuration;
            RemoveSelf(); // stop rendering confetti
        }

        public override void Added(Scene scene) {
            base.Added(scene);
            if (!string.IsNullOrWhiteSpace(audioEvent))
                Audio.Play(audioEvent, Position);
            Add(new Coroutine(Routine()));
        }

        public override void Update() {
            base.Update();
            for (int i = 0; i < particles.Length; i++) {
                particles[i].Position += particles[i].Speed * Engine.DeltaTime;
                // Each frame draws a fresh target from fallSpread and fallSpeed, so the drift
                // jitters. Vertical speed changes by at most 500 per second, so a launch at -180
                // reaches a fall speed of 20 in 0.4 seconds.
                particles[i].Speed.X = Calc.Approach(particles[i].Speed.X, Vectors.Range(fallSpread),
                    80f * Engine.DeltaTime);
                particles[i].Speed.Y = Calc.Approach(particles[i].Speed.Y, Vectors.Range(fallSpeed),
                    500f * Engine.DeltaTime);
                particles[i].Timer += Engine.DeltaTime;
                particles[i].Percent += Engine.DeltaTime / particles[i].Duration;
                // Alpha stays at 1 until 90% of the lifetime has passed, then falls linearly to 0.
                // With a 3 second duration, the fade runs from 2.7 to 3 seconds.
                particles[i].Alpha = Calc.ClampedMap(particles[i].Percent, 0.9f, 1f, 1f, 0f);
                // Approach grows toward 5 at 16 per second, so the sway reaches full width about
                // 0.3 seconds after the particle starts falling.
                if (particles[i].Speed.Y > 0)
                    particles[i].Approach = Calc.Approach(particles[i].Approach, 5f, Engine.DeltaTime * 16f);
            }
        }

        public override void Render() {
            base.Render();
            for (int i = 0; i < particles.Length; i++) {
                Vector2 position = particles[i].Position;
                float rotation;
                // Rising particles face along their velocity. Falling ones swing by sin(Timer *
                // rotation) radians, within ±1, and are pushed Approach units along that swung
                // downward angle, which gives a pendulum motion. With rotation 4, one swing cycle
                // takes about 1.57 seconds.
                if (particles[i].Speed.Y < 0)
                    rotation = Calc.Angle(particles[i].Speed);
                else {
                    rotation = (float) (Math.Sin(particles[i].Timer * this.rotation) * 1);
                    position += Calc.AngleToVector(MathHelper.PiOver2 + rotation, particles[i].Approach);
                }

                // The shadow is drawn one unit below at half the particle's alpha, and before the
                // colored pass so it sits underneath.
                particles[i].Texture.DrawCentered(position + Vector2.UnitY, Color.Black * (particles[i].Alpha * 0.5f),
                    1f, rotation);
                particles[i].Texture.DrawCentered(position, particles[i].Color * particles[i].Alpha, 1f, rotation);
            }
        }
    }
}
