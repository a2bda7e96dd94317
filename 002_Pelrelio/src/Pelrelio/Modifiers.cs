/*
 * Adds boost-cap, boost-pad, wallbounce, launch-spring and fixed-speed mechanics to the player.
 * BoostCapTrigger writes horizontal and vertical caps into PelrelioModule.Session.
 * BoostCapModifier's hooks on the player's jump, climb and update methods read those caps through
 * ExcessBoost and add the part of the player's LiftSpeed that lies between the fixed 250/-130
 * limits and the caps. BoostPad is one source of that LiftSpeed, setting it on a player standing
 * on or riding it. FixedSpeedTrigger stores per-axis speed settings in the same session, and its
 * Player.Update hook enforces them before and after each update. Both triggers reset their session
 * values on save-and-quit while the player is inside one.
 */
using System;
using System.Linq;
using MonoMod;
using Celeste.Mod.Entities;
using Celeste;
using Celeste.Mod;
using MonoMod.Utils;
using Monocle;
using Microsoft.Xna.Framework;
using System.Reflection;

namespace Celeste.Mod.Pelrelio
{
    class BoostCapModifier
    {
        /// <summary>
        /// Limits that ExcessBoost measures against. The session caps default to these same values,
        /// so with default caps the extra boost is always zero.
        /// </summary>
        private const float vanillaXCap = 250f;
        private const float vanillaYCap = -130f;
        /// <summary>
        /// Reflected Player fields, filled in OnLoad. The hooks read or write them on every call,
        /// so OnLoad must run before any hooked method does.
        /// </summary>
        private static FieldInfo varJumpSpeedField;
        private static FieldInfo wasOnGround;
        private static FieldInfo onGround;

        /// <summary>
        /// Resolves the reflected fields first and then attaches the hooks. OnUnload detaches the
        /// same six hooks.
        /// </summary>
        public static void OnLoad()
        {
            varJumpSpeedField = GetInstanceField(typeof(Player), "varJumpSpeed");
            wasOnGround = GetInstanceField(typeof(Player), "wasOnGround");
            onGround = GetInstanceField(typeof(Player), "onGround");
            On.Celeste.Player.Jump += CustomJump;
            On.Celeste.Player.SuperJump += CustomSuperJump;
            On.Celeste.Player.SuperWallJump += CustomSuperWallJump;
            On.Celeste.Player.NormalUpdate += CustomNormalUpdate;
            On.Celeste.Player.ClimbUpdate += CustomClimbUpdate;
            On.Celeste.Player.WallJump += CustomWallJump;
        }

        public static void OnUnload()
        {
            On.Celeste.Player.Jump -= CustomJump;
            On.Celeste.Player.SuperJump -= CustomSuperJump;
            On.Celeste.Player.SuperWallJump -= CustomSuperWallJump;
            On.Celeste.Player.NormalUpdate -= CustomNormalUpdate;
            On.Celeste.Player.ClimbUpdate -= CustomClimbUpdate;
            On.Celeste.Player.WallJump -= CustomWallJump;
        }

        /// <summary>
        /// Looks up a field of any visibility, instance or static, by exact name. Type.GetField
        /// returns null when nothing matches.
        /// </summary>
        internal static FieldInfo GetInstanceField(Type type, string fieldName)
        {
            BindingFlags bindFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            return type.GetField(fieldName, bindFlags);
        }

        /// <summary>
        /// The boost is measured before orig runs and added after it, so it sits on top of whatever
        /// speed the vanilla jump sets.
        /// </summary>
        private static void CustomJump(On.Celeste.Player.orig_Jump orig, Player player, bool particles, bool playSfx)
        {
            Vector2 boost = ExcessBoost(player);
            orig.Invoke(player, particles, playSfx);
            player.Speed += boost;
            // Copies the boosted vertical speed into the private varJumpSpeed field, so that field
            // matches Speed.Y rather than the value orig stored.
            varJumpSpeedField.SetValue(player, player.Speed.Y);
        }

        private static void CustomSuperJump(On.Celeste.Player.orig_SuperJump orig, Player player)
        {
            Vector2 boost = ExcessBoost(player);
            // Ducking is read before orig, which can change it. When it is true the boost is
            // reshaped: for example, a boost of (100, -70) becomes (125, -35).
            bool forceVanilla = player.Ducking;
            orig.Invoke(player);
            if (forceVanilla)
            {
                player.Speed += new Vector2(boost.X * 1.25f, boost.Y * 0.5f);
            }
            else
            {
                player.Speed += boost;
            }
            varJumpSpeedField.SetValue(player, player.Speed.Y);
        }

        private static void CustomSuperWallJump(On.Celeste.Player.orig_SuperWallJump orig, Player player, int dir)
        {
            Vector2 boost = ExcessBoost(player);
            orig.Invoke(player, dir);
            player.Speed += boost;
            varJumpSpeedField.SetValue(player, player.Speed.Y);
        }

        private static int CustomNormalUpdate(On.Celeste.Player.orig_NormalUpdate orig, Player player)
        {
            // On every frame the player holds nothing and can dash, the excess of the current
            // LiftSpeed is added before the vanilla update.
            if (player.Holding == null && player.CanDash) { player.Speed += ExcessBoost(player); }
            bool leftRisingGround = false;
            // Detects the frame on which the player has just left ground that was moving upward
            // (negative lift Y) while not already rising. The ground flags are read before orig,
            // so they describe the state going into this update.
            if (player.LiftSpeed.Y < 0f && player.Speed.Y >= 0f)
            {
                if ((bool)wasOnGround.GetValue(player) && !(bool)onGround.GetValue(player)) { leftRisingGround = true; }
            }
            int i = orig.Invoke(player);
            // Only the vertical part is added after orig, and only on that leaving-ground frame.
            if (leftRisingGround) player.Speed.Y += ExcessBoost(player).Y;
            return i;
        }

        private static int CustomClimbUpdate(On.Celeste.Player.orig_ClimbUpdate orig, Player player)
        {
            // When jump is pressed and ducking does not block it, orig runs and no boost is added
            // here at all.
            if (Input.Jump.Pressed && (!player.Ducking || player.CanUnDuck)) return orig.Invoke(player);
            // Otherwise the boost goes on before orig if the player can dash or is not holding
            // grab. A second boost follows orig once stamina is at or below zero, so both can
            // apply on the same frame.
            if (player.CanDash || !Input.GrabCheck)
            {
                player.Speed += ExcessBoost(player);
            }
            int i = orig.Invoke(player);
            if (player.Stamina <= 0) player.Speed += ExcessBoost(player);
            return i;
        }

        private static void CustomWallJump(On.Celeste.Player.orig_WallJump orig, Player player, int dir)
        {
            Vector2 boost = ExcessBoost(player);
            orig.Invoke(player, dir);
            player.Speed += boost;
            varJumpSpeedField.SetValue(player, player.Speed.Y);
        }

        /// <summary>
        /// Returns the gap between LiftSpeed limited by the session caps and LiftSpeed limited by
        /// the 250/-130 limits. Horizontally it works on the absolute value and restores the sign
        /// at the end: a lift X of -400 with xCap 350 gives 350 - 250 = 100, returned as -100. With
        /// xCap 200 and a lift of 230 it gives 200 - 230 = -30, so a lower cap takes speed away.
        /// Vertically, where up is negative, a lift Y of -200 with yCap -300 gives -200 - (-130) =
        /// -70.
        /// </summary>
        private static Vector2 ExcessBoost(Actor actor)
        {
            var speed = actor.LiftSpeed;
            var x = Math.Abs(speed.X);
            var y = speed.Y;
                // If neither limit is exceeded, both minimums equal x and the difference would be
                // 0 anyway; the else branch simply sets it directly.
                if (x > vanillaXCap || x > PelrelioModule.Session.xCap)
                {
                    x = Math.Min(PelrelioModule.Session.xCap , x) - Math.Min(vanillaXCap, x);
                }
                else { x = 0f; }
                if (y < vanillaYCap || y < PelrelioModule.Session.yCap)
                {
                    y = Math.Max(PelrelioModule.Session.yCap , y) - Math.Max(vanillaYCap, y);
                }
                else { y = 0f; }
                return new Vector2(Math.Sign(speed.X) * x, y);
        }
    }

    [CustomEntity("pelrelio/boostcaptrigger")]
    [Tracked(false)]
    class BoostCapTrigger : Trigger
    {
        float xCap = vanillaXCap;
        float yCap = vanillaYCap;
        private const float vanillaXCap = 250f;
        private const float vanillaYCap = -130f;
        public BoostCapTrigger(EntityData data, Vector2 offset)
            : base(data, offset)
        {
            // The horizontal cap is stored positive and the vertical cap forced negative, whatever
            // sign the map gives. For example, a verticalCap of 200 becomes -200, matching
            // ExcessBoost's up-is-negative comparison.
            xCap = data.Float("horizontalCap", xCap);
            xCap = Math.Abs(xCap);
            yCap = data.Float("verticalCap", yCap);
            yCap = -1f * Math.Abs(yCap);
        }

        public static void Load()
        {
            Everest.Events.Level.OnExit += onLevelExit;
        }

        public static void Unload()
        {
            Everest.Events.Level.OnExit -= onLevelExit;
        }

        public override void OnEnter(Player player)
        {
            base.OnEnter(player);
            setModifiers(xCap, yCap);
        }

        public override void OnLeave(Player player)
        {
            base.OnLeave(player);
            // Leaving one trigger while still overlapping another keeps the current caps. A dead
            // player always gets them reset.
            if (!player.Dead && player.CollideCheck<BoostCapTrigger>()) return;
            setModifiers(vanillaXCap, vanillaYCap);
            return;
        }

        /// <summary>
        /// On save-and-quit from inside a trigger, the caps are reset so the session is not left
        /// holding this trigger's values.
        /// </summary>
        private static void onLevelExit(Level level, LevelExit exit, LevelExit.Mode mode, Session session, HiresSnow snow)
        {
            if (mode == LevelExit.Mode.SaveAndQuit)
            {
                var player = level.Tracker.GetEntity<Player>();
                if (player != null && player.CollideCheck<BoostCapTrigger>())
                {
                    setModifiers(vanillaXCap, vanillaYCap);
                }
            }
        }

        private static void setModifiers(float x = vanillaXCap, float y = vanillaYCap)
        {
            PelrelioModule.Session.xCap = x;
            PelrelioModule.Session.yCap = y;
        }
    }

    [CustomEntity("pelrelio/boostpad")]
    class BoostPad : Solid
    {
        int direction;
        Vector2 boostSpeed;
        EntityData myData;
        private MTexture[] textures = new MTexture[4];
        private Color outline = Color.WhiteSmoke;

        public BoostPad(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, true)
        {
            myData = data;
            // Direction 0 pushes right, 1 left, 2 up (negative Y) and 3 down; any other value
            // gives zero speed. Each case picks the textures for the pad's two halves.
            direction = data.Int("direction", 0);
            float boost = data.Float("speed", 250f);
            switch (direction)
            {
                case 0:
                    boostSpeed = new Vector2(boost, 0f);
                    textures[0] = GFX.Game["objects/pelrelio/boostpad/boostpad2"];
                    textures[1] = GFX.Game["objects/pelrelio/boostpad/boostpad1"];
                    break;

                case 1:
                    boostSpeed = new Vector2(-1f * boost, 0f);
                    textures[0] = GFX.Game["objects/pelrelio/boostpad/boostpad1"];
                    textures[1] = GFX.Game["objects/pelrelio/boostpad/boostpad2"];
                    break;

                case 2:
                    boostSpeed = new Vector2(0f, -1f * boost);
                    textures[0] = GFX.Game["objects/pelrelio/boostpad/boostpad1"];
                    textures[1] = GFX.Game["objects/pelrelio/boostpad/boostpad3"];
                    break;

                case 3:
                    boostSpeed = new Vector2(0f, boost);
                    textures[0] = GFX.Game["objects/pelrelio/boostpad/boostpad3"];
                    textures[1] = GFX.Game["objects/pelrelio/boostpad/boostpad1"];
                    break;

                default:
                    boostSpeed = new Vector2(0f, 0f);
                    textures[0] = textures[1] = GFX.Game["objects/pelrelio/boostpad/boostpad1"];
                    break;
            }
            // When the tile count across the push axis is odd (height for directions up to 1,
            // width for 2 and above), 4-pixel strips are cut from textures[0] and textures[1] for
            // the two outer edges. Render uses the same parity test, so the strips are only read
            // when they exist.
            if (direction <= 1 && (int)Height / 8 % 2 == 1)
                {
                textures[2] = textures[0].GetSubtexture(new Rectangle(0, 4, 8, 4));
                textures[3] = textures[1].GetSubtexture(new Rectangle(0, 0, 8, 4));
                }
            else if (direction >= 2 && (int)Width / 8 % 2 == 1)
                {
                textures[2] = textures[0].GetSubtexture(new Rectangle(4, 0, 4, 8));
                textures[3] = textures[1].GetSubtexture(new Rectangle(0, 0, 4, 8));
                }
        }

        public static void OnLoad()
        {
        }

        public static void OnUnload()
        {
        }

        public override void Update()
        {
            base.Update();
            Player player = base.Scene.Tracker.GetEntity<Player>();
            // The player counts as standing when not rising and overlapping the pad one pixel
            // above it, or when IsRiding reports true. LiftSpeed is overwritten on every such
            // frame.
            if (player != null && ((player.Speed.Y >= 0f && base.CollideCheck(player, base.Position - Vector2.UnitY)) || player.IsRiding(this)))
            {
                player.LiftSpeed = boostSpeed;
            }
        }

        public override void Render()
        {
            // Sizes are counted in whole 8-pixel tiles, so any remainder is not drawn, though the
            // outline still covers the full size.
            int width = (int)Width / 8;
            int height = (int)Height / 8;
            // Tiles are mirrored around the pad's center: textures[0] fills the first half and
            // textures[1] the second. For example, a height of 24 gives 3 tiles: a strip at 0-4,
            // textures[0] at 4-12, textures[1] at 12-20 and a strip at 20-24.
            if (direction <= 1)
            {
                for (int i = 0; i < width; i++)
                {
                    if (height % 2 == 1)
                    {
                        textures[2].Draw(Position + new Vector2(8 * i, 0));
                        textures[3].Draw(Position + new Vector2(8 * i, height * 8 - 4));
                    }
                    for (int j = 0; j < height / 2; j++)
                    {
                        textures[0].Draw(Position + new Vector2(8 * i, (height / 2f - j - 1) * 8));
                        textures[1].Draw(Position + new Vector2(8 * i, (height / 2f + j) * 8));
                    }
                }
            }
            else if (direction >= 2)
            {
                for (int i = 0; i < height; i++)
                {
                    if (width % 2 == 1)
                    {
                        textures[2].Draw(Position + new Vector2(0, 8 * i));
                        textures[3].Draw(Position + new Vector2(width * 8 - 4, 8 * i));
                    }
                    for (int j = 0; j < width / 2; j++)
                    {
                        textures[0].Draw(Position + new Vector2((width / 2f - j - 1) * 8, 8 * i));
                        textures[1].Draw(Position + new Vector2((width / 2f + j) * 8, 8 * i));
                    }
                }
            }
            Draw.HollowRect(Position.X, Position.Y, Width, Height, outline);
        }
    }

    [CustomEntity("pelrelio/dejankwallbounce")]
    [Tracked(false)]
    class DejankWallbounce : Trigger
    {
        /// <summary>
        /// Private Player field, read and written through reflection in OnStay.
        /// </summary>
        static readonly FieldInfo dashAttackTimer = typeof(Player).GetField("dashAttackTimer", BindingFlags.Instance | BindingFlags.NonPublic);

        float extraTime = 1f;

        public DejankWallbounce(EntityData data, Vector2 offset) : base(data, offset)
        {
            extraTime = data.Float("amount", 1f);
        }

        /// <summary>
        /// While the player is inside, rising and dash-attacking, the dash-attack timer is raised
        /// to at least the trigger's amount. Math.Max means a longer timer that is already running
        /// is never shortened.
        /// </summary>
        public override void OnStay(Player player)
        {
            base.OnStay(player);

            if (player.Speed.Y < 0f && player.DashAttacking)
            {
                float timer = (float)dashAttackTimer.GetValue(player);
                dashAttackTimer.SetValue(player, Math.Max(timer, extraTime));
            }
        }
    }

    [CustomEntity("pelrelio/fixedlaunchspring", "pelrelio/fixedlaunchspringleft", "pelrelio/fixedlaunchspringright")]
    [Tracked(false)]
    class FixedLaunchSpring : Spring
    {
        static readonly MethodInfo bounceAnimate = typeof(Spring).GetMethod("BounceAnimate", BindingFlags.Instance | BindingFlags.NonPublic);
        private float launchOffsetX;
        private float launchOffsetY;

        public FixedLaunchSpring(EntityData data, Vector2 offset) : base(data.Position + offset, getOrientation(data.Name), data.Bool("playerCanUse", true))
        {
            launchOffsetX = data.Float("launchOffsetX", 0f);
            launchOffsetY = data.Float("launchOffsetY", 0f);
            Collider pufferCollider = null;
            // Removes the base spring's player, holdable and puffer collider components (the first
            // exact-type match of each, breaking right after removal) and replaces them with the
            // handlers below. The puffer collider's shape is carried over to the new one.
            foreach (Component component in this)
            {
                if (component.GetType() == typeof(PlayerCollider))
                {
                    Remove(component);
                    break;
                }
            }
            foreach (Component component in this)
            {
                if (component.GetType() == typeof(HoldableCollider))
                {
                    Remove(component);
                    break;
                }
            }
            foreach (Component component in this)
            {
                if (component.GetType() == typeof(PufferCollider))
                {
                    pufferCollider = ((PufferCollider)component).Collider;
                    Remove(component);
                    break;
                }
            }
            // Without playerCanUse no player collider is added, so the player is never bounced;
            // holdables and puffers are always handled.
            if (data.Bool("playerCanUse", true)) Add(new PlayerCollider(onCollideFixed,null,null));
            Add(new HoldableCollider(onHoldableFixed, null));
            Add(new PufferCollider(onPufferFixed, null) {Collider = pufferCollider});
            // Rebuilds the base class's private sprite from spriteDirectory. The origin is set
            // after Play, so Width and Height come from the new idle frame, placing the origin at
            // bottom-center.
            Sprite sprite = new DynData<Spring>(this).Get<Sprite>("sprite");
            sprite.Reset(GFX.Game, data.Attr("spriteDirectory", "objects/pelrelio/fixedlaunchspring") +  "/");
            sprite.Add("idle", "", 0f, new int[]
            {
                0
            });
            sprite.Add("bounce", "", 0.07f, "idle", new int[]
            {
                0, 1, 2, 2, 2, 2, 2, 2, 2, 2, 2, 3, 4, 5
            });
            sprite.Add("disabled", "white", 0.07f);
            sprite.Play("idle", false, false);
            sprite.Origin.X = sprite.Width / 2;
            sprite.Origin.Y = sprite.Height;
        }

        /// <summary>
        /// An unknown entity name logs an error and falls back to Floor.
        /// </summary>
        private static Spring.Orientations getOrientation(string s)
        {
            if (s.Equals("pelrelio/fixedlaunchspring")) return Spring.Orientations.Floor;
            if (s.Equals("pelrelio/fixedlaunchspringleft")) return Spring.Orientations.WallLeft;
            if (s.Equals("pelrelio/fixedlaunchspringright")) return Spring.Orientations.WallRight;
            Logger.Log("Pelrelio", "Spring orientation error");
            return Spring.Orientations.Floor;
        }

        /// <summary>
        /// After a hit, the puffer is moved so that its edge sits one pixel beyond the spring face
        /// plus the offset. For example, with the spring top at 100 and launchOffsetY at -8, Y is
        /// set so that p.Bottom becomes 93, and X is set to CenterX + launchOffsetX.
        /// </summary>
        private void onPufferFixed(Puffer p)
        {
            if (p.HitSpring(this))
            {
                bounceAnimate.Invoke(this, new object[0]);
                if (Orientation == Spring.Orientations.Floor)
                {
                    p.MoveToX(base.CenterX + launchOffsetX, null);
                    p.MoveToY(base.Top + launchOffsetY - p.Bottom + p.Y + 1f, null);
                    return;
                }
                if (Orientation == Spring.Orientations.WallLeft)
                {
                    p.MoveToX(base.Right + launchOffsetX - p.Left + p.X - 1f, null);
                    p.MoveToY(base.CenterY + launchOffsetY, null);
                    return;
                }
                if (Orientation == Spring.Orientations.WallRight)
                {
                    p.MoveToX(base.Left + launchOffsetX - p.Right + p.X + 1f, null);
                    p.MoveToY(base.CenterY + launchOffsetY, null);
                }
            }
        }

        /// <summary>
        /// Uses the same placement as for puffers, but only holdables whose entity is an Actor are
        /// moved, and wall launches add 5 pixels to Y.
        /// </summary>
        private void onHoldableFixed(Holdable h)
        {
            if (h.HitSpring(this))
            {
                bounceAnimate.Invoke(this, new object[0]);
                Entity entity = h.Entity;
                Actor actor = null;
                if (entity is Actor)
                {
                    actor = (Actor)entity;
                }
                if(actor == null) return;
                if (Orientation == Spring.Orientations.Floor)
                {
                    actor.MoveToX(base.CenterX + launchOffsetX, null);
                    actor.MoveToY(base.Top + launchOffsetY - actor.Bottom + actor.Y + 1f, null);
                    return;
                }
                if (Orientation == Spring.Orientations.WallLeft)
                {
                    actor.MoveToX(base.Right + launchOffsetX - actor.Left + actor.X - 1f, null);
                    actor.MoveToY(base.CenterY + launchOffsetY + 5f, null);
                    return;
                }
                if (Orientation == Spring.Orientations.WallRight)
                {
                    actor.MoveToX(base.Left + launchOffsetX - actor.Right + actor.X + 1f, null);
                    actor.MoveToY(base.CenterY + launchOffsetY + 5f, null);
                }
            }
        }

        private void onCollideFixed(Player player)
        {
            // No bounce happens while the player's state machine is in state 9.
            if (player.StateMachine.State == 9) return;
            // Floor springs fire only when the player is not rising; left-wall springs fire when
            // Speed.X is at most 240, and right-wall springs when it is at least -240. After the
            // vanilla bounce the player is moved 2 pixels below the launch line and, for walls, 4
            // pixels out from the face.
            if (Orientation == Spring.Orientations.Floor)
            {
                if (player.Speed.Y >= 0f)
                {
                    bounceAnimate.Invoke(this, new object[0]);
                    player.SuperBounce(Top + launchOffsetY);
                    player.MoveToX(CenterX + launchOffsetX, null);
                    player.MoveToY(Top + launchOffsetY + 2, null);
                    return;
                }
            }
            else if (Orientation == Spring.Orientations.WallLeft)
            {
                if (player.Speed.X <= 240f)
                {
                    bounceAnimate.Invoke(this, new object[0]);
                    // Only this side rounds the bounce coordinates to whole numbers (ties to even)
                    // before calling SideBounce.
                    player.SideBounce(1, (float)Math.Round(Right + launchOffsetX, MidpointRounding.ToEven), (float)Math.Round(CenterY + launchOffsetY, MidpointRounding.ToEven));
                    player.MoveToX(Right + launchOffsetX + 4f);
                    player.MoveToY(CenterY + launchOffsetY + 2f, null);
                    return;
                }
            }
            else if (Orientation == Spring.Orientations.WallRight)
            {
                if (player.Speed.X >= -240f)
                {
                    bounceAnimate.Invoke(this, new object[0]);
                    player.SideBounce(-1, Left + launchOffsetX, CenterY + launchOffsetY);
                    player.MoveToX(Left + launchOffsetX - 4f, null);
                    player.MoveToY(CenterY + launchOffsetY + 2f, null);
                    return;
                }
            }
            else
            {
                Logger.Log("Cytadex", "Spring player launch orientation error");
            }
        }
    }

    [CustomEntity("pelrelio/fixedspeedtrigger")]
    [Tracked(false)]
    public class FixedSpeedTrigger : Trigger
    {
        float xSpeed = 0;
        float ySpeed = 0;

        /// <summary>
        /// Set forces the axis to the stored speed, Unset frees it, and Unchanged leaves whatever
        /// the session already holds.
        /// </summary>
        public enum FixedSpeedSetting
        {
            Set,
            Unset,
            Unchanged
        }

        FixedSpeedSetting xSet = FixedSpeedSetting.Unset;
        FixedSpeedSetting ySet = FixedSpeedSetting.Unset;

        public FixedSpeedTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
            xSpeed = data.Float("xSpeed", 0f);
            ySpeed = data.Float("ySpeed", 0f);
            xSet = getFixedSpeedSetting(data.Attr("xMovement", "unset"));
            ySet = getFixedSpeedSetting(data.Attr("yMovement", "unset"));
        }

        /// <summary>
        /// The comparison is case-insensitive. An unknown string logs an error and yields
        /// Unchanged, so that axis is left alone.
        /// </summary>
        private static FixedSpeedSetting getFixedSpeedSetting(string setting)
        {
            setting = setting.ToLower();
            if (setting == "set") return FixedSpeedSetting.Set;
            if (setting == "unset") return FixedSpeedSetting.Unset;
            if (setting == "unchanged") return FixedSpeedSetting.Unchanged;
            Logger.Log("Pelrelio", "FixedSpeed type error");
            return FixedSpeedSetting.Unchanged;
        }

        public static void Load()
        {
            Everest.Events.Level.OnExit += onLevelExit;
            On.Celeste.Player.Update += CustomPlayerUpdate;
        }

        public static void Unload()
        {
            Everest.Events.Level.OnExit -= onLevelExit;
            On.Celeste.Player.Update -= CustomPlayerUpdate;
        }

        public override void OnEnter(Player player)
        {
            base.OnEnter(player);
            setModifiers(xSet, ySet, xSpeed, ySpeed);
        }

        /// <summary>
        /// The settings are reapplied on every frame inside, so when triggers overlap, the last
        /// OnStay call of the frame wins.
        /// </summary>
        public override void OnStay(Player player)
        {
            base.OnStay(player);
            setModifiers(xSet, ySet, xSpeed, ySpeed);
        }

        public override void OnLeave(Player player)
        {
            base.OnLeave(player);
        }

        /// <summary>
        /// On save-and-quit from inside a trigger, both axes go back to Unset with speed 0.
        /// </summary>
        private static void onLevelExit(Level level, LevelExit exit, LevelExit.Mode mode, Session session, HiresSnow snow)
        {
            if (mode == LevelExit.Mode.SaveAndQuit)
            {
                var player = level.Tracker.GetEntity<Player>();
                if (player != null && player.CollideCheck<FixedSpeedTrigger>())
                {
                    setModifiers(FixedSpeedSetting.Unset, FixedSpeedSetting.Unset);
                }
            }
        }

        /// <summary>
        /// Writes the speed and the setting together for each axis that is not Unchanged. For
        /// example, xMovement "unchanged" with yMovement "set" and ySpeed -100 leaves X as it was
        /// and forces Y to -100.
        /// </summary>
        private static void setModifiers(FixedSpeedSetting myX, FixedSpeedSetting myY, float xSpd = 0f, float ySpd = 0f)
        {
            if (myX != FixedSpeedSetting.Unchanged)
            {
                PelrelioModule.Session.XSpeed = xSpd;
                PelrelioModule.Session.CurrentXSetting = myX;
            }
            if (myY != FixedSpeedSetting.Unchanged)
            {
                PelrelioModule.Session.YSpeed = ySpd;
                PelrelioModule.Session.CurrentYSetting = myY;
            }
        }

        /// <summary>
        /// The forced speed is written both before and after the vanilla update, so the update runs
        /// with it and any change the update makes to that axis is overwritten.
        /// </summary>
        private static void CustomPlayerUpdate(On.Celeste.Player.orig_Update orig, Player player)
        {
            if (PelrelioModule.Session.CurrentXSetting == FixedSpeedSetting.Set)
                player.Speed.X = PelrelioModule.Session.XSpeed;
            if (PelrelioModule.Session.CurrentYSetting == FixedSpeedSetting.Set)
                player.Speed.Y = PelrelioModule.Session.YSpeed;
            orig.Invoke(player);
            if (PelrelioModule.Session.CurrentXSetting == FixedSpeedSetting.Set)
                player.Speed.X = PelrelioModule.Session.XSpeed;
            if (PelrelioModule.Session.CurrentYSetting == FixedSpeedSetting.Set)
                player.Speed.Y = PelrelioModule.Session.YSpeed;
        }
    }
}
