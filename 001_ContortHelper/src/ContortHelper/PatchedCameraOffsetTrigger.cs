/*
 * Wraps CameraOffsetTrigger so its enter, stay and leave handling runs only when a non-null,
 * living player is passed; construction logs a warning.
 */
using System;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;


namespace ContortHelper {
    [CustomEntity("ContortHelper/PatchedCameraOffsetTrigger")]
    [Obsolete("Unneeded")]
    public class PatchedCameraOffsetTrigger : CameraOffsetTrigger {
        public PatchedCameraOffsetTrigger(EntityData data, Vector2 offset) : base(data, offset) {
            Logger.Log(LogLevel.Warn, "ContortHelper", "Using a deprecated class! PatchedCameraOffsetTrigger");
        }

        public override void OnEnter(Player player) {
            // Skipping the base call for a dead player means this trigger leaves the camera offset
            // alone once the player has died.
            if (player == null || player.Dead) return;
            base.OnEnter(player);
        }

        public override void OnStay(Player player) {
            if (player == null || player.Dead) return;
            base.OnStay(player);
        }

        public override void OnLeave(Player player) {
            if (player == null || player.Dead) return;
            base.OnLeave(player);
        }
    }
}
