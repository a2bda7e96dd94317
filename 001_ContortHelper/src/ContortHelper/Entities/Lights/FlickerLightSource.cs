/*
 * A light that blinks by switching its vertex light and bloom alpha between the configured alpha
 * and zero. The constructor shows the light lit or dark according to startOn. When no cycle is
 * running, Update adds a coroutine that waits for the current phase's duration, swaps the light,
 * waits for the other phase's duration and swaps it back. The active flag, shared by Update and
 * the coroutine, keeps Update from adding another cycle while one is running.
 */
using System.Collections;
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace ContortHelper
{
    /// <summary>
    /// This entity is responsible for flickering on and off a light.
    /// </summary>
    [CustomEntity("ContortHelper/FlickerLightSource", "ContortHelper/FlagFlickerLightSource", "ContortHelper/AdvanceFlagFlickerLightSource")]
    public class FlickerLightSource : LightSource
    {
        /// <summary>
        /// The starting alpha matches the phase that Invoke waits through first, so the first
        /// toggle does not jump.
        /// </summary>
        public FlickerLightSource(
            Vector2 position, Color color, float alpha, float radius, int startFade, int endFade,
            float durationOn, float durationOff, bool startOn
        ) : base(position, color, alpha, radius, startFade, endFade)
        {
            origAlpha = alpha;
            this.durationOn = durationOn;
            this.durationOff = durationOff;
            this.startOn = startOn;
            if (this.startOn)
            {
                Vertex.Alpha = origAlpha;
                Bloom.Alpha = origAlpha;
            }
            else
            {
                Vertex.Alpha = 0f;
                Bloom.Alpha = 0f;
            }
        }

        /// <summary>
        /// startOn is true only for "true" and is picked at random for "random", both compared
        /// ignoring case. It defaults to true when missing.
        /// </summary>
        public FlickerLightSource(EntityData data, Vector2 offset) : this(
            data.Position + offset,
            EntityDatas.Color(data, "color", Color.White),
            data.Float("alpha", 1f),
            data.Float("radius", 48f),
            data.Int("startFade", 24),
            data.Int("endFade", 48),
            data.Float("durationOn", 1f),
            data.Float("durationOff", 1f),
            EntityDatas.Func(data, "startOn", true,
                a => a.Equals("random", System.StringComparison.OrdinalIgnoreCase)
                    ? Calc.Choose(Calc.Random, true, false)
                    : a.Equals("true", System.StringComparison.OrdinalIgnoreCase))
        ) {}

        /// <summary>
        /// This method is responsible for setting the flicker logic.
        /// </summary>
        private IEnumerator Invoke()
        {
            active = true;
            // A zero duration skips the wait, so the swap happens in the same step. For example,
            // with startOn true, durationOn 1 and durationOff 0.5, the light stays lit for 1s,
            // goes dark for 0.5s, then lights again.
            if ((startOn ? durationOn : durationOff) != 0f)
                yield return (startOn ? durationOn : durationOff);
            if (!startOn)
            {
                Vertex.Alpha = origAlpha;
                Bloom.Alpha = origAlpha;
            }
            else
            {
                Vertex.Alpha = 0f;
                Bloom.Alpha = 0f;
            }

            if ((startOn ? durationOff : durationOn) != 0f)
                yield return (startOn ? durationOff : durationOn);
            if (startOn)
            {
                Vertex.Alpha = origAlpha;
                Bloom.Alpha = origAlpha;
            }
            else
            {
                Vertex.Alpha = 0f;
                Bloom.Alpha = 0f;
            }

            // Clearing the flag lets the next Update start a fresh cycle, which makes the blinking
            // repeat.
            active = false;
        }
        
        public override void Update()
        {
            base.Update();
            if (!active) Add(new Coroutine(Invoke()));
        }

        // These are the properties that are being used
        private readonly float origAlpha;
        private readonly float durationOn;
        private readonly float durationOff;
        private readonly bool startOn;

        // This variable is used to check whether there should be a coroutine running
        private bool active;
    }
}
