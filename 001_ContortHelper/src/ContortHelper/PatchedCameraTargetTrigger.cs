/*
 * Wraps CameraTargetTrigger and logs a warning on construction; each player callback passes to the
 * base only when the player exists and is not dead.
 */
using System;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;


namespace ContortHelper {
    [CustomEntity("ContortHelper/PatchedCameraTargetTrigger")]
    [Obsolete("Unneeded")]
    public class PatchedCameraTargetTrigger : CameraTargetTrigger {
        public PatchedCameraTargetTrigger(EntityData data, Vector2 offset) : base(data, offset) {
            Logger.Log(LogLevel.Warn, "ContortHelper", "Using a deprecated class! PatchedCameraTargetTrigger");
        }

        public override void OnEnter(Player player) {
            // Guards the base handler against a null or dead player; the same check repeats in
            // OnStay and OnLeave.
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
