using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace ContortHelper
{
    /// <summary>
    /// This entity is responsible for a light that lerp between alpha values.
    /// </summary>
    [CustomEntity("ContortHelper/AlphaLerpLightSource")]
    public class AlphaLerpLightSource : LightSource
    {
        /// <summary>
        /// This allows you to create a <see cref="AlphaLerpLightSource"/>.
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
        public AlphaLerpLightSource(
            Vector2 position, Color color, float alpha, float radius, int startFade, int endFade, 
            float alphaB, Ease.Easer alphaEaser, bool inverted, float alphaSpeed
        ) : base(position, color, alpha, radius, startFade, endFade)
        {
            // The base alpha becomes the A endpoint of the cycle.
            alphaA = alpha;
            this.alphaB = alphaB;
            this.alphaEaser = alphaEaser;
            this.inverted = inverted;
            this.alphaSpeed = alphaSpeed;
            // Both alphas start at 0. The first Update sets the real value, so nothing shows at
            // the constructor alpha.
            Vertex.Alpha = 0f;
            Bloom.Alpha = 0f;
        }
        
        /// <summary>
        /// This allows you to create a <see cref="AlphaLerpLightSource"/>.
        /// </summary>
        /// <param name="data">The <see cref="EntityData"/> to use for the properties.</param>
        /// <param name="offset">This determines the offset to the entity position.</param>
        public AlphaLerpLightSource(EntityData data, Vector2 offset) : this(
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
            data.Float("alphaSpeed", 1f)
        ) {}

        /// <summary>
        /// This method is responsible for updating the alpha part.
        /// </summary>
        public override void Update()
        {
            base.Update();
            // (TimeActive / 2 * alphaSpeed) % 1 is a phase from 0 to 1, and YoYo turns it into 0
            // to 1 and back. A full A to B to A cycle takes 2 / alphaSpeed seconds, so 2 seconds
            // at speed 1. inverted swaps the endpoints so the cycle starts at B. LerpClamp keeps
            // an overshooting easer inside the two alphas.
            float to = Calc.LerpClamp(
                inverted ? alphaB : alphaA,
                inverted ? alphaA : alphaB,
                alphaEaser(Calc.YoYo((Scene.TimeActive / 2f * alphaSpeed) % 1f))
            );
            // Vertex light and bloom always share the same alpha.
            Vertex.Alpha = to;
            Bloom.Alpha = to;
        }

        // These are the properties used for various things
        private readonly float alphaA;
        private readonly float alphaB;
        private readonly Ease.Easer alphaEaser;
        private readonly bool inverted;
        private readonly float alphaSpeed;
    }
}
