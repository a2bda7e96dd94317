// Stand-in for Celeste.Player: a plain platformer body. Its states run through the hookable state updates;
// it moves by its Speed and stops at solids, meets triggers and player colliders, and the camera follows it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste {
    public enum PlayerSpriteMode { Madeline, MadelineNoBackpack, Badeline }

    public class PlayerSprite : Sprite {
        /// <summary>
        /// The mode is ignored and every mode loads the same sprite path, unlike the game, which
        /// picks the sprite set by the mode.
        /// </summary>
        public PlayerSprite(PlayerSpriteMode mode) : base(GFX.Game, "characters/player/") {
            Add("idle", "idle", 0.1f);
            Add("walk", "walk", 0.08f);
            Add("jumpFast", "jumpFast", 0.1f);
            Add("wallslide", "wallslide", 0.1f);
            Add("dash", "dash", 0.1f);
            Play("idle");
            Origin = new Vector2(4f, 8f);
        }
    }

    public class PlayerHair : Component {
        public Color Color = Color.Red;
        public List<Vector2> Nodes = new List<Vector2> { Vector2.Zero, Vector2.Zero, Vector2.Zero };
        /// <summary>
        /// The sprite is ignored and the hair keeps three fixed nodes, unlike the game's hair,
        /// which follows the sprite.
        /// </summary>
        public PlayerHair(PlayerSprite sprite) : base(true, true) { }
    }

    [Tracked]
    public class Player : Actor {
        public enum IntroTypes { Transition, Respawn, WalkInRight, WalkInLeft, Jump, WakeUp, Fall, TempleMirrorVoid, None, ThinkForABit }

        public const int StNormal = 0, StClimb = 1, StDash = 2, StSwim = 3, StBoost = 4, StRedDash = 5, StHitSquash = 6, StLaunch = 7,
            StPickup = 8, StDreamDash = 9, StSummitLaunch = 10, StDummy = 11, StIntroRespawn = 14, StStarFly = 19;

        public Vector2 Speed;
        public Vector2 DashDir;
        public bool Dead { get; private set; }
        public int Dashes = 1;
        public int MaxDashes = 1;
        public float Stamina = 110f;
        public Facings Facing = Facings.Right;
        public bool AutoJump;
        public float AutoJumpTimer;
        public bool ForceCameraUpdate;
        public bool Ducking;
        public Holdable Holding;
        public Vector2 CameraAnchor;
        public Vector2 CameraAnchorLerp;
        public bool CameraAnchorIgnoreX, CameraAnchorIgnoreY;
        public PlayerSprite Sprite;
        public PlayerHair Hair;
        public Leader Leader;
        public StateMachine StateMachine;
        private readonly HashSet<Trigger> triggersInside = new HashSet<Trigger>();
        private bool onGround;
        private bool wasOnGround;
        private float jumpGraceTimer;
        private float varJumpSpeed;
        private float varJumpTimer;
        private float dashRefillCooldownTimer;
        private float dashAttackTimer;
        private float dashTimer;

        public Player(Vector2 position, PlayerSpriteMode spriteMode) : base(Calc.Floor(position)) {
            Depth = 0;
            Collider = new Hitbox(8f, 11f, -4f, -11f);
            Add(Sprite = new PlayerSprite(spriteMode));
            Add(Hair = new PlayerHair(Sprite));
            Add(Leader = new Leader());
            StateMachine = new StateMachine(26);
            StateMachine.SetCallbacks(StNormal, NormalUpdate);
            StateMachine.SetCallbacks(StClimb, ClimbUpdate);
            StateMachine.SetCallbacks(StDash, DashUpdate, null, DashBegin);
            StateMachine.SetCallbacks(StSwim, SwimUpdate);
            StateMachine.SetCallbacks(StBoost, BoostUpdate);
            StateMachine.SetCallbacks(StHitSquash, HitSquashUpdate);
            StateMachine.SetCallbacks(StLaunch, LaunchUpdate);
            StateMachine.SetCallbacks(StDreamDash, DreamDashUpdate);
            StateMachine.SetCallbacks(StSummitLaunch, SummitLaunchUpdate);
            StateMachine.SetCallbacks(StDummy, DummyUpdate);
            StateMachine.SetCallbacks(StStarFly, StarFlyUpdate);
            Add(StateMachine);
        }

        /// <summary>Enters the level as a player entering the room: dashes refilled, facing right.</summary>
        public override void Added(Scene scene) {
            base.Added(scene);
            RefillDash();
            Facing = Facings.Right;
        }

        public bool InControl => StateMachine.State is StNormal or StClimb or StDash or StSwim or StBoost or StRedDash or StLaunch or StStarFly;
        public bool DashAttacking => dashAttackTimer > 0f;
        public bool CanDash => Input.DashPressed && Dashes > 0;
        public bool CanUnDuck => !CollideCheck<Solid>(Position - Vector2.UnitY * 6f);
        public Vector2 LiftBoost {
            get {
                Vector2 lift = LiftSpeed;
                lift.X = MathHelper.Clamp(lift.X, -250f, 250f);
                lift.Y = MathHelper.Clamp(lift.Y, -130f, 0f);
                return lift;
            }
        }

        public Vector2 CameraTarget {
            get {
                Level level = SceneAs<Level>();
                Vector2 target = Position + new Vector2(-160f, -90f) + (level?.CameraOffset ?? Vector2.Zero);
                if (CameraAnchorLerp.Length() > 0f) {
                    if (!CameraAnchorIgnoreX) target.X = MathHelper.Lerp(target.X, CameraAnchor.X, CameraAnchorLerp.X);
                    if (!CameraAnchorIgnoreY) target.Y = MathHelper.Lerp(target.Y, CameraAnchor.Y, CameraAnchorLerp.Y);
                }
                if (level == null) return target;
                target.X = MathHelper.Clamp(target.X, level.Bounds.Left, Math.Max(level.Bounds.Left, level.Bounds.Right - 320));
                target.Y = MathHelper.Clamp(target.Y, level.Bounds.Top, Math.Max(level.Bounds.Top, level.Bounds.Bottom - 180));
                return target;
            }
        }

        public override void Update() => On.Celeste.Player.UpdateHooks.Invoke(this);

        internal void orig_Update() {
            if (Dead) return;
            wasOnGround = onGround;
            onGround = Speed.Y >= 0f && OnGround();
            if (onGround) {
                jumpGraceTimer = 0.1f;
                if (dashRefillCooldownTimer <= 0f) RefillDash();
                Stamina = 110f;
            } else jumpGraceTimer -= Engine.DeltaTime;
            dashRefillCooldownTimer -= Engine.DeltaTime;
            dashAttackTimer -= Engine.DeltaTime;
            varJumpTimer -= Engine.DeltaTime;
            if (Input.MoveX.Value != 0 && InControl) Facing = (Facings) Input.MoveX.Value;
            base.Update();
            MoveH(Speed.X * Engine.DeltaTime, OnCollideH);
            MoveV(Speed.Y * Engine.DeltaTime, OnCollideV);
            Level level = SceneAs<Level>();
            if (level != null && (Bottom > level.Bounds.Bottom + 4 && !SaveData.Instance.Assists.Invincible)) Die(Vector2.Zero);
            if (Dead || Scene == null) return;
            UpdateHair(true);
            UpdateSprite();
            foreach (PlayerCollider collider in Scene.Tracker.GetComponents<PlayerCollider>().Cast<PlayerCollider>()) {
                if (Dead) return;
                collider.Check(this);
            }
            foreach (Trigger trigger in Scene.Tracker.GetEntities<Trigger>().Cast<Trigger>()) {
                if (Scene == null) break;
                if (CollideCheck(trigger)) {
                    if (triggersInside.Add(trigger)) {
                        trigger.Triggered = true;
                        trigger.OnEnter(this);
                    }
                    trigger.OnStay(this);
                } else if (triggersInside.Remove(trigger)) trigger.OnLeave(this);
            }
            if (level != null && (InControl || ForceCameraUpdate))
                level.Camera.Position += (CameraTarget - level.Camera.Position) * (1f - (float) Math.Pow(0.01f, Engine.DeltaTime));
        }

        public int NormalUpdate() => On.Celeste.Player.NormalUpdateHooks.Invoke(this);

        internal int orig_NormalUpdate() {
            if (Input.Grab.Check && Stamina > 0f && Holding == null && CollideCheck<Solid>(Position + Vector2.UnitX * (int) Facing)) return StClimb;
            if (CanDash) return StDash;
            int moveX = Input.MoveX.Value;
            Ducking = onGround && Input.MoveY.Value == 1;
            float max = Ducking ? 0f : 90f;
            Speed.X = Calc.Approach(Speed.X, max * moveX, (Math.Abs(Speed.X) > max && Math.Sign(Speed.X) == moveX ? 400f : 1000f) * Engine.DeltaTime);
            if (varJumpTimer > 0f && (AutoJump || Input.Jump.Check)) Speed.Y = Math.Min(Speed.Y, varJumpSpeed);
            else if (!onGround) Speed.Y = Calc.Approach(Speed.Y, 160f, 900f * Engine.DeltaTime);
            else Speed.Y = Math.Min(Speed.Y, 0f);
            if (Input.Jump.Pressed && jumpGraceTimer > 0f) {
                Input.Jump.ConsumePress();
                if (Ducking) SuperJump(); else Jump();
            } else if (Input.Jump.Pressed && (CollideCheck<Solid>(Position + Vector2.UnitX * 3f) || CollideCheck<Solid>(Position - Vector2.UnitX * 3f))) {
                Input.Jump.ConsumePress();
                int dir = CollideCheck<Solid>(Position + Vector2.UnitX * 3f) ? -1 : 1;
                if (DashAttacking && Math.Abs(DashDir.X) <= 0.2f && DashDir.Y <= -0.75f) SuperWallJump(dir); else WallJump(dir);
            }
            return StNormal;
        }

        public int ClimbUpdate() => On.Celeste.Player.ClimbUpdateHooks.Invoke(this);

        internal int orig_ClimbUpdate() {
            if (!Input.Grab.Check || !CollideCheck<Solid>(Position + Vector2.UnitX * (int) Facing)) return StNormal;
            if (Input.Jump.Pressed) {
                Input.Jump.ConsumePress();
                if (Input.MoveX.Value == -(int) Facing) WallJump(-(int) Facing); else Jump();
                return StNormal;
            }
            Stamina -= 10f * Engine.DeltaTime;
            if (Stamina <= 0f) return StNormal;
            Speed.X = 0f;
            Speed.Y = Calc.Approach(Speed.Y, Input.MoveY.Value * (Input.MoveY.Value < 0 ? 45f : 80f), 900f * Engine.DeltaTime);
            return StClimb;
        }

        private void DashBegin() {
            Dashes = Math.Max(0, Dashes - 1);
            Input.Dash.ConsumePress();
            dashRefillCooldownTimer = 0.1f;
            dashAttackTimer = 0.3f;
            dashTimer = 0.15f;
            DashDir = new Vector2(Input.MoveX.Value, Input.MoveY.Value);
            if (DashDir == Vector2.Zero) DashDir = Vector2.UnitX * (int) Facing;
            DashDir = DashDir.SafeNormalize();
            Speed = DashDir * 240f;
        }

        public int DashUpdate() => On.Celeste.Player.DashUpdateHooks.Invoke(this);

        internal int orig_DashUpdate() {
            dashTimer -= Engine.DeltaTime;
            if (dashTimer > 0f) return StDash;
            if (DashDir.Y <= 0f) Speed = DashDir * 160f;
            return StNormal;
        }

        public int SwimUpdate() => On.Celeste.Player.SwimUpdateHooks.Invoke(this);
        internal int orig_SwimUpdate() {
            Speed = Calc.Approach(Speed, new Vector2(Input.MoveX.Value, Input.MoveY.Value) * 60f, 600f * Engine.DeltaTime);
            return CollideCheck<Water>() ? StSwim : StNormal;
        }

        public int BoostUpdate() => On.Celeste.Player.BoostUpdateHooks.Invoke(this);
        /// <summary>
        /// Returns StDash at once, so a booster sends the player straight into a dash, unlike the
        /// game, which first holds the player inside the booster.
        /// </summary>
        internal int orig_BoostUpdate() => StDash;

        public int HitSquashUpdate() => On.Celeste.Player.HitSquashUpdateHooks.Invoke(this);
        internal int orig_HitSquashUpdate() {
            Speed = Calc.Approach(Speed, Vector2.Zero, 800f * Engine.DeltaTime);
            return Speed == Vector2.Zero ? StNormal : StHitSquash;
        }

        public int LaunchUpdate() => On.Celeste.Player.LaunchUpdateHooks.Invoke(this);
        internal int orig_LaunchUpdate() {
            Speed = Calc.Approach(Speed, Vector2.Zero, 400f * Engine.DeltaTime);
            return Speed.Length() < 220f ? StNormal : StLaunch;
        }

        public int SummitLaunchUpdate() => On.Celeste.Player.SummitLaunchUpdateHooks.Invoke(this);
        internal int orig_SummitLaunchUpdate() {
            Speed.Y = -240f;
            return StSummitLaunch;
        }

        public int DreamDashUpdate() => On.Celeste.Player.DreamDashUpdateHooks.Invoke(this);
        /// <summary>
        /// Always returns StNormal, so a dream dash ends on the frame it starts, unlike the game,
        /// which keeps it going through the dream block.
        /// </summary>
        internal int orig_DreamDashUpdate() => StNormal;

        public int StarFlyUpdate() => On.Celeste.Player.StarFlyUpdateHooks.Invoke(this);
        internal int orig_StarFlyUpdate() {
            Speed = Calc.Approach(Speed, new Vector2(Input.MoveX.Value, Input.MoveY.Value).SafeNormalize() * 91f, 1000f * Engine.DeltaTime);
            return StStarFly;
        }

        public int DummyUpdate() => On.Celeste.Player.DummyUpdateHooks.Invoke(this);
        internal int orig_DummyUpdate() {
            Speed.X = Calc.Approach(Speed.X, 0f, 500f * Engine.DeltaTime);
            Speed.Y = Calc.Approach(Speed.Y, 160f, 900f * Engine.DeltaTime);
            return StDummy;
        }

        public void UpdateHair(bool applyGravity) => On.Celeste.Player.UpdateHairHooks.Invoke(this, applyGravity);
        internal void orig_UpdateHair(bool applyGravity) {
            for (int i = 0; i < Hair.Nodes.Count; i++)
                Hair.Nodes[i] = Calc.Approach(Hair.Nodes[i], new Vector2(-(int) Facing * i * 2f, applyGravity ? i : 0f), 60f * Engine.DeltaTime);
        }

        public void UpdateSprite() => On.Celeste.Player.UpdateSpriteHooks.Invoke(this);
        internal void orig_UpdateSprite() {
            Sprite.Scale.X = Math.Abs(Sprite.Scale.X) * (int) Facing;
            if (StateMachine.State == StDash) Sprite.Play("dash");
            else if (StateMachine.State == StClimb) Sprite.Play("wallslide");
            else if (!onGround) Sprite.Play("jumpFast");
            else Sprite.Play(Speed.X != 0f ? "walk" : "idle");
        }

        public void CreateTrail() => On.Celeste.Player.CreateTrailHooks.Invoke(this);
        internal void orig_CreateTrail() =>
            TrailManager.Add(Position, Sprite, Hair, new Vector2((int) Facing, 1f), Hair.Color, Depth + 1);

        /// <summary>
        /// The particles argument is ignored here and only playSfx has an effect.
        /// </summary>
        public void Jump(bool particles = true, bool playSfx = true) => On.Celeste.Player.JumpHooks.Invoke(this, particles, playSfx);
        internal void orig_Jump(bool particles, bool playSfx) {
            jumpGraceTimer = 0f;
            varJumpTimer = 0.2f;
            AutoJump = false;
            Speed.X += 40f * Input.MoveX.Value;
            Speed.Y = -105f;
            Speed += LiftBoost;
            varJumpSpeed = Speed.Y;
            if (playSfx) Play("event:/char/madeline/jump");
        }

        public void SuperJump() => On.Celeste.Player.SuperJumpHooks.Invoke(this);
        internal void orig_SuperJump() {
            jumpGraceTimer = 0f;
            varJumpTimer = 0.2f;
            Speed.X = 260f * (int) Facing;
            Speed.Y = -105f;
            Speed += LiftBoost;
            if (Ducking) {
                Ducking = false;
                Speed.X *= 1.25f;
                Speed.Y *= 0.5f;
            }
            varJumpSpeed = Speed.Y;
            Play("event:/char/madeline/jump_super");
        }

        public void WallJump(int dir) => On.Celeste.Player.WallJumpHooks.Invoke(this, dir);
        internal void orig_WallJump(int dir) {
            varJumpTimer = 0.2f;
            Speed.X = 130f * dir;
            Speed.Y = -105f;
            Speed += LiftBoost;
            varJumpSpeed = Speed.Y;
            Facing = (Facings) dir;
            Play("event:/char/madeline/jump_wall_" + (dir > 0 ? "right" : "left"));
        }

        public void SuperWallJump(int dir) => On.Celeste.Player.SuperWallJumpHooks.Invoke(this, dir);
        internal void orig_SuperWallJump(int dir) {
            varJumpTimer = 0.25f;
            Speed.X = 170f * dir;
            Speed.Y = -160f;
            Speed += LiftBoost;
            varJumpSpeed = Speed.Y;
            Play("event:/char/madeline/jump_superwall");
        }

        /// <summary>
        /// Only stops horizontal speed, unlike the game, which also tries corner correction and
        /// dash effects on a wall hit.
        /// </summary>
        public void OnCollideH(CollisionData data) {
            Speed.X = 0f;
        }

        public void OnCollideV(CollisionData data) => On.Celeste.Player.OnCollideVHooks.Invoke(this, data);
        internal void orig_OnCollideV(CollisionData data) => Speed.Y = 0f;

        /// <summary>
        /// Returns nothing and ignores direction and registerDeathInStats. The player stays in the
        /// scene marked dead, unlike the game, which removes it, adds a dead body and returns that
        /// body.
        /// </summary>
        public void Die(Vector2 direction, bool evenIfInvincible = false, bool registerDeathInStats = true) {
            if (Dead || (!evenIfInvincible && SaveData.Instance.Assists.Invincible)) return;
            Dead = true;
            Speed = Vector2.Zero;
            Collidable = false;
            if (Scene is Level level) level.Session.Deaths++;
            Play("event:/char/madeline/death");
        }

        public bool RefillDash() {
            if (Dashes >= MaxDashes) return false;
            Dashes = MaxDashes;
            return true;
        }

        public bool RefillStamina() {
            Stamina = 110f;
            return true;
        }

        public void StartJumpGraceTime() => jumpGraceTimer = 0.1f;
        public void OnBoundsH() => Speed.X = 0f;
        public void OnBoundsV() => Speed.Y = 0f;

        public void Bounce(float fromY) {
            MoveVExact((int) (fromY - Bottom));
            StateMachine.State = StNormal;
            Speed.Y = -140f;
            varJumpSpeed = Speed.Y;
            varJumpTimer = 0.2f;
        }

        public void SuperBounce(float fromY) {
            MoveV(fromY - Bottom);
            StateMachine.State = StNormal;
            Speed.X = 0f;
            Speed.Y = -185f;
            varJumpSpeed = Speed.Y;
            varJumpTimer = 0.2f;
            RefillDash();
            RefillStamina();
        }

        public bool SideBounce(int dir, float fromX, float fromY) {
            MoveV(Calc.Clamp(fromY - Bottom, -4f, 4f));
            MoveH(dir > 0 ? fromX - Left : fromX - Right);
            StateMachine.State = StNormal;
            Speed.X = 240f * dir;
            Speed.Y = Math.Min(Speed.Y, -140f);
            varJumpSpeed = Speed.Y;
            varJumpTimer = 0.2f;
            RefillDash();
            return true;
        }

        public void Play(string sound) => Audio.Play(sound, Center);

        /// <summary>Forgets the triggers that are no longer in the scene.</summary>
        public void CleanUpTriggers() => triggersInside.RemoveWhere(t => t.Scene != Scene);

        public override void Render() {
            Sprite.Color = Dead ? Color.Gray : Color.Red;
            base.Render();
        }
    }
}
