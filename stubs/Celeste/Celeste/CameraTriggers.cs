// Stand-in for the game's camera triggers: they set the level's camera offset, or pull the player's camera
// toward an anchor, while the player is inside them. Offsets are in tiles of the screen (x 48, y 32 pixels).
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace Celeste {
    /// <summary>On enter, sets the level's camera offset to (cameraX × 48, cameraY × 32).</summary>
    [CustomEntity("cameraOffsetTrigger")]
    public class CameraOffsetTrigger : Trigger {
        public Vector2 CameraOffset;

        public CameraOffsetTrigger(EntityData data, Vector2 offset) : base(data, offset) =>
            CameraOffset = new Vector2(data.Float("cameraX") * 48f, data.Float("cameraY") * 32f);

        public override void OnEnter(Player player) {
            base.OnEnter(player);
            if (Scene is Level level) level.CameraOffset = CameraOffset;
        }
    }

    /// <summary>While the player is inside, pulls the camera toward the screen centred on the node, by lerpStrength
    /// (scaled by the player's place along positionMode); lets go on leave.</summary>
    [CustomEntity("cameraTargetTrigger")]
    public class CameraTargetTrigger : Trigger {
        public Vector2 Target;
        public float LerpStrength;
        public PositionModes PositionMode;
        public bool XOnly, YOnly;

        public CameraTargetTrigger(EntityData data, Vector2 offset) : base(data, offset) {
            Target = (data.Nodes.Length > 0 ? data.Nodes[0] + offset : Position) - new Vector2(160f, 90f);
            LerpStrength = data.Float("lerpStrength");
            PositionMode = data.Enum("positionMode", PositionModes.NoEffect);
            XOnly = data.Bool("xOnly");
            YOnly = data.Bool("yOnly");
        }

        public override void OnStay(Player player) {
            base.OnStay(player);
            player.CameraAnchor = Target;
            player.CameraAnchorLerp = Vector2.One * (LerpStrength * GetPositionLerp(player, PositionMode));
            player.CameraAnchorIgnoreX = YOnly;
            player.CameraAnchorIgnoreY = XOnly;
        }

        public override void OnLeave(Player player) {
            base.OnLeave(player);
            player.CameraAnchorLerp = Vector2.Zero;
            player.CameraAnchorIgnoreX = player.CameraAnchorIgnoreY = false;
        }
    }

    /// <summary>Like the target trigger, with a lerp strength of its own on each axis (lerpStrengthX, lerpStrengthY).</summary>
    [CustomEntity("cameraAdvanceTargetTrigger")]
    public class CameraAdvanceTargetTrigger : Trigger {
        public Vector2 Target;
        public Vector2 LerpStrength;
        public PositionModes PositionModeX, PositionModeY;

        public CameraAdvanceTargetTrigger(EntityData data, Vector2 offset) : base(data, offset) {
            Target = (data.Nodes.Length > 0 ? data.Nodes[0] + offset : Position) - new Vector2(160f, 90f);
            LerpStrength = new Vector2(data.Float("lerpStrengthX"), data.Float("lerpStrengthY"));
            PositionModeX = data.Enum("positionModeX", PositionModes.NoEffect);
            PositionModeY = data.Enum("positionModeY", PositionModes.NoEffect);
        }

        public override void OnStay(Player player) {
            base.OnStay(player);
            player.CameraAnchor = Target;
            player.CameraAnchorLerp = new Vector2(LerpStrength.X * GetPositionLerp(player, PositionModeX), LerpStrength.Y * GetPositionLerp(player, PositionModeY));
        }

        public override void OnLeave(Player player) {
            base.OnLeave(player);
            player.CameraAnchorLerp = Vector2.Zero;
        }
    }

    /// <summary>While the player is inside, sets the level's camera offset between offsetXFrom/offsetYFrom and offsetXTo/offsetYTo (in tiles
    /// as the offset trigger's) by the player's place along positionMode.</summary>
    [CustomEntity("smoothCameraOffsetTrigger")]
    public class SmoothCameraOffsetTrigger : Trigger {
        public Vector2 OffsetFrom, OffsetTo;
        public PositionModes PositionMode;

        public SmoothCameraOffsetTrigger(EntityData data, Vector2 offset) : base(data, offset) {
            OffsetFrom = new Vector2(data.Float("offsetXFrom") * 48f, data.Float("offsetYFrom") * 32f);
            OffsetTo = new Vector2(data.Float("offsetXTo") * 48f, data.Float("offsetYTo") * 32f);
            PositionMode = data.Enum("positionMode", PositionModes.NoEffect);
        }

        public override void OnStay(Player player) {
            base.OnStay(player);
            if (Scene is Level level) level.CameraOffset = Vector2.Lerp(OffsetFrom, OffsetTo, GetPositionLerp(player, PositionMode));
        }
    }
}
