using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace ContortHelper
{
    /// <summary>
    /// This entity is responsible for flickering on and off a light along a path.
    /// </summary>
    [CustomEntity("ContortHelper/FlickerLightSourcePath")]
    public class FlickerLightSourcePath : FlickerLightSource
    {
        /// <summary>
        /// This allows you to create a <see cref="FlickerLightSourcePath"/>.
        /// </summary>
        /// <param name="position">This determines the position this entity should appear at.</param>
        /// <param name="color">This determines the color this light should appear.</param>
        /// <param name="alpha">This determines the light alpha.</param>
        /// <param name="radius">This determines the light radius.</param>
        /// <param name="startFade">This determines when the vertex light should start fading.</param>
        /// <param name="endFade">This determines when the vertex light should end fading.</param>
        /// <param name="durationOn">This determines how long the light should be on.</param>
        /// <param name="durationOff">This determines how long the light should be off.</param>
        /// <param name="startOn">This determines whether the light should start on.</param>
        /// <param name="node">This determines the position of the end point of the light.</param>
        /// <param name="moveSpeed">This determines the speed the light should move.</param>
        /// <param name="moveEaser">This determines the easer to use for moving the light.</param>
        public FlickerLightSourcePath(
            Vector2 position, Color color, float alpha, float radius, int startFade, int endFade,
            float durationOn, float durationOff, bool startOn, Vector2 node,
            float moveSpeed, Ease.Easer moveEaser
        ) : base(position, color, alpha, radius, startFade, endFade, durationOn, durationOff, startOn)
        {
            // Looping tween started at once. Each leg lasts moveSpeed seconds, so a larger value
            // moves slower. It runs separately from the flicker coroutine, so movement and on/off
            // timing do not sync.
            Tween tween = Tween.Create(Tween.TweenMode.Looping, moveEaser, moveSpeed, true);
            // position and node are captured at construction, so the endpoints never change.
            // goBack picks the direction. With no map node, node equals position and the light
            // stays still.
            tween.OnUpdate = t => Position = goBack ? Vector2.Lerp(node, position, t.Eased) : Vector2.Lerp(position, node, t.Eased);
            // Each completed leg flips goBack, so the light travels there and back repeatedly.
            tween.OnComplete = t => goBack = !goBack;
            Add(tween);
        }
        
        /// <summary>
        /// This allows you to create a <see cref="FlickerLightSourcePath"/>.
        /// </summary>
        /// <param name="data">The <see cref="EntityData"/> to use for the properties.</param>
        /// <param name="offset">This determines the offset to the entity position.</param>
        public FlickerLightSourcePath(EntityData data, Vector2 offset) : this(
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
                    : a.Equals("true", System.StringComparison.OrdinalIgnoreCase)),
            data.FirstNodeNullable(offset) ?? data.Position + offset,
            data.Float("moveSpeed", 1.181818f),
            EntityDatas.Easer(data, "moveEaser", Ease.CubeInOut)
        ) { }

        // This is used to determine which way to go
        private bool goBack;
    }
}
