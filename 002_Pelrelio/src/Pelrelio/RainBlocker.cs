using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Pelrelio
{
    /// <summary>
    /// An area where the drops of CustomRainBG stop.
    /// </summary>
    [CustomEntity("pelrelio/rainblocker")]
    [Tracked]
    class RainBlocker : Entity
    {
        public RainBlocker(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            Collider = new Hitbox(data.Width, data.Height);
        }
    }
}
