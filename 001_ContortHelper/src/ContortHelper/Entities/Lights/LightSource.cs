using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace ContortHelper
{
    /// <summary>
    /// This entity is responsible for lighting things up including the background for <see cref="AdvanceFlagState"/>s.
    /// </summary>
    [CustomEntity("ContortHelper/LightSource", "ContortHelper/FlagLightSource", "ContortHelper/AdvanceFlagLightSource")]
    public class LightSource : Entity, ILight
    {
        /// <summary>
        /// alpha feeds both the vertex light and the bloom. radius applies only to the bloom, and
        /// startFade and endFade only to the vertex light.
        /// </summary>
        public LightSource(Vector2 position, Color color, float alpha, float radius, int startFade, int endFade) : base(position)
        {
            Add(Vertex = new VertexLight(color, alpha, startFade, endFade));
            Add(Bloom = new BloomPoint(alpha, radius));
        }

        /// <summary>
        /// All three entity ids listed on the class use this constructor with the same defaults.
        /// </summary>
        public LightSource(EntityData data, Vector2 offset) : this(
            data.Position + offset,
            EntityDatas.Color(data, "color", Color.White),
            data.Float("alpha", 1f),
            data.Float("radius", 48f),
            data.Int("startFade", 24),
            data.Int("endFade", 48)
        ) {}
        
        // These are the vertex and bloom that are being used
        protected readonly VertexLight Vertex;
        protected readonly BloomPoint Bloom;
    }
}
