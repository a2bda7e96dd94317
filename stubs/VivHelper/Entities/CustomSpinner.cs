// Stand-in for the mod VivHelper's entity VivHelper.Entities.CustomSpinner: a round hazard that kills the player on touch.
using System.Runtime.CompilerServices;
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace VivHelper.Entities
{
    [CustomEntity("VivHelper/CustomSpinner")]
    public class CustomSpinner : Entity
    {
        public CustomSpinner(EntityData data, Vector2 offset)
            : base(data.Position + offset)
        {
            Collider = new Circle(6f);
            Add(new PlayerCollider(OnPlayer));
        }

        // Non-public instance method that other mods (Pelrelio) detour by reflection; kept out of inlining so the detour holds.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPlayer(Player player)
        {
            player.Die((player.Position - Position).SafeNormalize());
        }
    }
}
