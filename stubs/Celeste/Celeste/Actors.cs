// Stand-in for the game's moving bodies: Actor (moves pixel by pixel, stops at solids), Platform and Solid
// (carry the actors that ride them, lending them their speed), and Trigger (told by the player's overlap).
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste {
    public struct CollisionData {
        public Vector2 Direction;
        public Vector2 Moved;
        public Vector2 TargetPosition;
        public Platform Hit;
        public Solid Pusher;
    }

    public delegate void Collision(CollisionData data);

    public class Actor : Entity {
        private Vector2 movementCounter;
        private Vector2 liftSpeed;
        private float liftSpeedTimer;
        public bool IgnoreJumpThrus;
        public bool AllowPushing = true;

        public Actor(Vector2 position) : base(position) { }

        public Vector2 ExactPosition => Position + movementCounter;

        /// <summary>The speed of what the actor last rode; it lasts a short while after it is set.</summary>
        public Vector2 LiftSpeed {
            get => liftSpeedTimer > 0f ? liftSpeed : Vector2.Zero;
            set {
                liftSpeed = value;
                if (value != Vector2.Zero) liftSpeedTimer = 0.16f;
            }
        }

        public override void Update() {
            base.Update();
            liftSpeedTimer -= Engine.DeltaTime;
        }

        public virtual bool IsRiding(Solid solid) => CollideCheck(solid, Position + Vector2.UnitY);

        public bool OnGround(int downCheck = 1) => CollideCheck<Solid>(Position + Vector2.UnitY * downCheck);

        public bool MoveH(float moveH, Collision onCollide = null, Solid pusher = null) {
            movementCounter.X += moveH;
            int move = (int) Math.Round(movementCounter.X, MidpointRounding.ToEven);
            if (move == 0) return false;
            movementCounter.X -= move;
            return MoveHExact(move, onCollide, pusher);
        }

        public bool MoveV(float moveV, Collision onCollide = null, Solid pusher = null) {
            movementCounter.Y += moveV;
            int move = (int) Math.Round(movementCounter.Y, MidpointRounding.ToEven);
            if (move == 0) return false;
            movementCounter.Y -= move;
            return MoveVExact(move, onCollide, pusher);
        }

        public bool MoveHExact(int moveH, Collision onCollide = null, Solid pusher = null) {
            int sign = Math.Sign(moveH), moved = 0;
            while (moveH != 0) {
                Solid solid = CollideFirst<Solid>(Position + Vector2.UnitX * sign);
                if (solid != null) {
                    movementCounter.X = 0f;
                    onCollide?.Invoke(new CollisionData { Direction = Vector2.UnitX * sign, Moved = Vector2.UnitX * moved, Hit = solid, Pusher = pusher });
                    return true;
                }
                moved += sign;
                moveH -= sign;
                X += sign;
            }
            return false;
        }

        /// <summary>
        /// Moving down, this stub never stops on a JumpThru and never reads IgnoreJumpThrus; in
        /// Celeste a downward move lands on a jump-through unless IgnoreJumpThrus is set.
        /// </summary>
        public bool MoveVExact(int moveV, Collision onCollide = null, Solid pusher = null) {
            int sign = Math.Sign(moveV), moved = 0;
            while (moveV != 0) {
                Solid solid = CollideFirst<Solid>(Position + Vector2.UnitY * sign);
                if (solid != null) {
                    movementCounter.Y = 0f;
                    onCollide?.Invoke(new CollisionData { Direction = Vector2.UnitY * sign, Moved = Vector2.UnitY * moved, Hit = solid, Pusher = pusher });
                    return true;
                }
                moved += sign;
                moveV -= sign;
                Y += sign;
            }
            return false;
        }

        public void MoveTowardsX(float targetX, float maxAmount, Collision onCollide = null) =>
            MoveToX(Calc.Approach(ExactPosition.X, targetX, maxAmount), onCollide);

        public void MoveToX(float toX, Collision onCollide = null) => MoveH(toX - ExactPosition.X, onCollide);
        public void MoveToY(float toY, Collision onCollide = null) => MoveV(toY - ExactPosition.Y, onCollide);

        public void NaiveMove(Vector2 amount) {
            movementCounter += amount;
            Vector2 move = new Vector2((int) Math.Round(movementCounter.X), (int) Math.Round(movementCounter.Y));
            Position += move;
            movementCounter -= move;
        }
    }

    public abstract class Platform : Entity {
        private Vector2 movementCounter;
        public Vector2 LiftSpeed;
        public bool Safe;

        protected Platform(Vector2 position, bool safe) : base(position) => Safe = safe;

        public void MoveH(float moveH) => MoveH(moveH, Engine.DeltaTime == 0f ? 0f : moveH / Engine.DeltaTime);
        public void MoveV(float moveV) => MoveV(moveV, Engine.DeltaTime == 0f ? 0f : moveV / Engine.DeltaTime);

        public void MoveH(float moveH, float liftSpeedH) {
            LiftSpeed.X = liftSpeedH;
            movementCounter.X += moveH;
            int move = (int) Math.Round(movementCounter.X);
            if (move == 0) return;
            movementCounter.X -= move;
            MoveHExact(move);
        }

        public void MoveV(float moveV, float liftSpeedV) {
            LiftSpeed.Y = liftSpeedV;
            movementCounter.Y += moveV;
            int move = (int) Math.Round(movementCounter.Y);
            if (move == 0) return;
            movementCounter.Y -= move;
            MoveVExact(move);
        }

        public void MoveTo(Vector2 position) {
            MoveH(position.X - X - movementCounter.X);
            MoveV(position.Y - Y - movementCounter.Y);
        }

        public abstract void MoveHExact(int move);
        public abstract void MoveVExact(int move);
    }

    public class Solid : Platform {
        public Vector2 Speed;
        public bool AllowStaticMovers = true;

        public Solid(Vector2 position, float width, float height, bool safe) : base(position, safe) => Collider = new Hitbox(width, height);

        public override void Update() {
            base.Update();
            MoveH(Speed.X * Engine.DeltaTime);
            MoveV(Speed.Y * Engine.DeltaTime);
        }

        public override void MoveHExact(int move) => On.Celeste.Solid.MoveHExactHooks.Invoke(this, move);
        public override void MoveVExact(int move) => On.Celeste.Solid.MoveVExactHooks.Invoke(this, move);

        internal void orig_MoveHExact(int move) {
            Actor[] riders = Riders();
            X += move;
            Collidable = false;
            // Here every actor is pushed or carried whatever its AllowPushing, and a pushed actor
            // gets no collision callback, so it is never squished against another solid; Celeste
            // skips actors with AllowPushing off and squishes a pushed actor that is blocked.
            foreach (Actor actor in Scene?.Tracker.GetEntities<Actor>().Cast<Actor>() ?? Enumerable.Empty<Actor>()) {
                if (riders.Contains(actor)) actor.MoveHExact(move);
                else if (CollideCheck(actor, Position)) actor.MoveHExact(move > 0 ? (int) (Right - actor.Left) : (int) (Left - actor.Right), null, this);
                if (riders.Contains(actor) || CollideCheck(actor)) actor.LiftSpeed = LiftSpeed;
            }
            Collidable = true;
        }

        internal void orig_MoveVExact(int move) {
            Actor[] riders = Riders();
            Y += move;
            Collidable = false;
            // As in the horizontal move, AllowPushing is ignored here and a blocked pushed actor
            // is not squished, unlike Celeste.
            foreach (Actor actor in Scene?.Tracker.GetEntities<Actor>().Cast<Actor>() ?? Enumerable.Empty<Actor>()) {
                if (riders.Contains(actor)) actor.MoveVExact(move);
                else if (CollideCheck(actor, Position)) actor.MoveVExact(move > 0 ? (int) (Bottom - actor.Top) : (int) (Top - actor.Bottom), null, this);
                if (riders.Contains(actor)) actor.LiftSpeed = LiftSpeed;
            }
            Collidable = true;
        }

        private Actor[] Riders() =>
            Scene?.Tracker.GetEntities<Actor>().Cast<Actor>().Where(a => a.IsRiding(this)).ToArray() ?? new Actor[0];

        public Player GetPlayerOnTop() {
            Player player = Scene?.Tracker.GetEntity<Player>();
            return player != null && CollideCheck(player, Position - Vector2.UnitY) ? player : null;
        }

        public bool HasPlayerRider() => GetPlayerOnTop() != null;
    }

    /// <summary>A room's solid ground, placed in a map as "solid" with its width and height.</summary>
    [Mod.Entities.CustomEntity("solid")]
    public class SolidTiles : Solid {
        public SolidTiles(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, true) { }

        public override void Render() => Draw.Rect(Position, Width, Height, Color.DimGray);
    }

    public class Trigger : Entity {
        public bool Triggered;
        public bool PlayerIsInside { get; private set; }

        public enum PositionModes { NoEffect, HorizontalCenter, VerticalCenter, TopToBottom, BottomToTop, LeftToRight, RightToLeft }

        public Trigger(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Collider = new Hitbox(data.Width, data.Height);
            Visible = false;
        }

        public virtual void OnEnter(Player player) => PlayerIsInside = true;
        public virtual void OnStay(Player player) { }
        public virtual void OnLeave(Player player) => PlayerIsInside = false;

        /// <summary>How far across the trigger the player is (0 to 1), in the given direction.</summary>
        protected float GetPositionLerp(Player player, PositionModes mode) => mode switch {
            PositionModes.LeftToRight => Calc.ClampedMap(player.CenterX, Left, Right),
            PositionModes.RightToLeft => Calc.ClampedMap(player.CenterX, Right, Left),
            PositionModes.TopToBottom => Calc.ClampedMap(player.CenterY, Top, Bottom),
            PositionModes.BottomToTop => Calc.ClampedMap(player.CenterY, Bottom, Top),
            PositionModes.HorizontalCenter => Math.Min(Calc.ClampedMap(player.CenterX, Left, CenterX), Calc.ClampedMap(player.CenterX, Right, CenterX)),
            PositionModes.VerticalCenter => Math.Min(Calc.ClampedMap(player.CenterY, Top, CenterY), Calc.ClampedMap(player.CenterY, Bottom, CenterY)),
            _ => 1f
        };
    }
}
