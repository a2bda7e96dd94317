using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace ContortHelper
{
    /// <summary>
    /// This entity is responsible for a light that lerp between alpha values along a path.
    /// </summary>
    [CustomEntity("ContortHelper/AlphaLerpLightSourcePath")]
    public class AlphaLerpLightSourcePath : AlphaLerpLightSource
    {
        /// <summary>
        /// This allows you to create a <see cref="AlphaLerpLightSourcePath"/>.
        /// </summary>
        /// <param name="position">This determines the position this entity should appear at.</param>
        /// <param name="color">This determines the color this light should appear.</param>
        /// <param name="alpha">This determines the light alpha.</param>
        /// <param name="radius">This determines the light radius.</param>
        /// <param name="startFade">This determines when the vertex light should start fading.</param>
        /// <param name="endFade">This determines when the vertex light should end fading.</param>
        /// <param name="alphaB">This determines the alpha to use in the second state instead.</param>
        /// <param name="alphaEaser">This determines the easer to use for lerping between alpha values.</param>
        /// <param name="inverted">This determines whether the colors should be inverted.</param>
        /// <param name="alphaSpeed">This methods the alpha speed to use.</param>
        /// <param name="node">This determines the position of the end point of the light.</param>
        /// <param name="moveSpeed">This determines the speed the light should move.</param>
        /// <param name="moveEaser">This determines the easer to use for moving the light.</param>
        public AlphaLerpLightSourcePath(
            Vector2 position, Color color, float alpha, float radius, int startFade, int endFade,
            float alphaB, Ease.Easer alphaEaser, bool inverted, float alphaSpeed, Vector2 node,
            float moveSpeed, Ease.Easer moveEaser
        ) : base(position, color, alpha, radius, startFade, endFade, alphaB, alphaEaser, inverted, alphaSpeed)
        {
            // Looping tween started at once. Each leg lasts moveSpeed seconds, so a larger value
            // moves slower. The default 1.181818 gives about 1.18 seconds per leg.
            Tween tween = Tween.Create(Tween.TweenMode.Looping, moveEaser, moveSpeed, true);
            // position and node are captured at construction, so the endpoints never change.
            // goBack picks the direction; both legs use the same eased t. With no map node, node
            // equals position and the light stays still while the tween keeps running.
            tween.OnUpdate = t => Position = goBack ? Vector2.Lerp(node, position, t.Eased) : Vector2.Lerp(position, node, t.Eased);
            // Each completed leg flips goBack, so the light goes from position to node, then back,
            // and repeats.
            tween.OnComplete = t => goBack = !goBack;
            // Adding the tween as a component makes it update with the entity, alongside the alpha
            // cycle from the base class.
            Add(tween);
        }
        
        /// <summary>
        /// This allows you to create a <see cref="AlphaLerpLightSourcePath"/>..
        /// </summary>
        /// <param name="data">The <see cref="EntityData"/> to use for the properties.</param>
        /// <param name="offset">This determines the offset to the entity position.</param>
        public AlphaLerpLightSourcePath(EntityData data, Vector2 offset) : this(
            data.Position + offset,
            EntityDatas.Color(data, "color", Color.White),
            data.Float("alphaA", 0.5f),
            data.Float("radius", 48f),
            data.Int("startFade", 24),
            data.Int("endFade", 48),
            data.Float("alphaB", 1f),
            EntityDatas.Easer(data, "alphaEaser", Ease.CubeInOut),
            EntityDatas.Func(data, "inverted", false,
                a => a.Equals("random", System.StringComparison.OrdinalIgnoreCase)
                    ? Calc.Choose(Calc.Random, true, false)
                    : a.Equals("true", System.StringComparison.OrdinalIgnoreCase)),
            data.Float("alphaSpeed", 1f),
            data.FirstNodeNullable(offset) ?? data.Position + offset,
            data.Float("moveSpeed", 1.181818f),
            EntityDatas.Easer(data, "moveEaser", Ease.CubeInOut)
        ) { }

        // This is used to determine which way to go
        private bool goBack;
    }
}
