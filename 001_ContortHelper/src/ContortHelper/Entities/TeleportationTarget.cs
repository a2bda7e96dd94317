using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace ContortHelper {
    /// <summary>
    /// Where a <see cref="TeleportationTrigger"/> with the same target tag puts the player.
    /// </summary>
    [Tracked]
    [CustomEntity("ContortHelper/TeleportationTarget")]
    public class TeleportationTarget : Entity {
        public readonly string TargetTag;

        public TeleportationTarget(EntityData data, Vector2 offset) : base(data.Position + offset) {
            TargetTag = data.Attr("targetTag");
            Collider = new Hitbox(8f, 8f);
        }
    }
}
