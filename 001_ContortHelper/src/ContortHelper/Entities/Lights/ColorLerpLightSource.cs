using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace ContortHelper
{
    /// <summary>
    /// This entity is responsible for a light that lerp between colors.
    /// </summary>
    [CustomEntity("ContortHelper/ColorLerpLightSource")]
    public class ColorLerpLightSource : LightSource
    {
        /// <summary>
        /// This allows you to create a <see cref="ColorLerpLightSource"/>.
        /// </summary>
        /// <param name="position">This determines the position this entity should appear at.</param>
        /// <param name="color">This determines the color this light should appear.</param>
        /// <param name="alpha">This determines the light alpha.</param>
        /// <param name="radius">This determines the light radius.</param>
        /// <param name="startFade">This determines when the vertex light should start fading.</param>
        /// <param name="endFade">This determines when the vertex light should end fading.</param>
        /// <param name="colorB">This determines the color to use in the second state instead.</param>
        /// <param name="colorEaser">This determines the easer to use for lerping between colors.</param>
        /// <param name="inverted">This determines whether the colors should be inverted.</param>
        /// <param name="colorSpeed">This methods the alpha speed to use.</param>
        public ColorLerpLightSource(
            Vector2 position, Color color, float alpha, float radius, int startFade, int endFade, 
            Color colorB, Ease.Easer colorEaser, bool inverted, float colorSpeed
        ) : base(position, color, alpha, radius, startFade, endFade)
        {
            // The base color becomes the A endpoint of the cycle.
            colorA = color;
            this.colorB = colorB;
            this.colorEaser = colorEaser;
            this.inverted = inverted;
            this.colorSpeed = colorSpeed;
            // The vertex color starts white until the first Update sets the lerped color. Only the
            // vertex light's color changes here; the bloom has no color set.
            Vertex.Color = Color.White;
        }
        
        /// <summary>
        /// This allows you to create a <see cref="ColorLerpLightSource"/>.
        /// </summary>
        /// <param name="data">The <see cref="EntityData"/> to use for the properties.</param>
        /// <param name="offset">This determines the offset to the entity position.</param>
        public ColorLerpLightSource(EntityData data, Vector2 offset) : this(
            data.Position + offset,
            EntityDatas.Color(data, "colorA", Color.White),
            data.Float("alpha", 1f),
            data.Float("radius", 48f),
            data.Int("startFade", 24),
            data.Int("endFade", 48),
            EntityDatas.Color(data, "colorB", Color.White),
            EntityDatas.Easer(data, "colorEaser", Ease.CubeInOut),
            EntityDatas.Func(data, "inverted", false,
                a => a.Equals("random", System.StringComparison.OrdinalIgnoreCase)
                    ? Calc.Choose(Calc.Random, true, false)
                    : a.Equals("true", System.StringComparison.OrdinalIgnoreCase)),
            data.Float("colorSpeed", 1f)
        ) {}

        /// <summary>
        /// This method is responsible for updating the color part.
        /// </summary>
        public override void Update()
        {
            base.Update();
            // The phase works as in the alpha version. A full A to B to A cycle takes 2 /
            // colorSpeed seconds, so 2 seconds at speed 1. inverted swaps the endpoints so the
            // cycle starts at colorB.
            Vertex.Color = Color.Lerp(
                inverted ? colorB : colorA,
                inverted ? colorA : colorB,
                colorEaser(Calc.YoYo((Scene.TimeActive / 2f * colorSpeed) % 1f))
            );
        }

        // These are the properties being used
        private readonly Color colorA;
        private readonly Color colorB;
        private readonly Ease.Easer colorEaser;
        private readonly bool inverted;
        private readonly float colorSpeed;
    }
}
