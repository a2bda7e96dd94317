// Stand-in for the game's own entities that the mods name, derive from or hook: the hazards (each runs its
// player callbacks through On.Celeste.<Type>), springs and what they launch, the absorb orb, water, and the
// entities the mods only name in type checks. Each is placeable from a map by its name.
using System;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste {
    // ---- Hazards and the refill: each calls its hooked method from a PlayerCollider. ----

    /// <summary>Oshiro's angry form: follows the player's height; its body kills, its head bounces.</summary>
    [CustomEntity("angryOshiro")]
    public class AngryOshiro : Entity {
        public AngryOshiro(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Collider = new Hitbox(20f, 24f, -10f, -12f);
            Add(new PlayerCollider(OnPlayerBounce, new Hitbox(20f, 6f, -10f, -14f)));
            Add(new PlayerCollider(OnPlayer));
            Add(new Image(GFX.Game["characters/oshiro/boss00"]).CenterOrigin());
        }

        public override void Update() {
            base.Update();
            Player player = Scene?.Tracker.GetEntity<Player>();
            if (player != null) Y = Calc.Approach(Y, player.CenterY, 60f * Engine.DeltaTime);
        }

        public void OnPlayer(Player player) => On.Celeste.AngryOshiro.OnPlayerHooks.Invoke(this, player);
        internal void orig_OnPlayer(Player player) => player.Die((player.Position - Position).SafeNormalize());
        public void OnPlayerBounce(Player player) => On.Celeste.AngryOshiro.OnPlayerBounceHooks.Invoke(this, player);
        internal void orig_OnPlayerBounce(Player player) => player.Bounce(Top);
    }

    /// <summary>The dark chaser: retraces the player's path a second and a half behind.</summary>
    [CustomEntity("darkChaser")]
    public class BadelineOldsite : Entity {
        private readonly Queue<Vector2> path = new Queue<Vector2>();

        public BadelineOldsite(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Collider = new Hitbox(6f, 6f, -3f, -7f);
            Add(new PlayerCollider(OnPlayer));
            Add(new Image(GFX.Game["characters/badeline/idle00"]) { Origin = new Vector2(4f, 8f) });
        }

        public override void Update() {
            base.Update();
            Player player = Scene?.Tracker.GetEntity<Player>();
            if (player == null || player.Dead) return;
            path.Enqueue(player.Position);
            if (path.Count > 90) Position = path.Dequeue();
        }

        public void OnPlayer(Player player) => On.Celeste.BadelineOldsite.OnPlayerHooks.Invoke(this, player);
        internal void orig_OnPlayer(Player player) => player.Die((player.Position - Position).SafeNormalize());
    }

    /// <summary>A pinball bumper: sends the player away from its centre (then rests a moment).</summary>
    [CustomEntity("bigSpinner", "bumper")]
    public class Bumper : Entity {
        private float cooldown;

        public Bumper(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Collider = new Circle(12f);
            Add(new PlayerCollider(OnPlayer));
            Add(new Image(GFX.Game["objects/Bumper/Idle22"]).CenterOrigin());
        }

        public override void Update() {
            base.Update();
            cooldown -= Engine.DeltaTime;
        }

        public void OnPlayer(Player player) => On.Celeste.Bumper.OnPlayerHooks.Invoke(this, player);
        /// <summary>
        /// Here the bumper sets the player back to the normal state and sets a speed of 280
        /// straight away from its centre, or straight up when the centres meet. The game's bumper
        /// launches the player through the player's explode launch instead, with that launch's own
        /// speeds and effects.
        /// </summary>
        internal void orig_OnPlayer(Player player) {
            if (cooldown > 0f) return;
            cooldown = 0.6f;
            player.StateMachine.State = Player.StNormal;
            player.Speed = (player.Center - Center).SafeNormalize(-Vector2.UnitY) * 280f;
            Audio.Play("event:/game/06_reflection/pinballbumper_hit", Position);
        }
    }

    [CustomEntity("spinner")]
    public class CrystalStaticSpinner : Entity {
        public CrystalStaticSpinner(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Collider = new Circle(6f);
            Depth = -8500;
            // Only the 6-pixel circle collides here. The game's crystal spinner adds a flat 16 by
            // 4 hitbox across its centre to that circle, so near its sides this stub misses
            // touches the game would catch.
            Add(new PlayerCollider(OnPlayer));
            Add(new Image(GFX.Game["danger/crystal/fg_blue00"]).CenterOrigin());
        }

        public void OnPlayer(Player player) => On.Celeste.CrystalStaticSpinner.OnPlayerHooks.Invoke(this, player);
        internal void orig_OnPlayer(Player player) => player.Die((player.Position - Position).SafeNormalize());
    }

    [CustomEntity("dustStaticSpinner")]
    public class DustStaticSpinner : Entity {
        public DustStaticSpinner(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Collider = new Circle(6f);
            Add(new PlayerCollider(OnPlayer));
            Add(new Image(GFX.Game["danger/dustcreature/base00"]).CenterOrigin());
        }

        public void OnPlayer(Player player) => On.Celeste.DustStaticSpinner.OnPlayerHooks.Invoke(this, player);
        internal void orig_OnPlayer(Player player) => player.Die((player.Position - Position).SafeNormalize());
    }

    /// <summary>The boss's beam: a line from its position toward its node; each update it checks whether the player crosses it.</summary>
    [CustomEntity("finalBossBeam")]
    public class FinalBossBeam : Entity {
        public float Angle;
        public float Length = 400f;

        public FinalBossBeam(Vector2 position, float angle) : base(position) => Angle = angle;
        public FinalBossBeam(EntityData data, Vector2 offset)
            : this(data.Position + offset, Calc.Angle(data.Position, data.Nodes.Length > 0 ? data.Nodes[0] : data.Position + Vector2.UnitX)) { }

        public override void Update() {
            base.Update();
            PlayerCollideCheck();
        }

        public void PlayerCollideCheck() => On.Celeste.FinalBossBeam.PlayerCollideCheckHooks.Invoke(this);
        internal void orig_PlayerCollideCheck() {
            Player player = Scene?.Tracker.GetEntity<Player>();
            if (player == null || !player.Collidable) return;
            for (float d = 0f; d < Length; d += 2f)
                if (player.Collider.Collide(Position + Calc.AngleToVector(Angle, d))) {
                    player.Die(Calc.AngleToVector(Angle, 1f));
                    return;
                }
        }

        public override void Render() => Draw.LineAngle(Position, Angle, Length, Color.Red * 0.8f, 3f);
    }

    /// <summary>The boss's shot: flies toward its node (and on past it) at a steady speed, then is gone after a few seconds.</summary>
    [CustomEntity("finalBossShot")]
    public class FinalBossShot : Entity {
        public Vector2 Speed;
        private float life = 5f;

        public FinalBossShot(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Vector2 target = data.Nodes.Length > 0 ? data.Nodes[0] + offset : Position + Vector2.UnitX;
            Speed = (target - Position).SafeNormalize() * 100f;
            Collider = new Hitbox(8f, 8f, -4f, -4f);
            Add(new PlayerCollider(OnPlayer));
            Add(new Image(GFX.Game["characters/badeline/projectile"]).CenterOrigin());
        }

        public override void Update() {
            base.Update();
            Position += Speed * Engine.DeltaTime;
            if ((life -= Engine.DeltaTime) <= 0f) RemoveSelf();
        }

        public void OnPlayer(Player player) => On.Celeste.FinalBossShot.OnPlayerHooks.Invoke(this, player);
        internal void orig_OnPlayer(Player player) => player.Die((player.Position - Position).SafeNormalize());
    }

    /// <summary>A fireball that travels back and forth along its nodes; its body kills, its top bounces.</summary>
    [CustomEntity("fireBall")]
    public class FireBall : Entity {
        private readonly Vector2[] nodes;
        private float percent;
        private int dir = 1;

        public FireBall(EntityData data, Vector2 offset) : base(data.Position + offset) {
            nodes = data.NodesWithPosition(offset);
            Collider = new Hitbox(8f, 8f, -4f, -4f);
            Add(new PlayerCollider(OnBounce, new Hitbox(8f, 6f, -4f, -6f)));
            Add(new PlayerCollider(OnPlayer));
            Add(new Image(GFX.Game["objects/fireball/fireball00"]).CenterOrigin());
        }

        public override void Update() {
            base.Update();
            if (nodes.Length < 2) return;
            percent += dir * Engine.DeltaTime * 60f / Math.Max(1f, Vector2.Distance(nodes[0], nodes[nodes.Length - 1]));
            if (percent >= 1f || percent <= 0f) { percent = Calc.Clamp(percent, 0f, 1f); dir = -dir; }
            float at = percent * (nodes.Length - 1);
            int i = Math.Min((int) at, nodes.Length - 2);
            Position = Vector2.Lerp(nodes[i], nodes[i + 1], at - i);
        }

        public void OnPlayer(Player player) => On.Celeste.FireBall.OnPlayerHooks.Invoke(this, player);
        internal void orig_OnPlayer(Player player) => player.Die((player.Position - Position).SafeNormalize());
        public void OnBounce(Player player) => On.Celeste.FireBall.OnBounceHooks.Invoke(this, player);
        internal void orig_OnBounce(Player player) => player.Bounce(Top);
    }

    [CustomEntity("killbox")]
    public class Killbox : Entity {
        public Killbox(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Collider = new Hitbox(data.Width, 32f);
            Add(new PlayerCollider(OnPlayer));
        }

        public void OnPlayer(Player player) => On.Celeste.Killbox.OnPlayerHooks.Invoke(this, player);
        internal void orig_OnPlayer(Player player) => player.Die((player.Position - Position).SafeNormalize());
    }

    [CustomEntity("lightning")]
    public class Lightning : Entity {
        public Lightning(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Collider = new Hitbox(data.Width > 0 ? data.Width : 8f, data.Height > 0 ? data.Height : 8f);
            Add(new PlayerCollider(OnPlayer));
        }

        public void OnPlayer(Player player) => On.Celeste.Lightning.OnPlayerHooks.Invoke(this, player);
        internal void orig_OnPlayer(Player player) => player.Die((player.Position - Position).SafeNormalize());
        public override void Render() => Draw.Rect(Position, Width, Height, Color.Cyan * 0.4f);
    }

    /// <summary>Lava that rises from where the map puts it at a steady speed.</summary>
    [CustomEntity("risingLava")]
    public class RisingLava : Entity {
        public float Speed = 30f;

        public RisingLava(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Collider = new Hitbox(340f, 120f);
            Add(new PlayerCollider(OnPlayer));
        }

        public override void Update() {
            base.Update();
            Y -= Speed * Engine.DeltaTime;
        }

        public void OnPlayer(Player player) => On.Celeste.RisingLava.OnPlayerHooks.Invoke(this, player);
        internal void orig_OnPlayer(Player player) => player.Die((player.Position - Position).SafeNormalize());
        public override void Render() => Draw.Rect(Position, Width, Height, Color.OrangeRed);
    }

    /// <summary>Circles its node: the map puts it on the circle, its node is the centre; one turn takes 1.8 s.
    /// Its own look belongs to the kinds that derive it.</summary>
    [CustomEntity("rotateSpinner")]
    public class RotateSpinner : Entity {
        public bool Clockwise;
        public bool Moving = true;
        private readonly Vector2 center;
        private readonly float radius;
        private readonly float startAngle;
        private float rotationPercent;

        public RotateSpinner(EntityData data, Vector2 offset) : base(data.Position + offset) {
            center = data.Nodes.Length > 0 ? data.Nodes[0] + offset : Position;
            radius = Vector2.Distance(Position, center);
            startAngle = Calc.Angle(center, Position);
            Clockwise = data.Bool("clockwise");
            Collider = new Circle(6f);
            Add(new PlayerCollider(OnPlayer));
        }

        public override void Update() {
            base.Update();
            if (Moving) {
                rotationPercent += Engine.DeltaTime / 1.8f;
                rotationPercent -= (float) Math.Floor(rotationPercent);
            }
            Position = center + Calc.AngleToVector(startAngle + (Clockwise ? 1f : -1f) * rotationPercent * MathHelper.TwoPi, radius);
        }

        public virtual void OnPlayer(Player player) => On.Celeste.RotateSpinner.OnPlayerHooks.Invoke(this, player);
        internal void orig_OnPlayer(Player player) => player.Die((player.Position - Position).SafeNormalize());
    }

    [CustomEntity("dustRotateSpinner")]
    public class DustRotateSpinner : RotateSpinner {
        public DustRotateSpinner(EntityData data, Vector2 offset) : base(data, offset) =>
            Add(new Image(GFX.Game["danger/dustcreature/base00"]).CenterOrigin());

        public override void OnPlayer(Player player) => On.Celeste.DustRotateSpinner.OnPlayerHooks.Invoke(this, player);
        internal new void orig_OnPlayer(Player player) => player.Die((player.Position - Position).SafeNormalize());
    }

    /// <summary>Two lava sheets closing in; here a band of lava where the map puts it.</summary>
    [CustomEntity("sandwichLava")]
    public class SandwichLava : Entity {
        public SandwichLava(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Collider = new Hitbox(data.Width > 0 ? data.Width : 340f, data.Height > 0 ? data.Height : 16f);
            Add(new PlayerCollider(OnPlayer));
        }

        public void OnPlayer(Player player) => On.Celeste.SandwichLava.OnPlayerHooks.Invoke(this, player);
        internal void orig_OnPlayer(Player player) => player.Die((player.Position - Position).SafeNormalize());
        public override void Render() => Draw.Rect(Position, Width, Height, Color.OrangeRed);
    }

    /// <summary>A seeker: drifts toward a player within sight; its body kills, its top bounces.</summary>
    [CustomEntity("seeker")]
    public class Seeker : Actor {
        public Seeker(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Collider = new Hitbox(12f, 10f, -6f, -5f);
            Add(new PlayerCollider(OnBouncePlayer, new Hitbox(12f, 6f, -6f, -7f)));
            Add(new PlayerCollider(OnAttackPlayer));
            Add(new Image(GFX.Game["characters/monsters/predator00"]).CenterOrigin());
        }

        public override void Update() {
            base.Update();
            Player player = Scene?.Tracker.GetEntity<Player>();
            if (player == null || Vector2.Distance(player.Center, Center) > 112f) return;
            Vector2 move = (player.Center - Center).SafeNormalize() * 40f * Engine.DeltaTime;
            MoveH(move.X);
            MoveV(move.Y);
        }

        public void OnAttackPlayer(Player player) => On.Celeste.Seeker.OnAttackPlayerHooks.Invoke(this, player);
        internal void orig_OnAttackPlayer(Player player) => player.Die((player.Position - Position).SafeNormalize());
        public void OnBouncePlayer(Player player) => On.Celeste.Seeker.OnBouncePlayerHooks.Invoke(this, player);
        internal void orig_OnBouncePlayer(Player player) => player.Bounce(Top);
    }

    /// <summary>A slider: rolls sideways and turns back at solids.</summary>
    [CustomEntity("slider")]
    public class Slider : Entity {
        private float speed = 80f;

        public Slider(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Collider = new Hitbox(12f, 12f, -6f, -6f);
            if (data.Bool("clockwise", true) == false) speed = -speed;
            Add(new PlayerCollider(OnPlayer));
            Add(new Image(GFX.Game["danger/slider"]).CenterOrigin());
        }

        public override void Update() {
            base.Update();
            float ahead = speed > 0f ? Right + 1f : Left - 1f;
            if (Scene != null && Scene.CollideCheck<Solid>(new Vector2(ahead, CenterY))) speed = -speed;
            X += speed * Engine.DeltaTime;
        }

        public void OnPlayer(Player player) => On.Celeste.Slider.OnPlayerHooks.Invoke(this, player);
        internal void orig_OnPlayer(Player player) => player.Die((player.Position - Position).SafeNormalize());
    }

    /// <summary>A snowball that flies leftward across the screen, coming back from the right at the player's height.</summary>
    [CustomEntity("snowball")]
    public class Snowball : Entity {
        public float Speed = 200f;

        public Snowball(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Collider = new Hitbox(12f, 9f, -5f, -2f);
            Add(new PlayerCollider(OnPlayerBounce, new Hitbox(16f, 6f, -6f, -5f)));
            Add(new PlayerCollider(OnPlayer));
            Add(new Image(GFX.Game["snowball/snowball00"]).CenterOrigin());
        }

        public override void Update() {
            base.Update();
            X -= Speed * Engine.DeltaTime;
            if (Scene is Level level && Right < level.Camera.Left - 60f) {
                X = level.Camera.Right + 60f;
                Player player = level.Tracker.GetEntity<Player>();
                if (player != null) Y = player.CenterY;
            }
        }

        public void OnPlayer(Player player) => On.Celeste.Snowball.OnPlayerHooks.Invoke(this, player);
        internal void orig_OnPlayer(Player player) => player.Die((player.Position - Position).SafeNormalize());
        public void OnPlayerBounce(Player player) => On.Celeste.Snowball.OnPlayerBounceHooks.Invoke(this, player);
        internal void orig_OnPlayerBounce(Player player) => player.Bounce(Top);
    }

    /// <summary>A row of spikes pointing one way (from its map name: spikesUp, spikesDown, spikesLeft, spikesRight).</summary>
    [CustomEntity("spikesUp", "spikesDown", "spikesLeft", "spikesRight")]
    public class Spikes : Entity {
        public enum Directions { Up, Down, Left, Right }
        public Directions Direction;

        public Spikes(Vector2 position, int size, Directions direction) : base(position) {
            Direction = direction;
            Collider = direction switch {
                Directions.Up => new Hitbox(size, 3f, 0f, -3f),
                Directions.Down => new Hitbox(size, 3f),
                Directions.Left => new Hitbox(3f, size, -3f, 0f),
                _ => new Hitbox(3f, size)
            };
            Add(new PlayerCollider(OnCollide));
        }

        public Spikes(EntityData data, Vector2 offset) : this(data.Position + offset, SizeOf(data), DirectionOf(data.Name)) { }

        internal static Directions DirectionOf(string name) =>
            Enum.GetValues(typeof(Directions)).Cast<Directions>().FirstOrDefault(d => name.EndsWith(d.ToString()));

        internal static int SizeOf(EntityData data) {
            int size = DirectionOf(data.Name) is Directions.Up or Directions.Down ? data.Width : data.Height;
            return size > 0 ? size : 8;
        }

        public void OnCollide(Player player) => On.Celeste.Spikes.OnCollideHooks.Invoke(this, player);
        /// <summary>
        /// Any touch kills here, whichever way the player moves. The game's spikes kill only when
        /// the player's speed is not heading away from their points, so a player jumping up through
        /// up spikes survives there but dies here.
        /// </summary>
        internal void orig_OnCollide(Player player) => player.Die((player.Position - Position).SafeNormalize());
        public override void Render() => Draw.Rect(Collider.AbsoluteLeft, Collider.AbsoluteTop, Width, Height, Color.LightGray);
    }

    /// <summary>Spikes that kill like spikes (map names triggerSpikesUp, triggerSpikesDown, ...).</summary>
    [CustomEntity("triggerSpikesUp", "triggerSpikesDown", "triggerSpikesLeft", "triggerSpikesRight")]
    public class TriggerSpikes : Entity {
        public Spikes.Directions Direction;

        public TriggerSpikes(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Direction = Spikes.DirectionOf(data.Name);
            int size = Spikes.SizeOf(data);
            Collider = Direction switch {
                Spikes.Directions.Up => new Hitbox(size, 3f, 0f, -3f),
                Spikes.Directions.Down => new Hitbox(size, 3f),
                Spikes.Directions.Left => new Hitbox(3f, size, -3f, 0f),
                _ => new Hitbox(3f, size)
            };
            Add(new PlayerCollider(OnCollide));
        }

        public void OnCollide(Player player) => On.Celeste.TriggerSpikes.OnCollideHooks.Invoke(this, player);
        /// <summary>
        /// This kills on any touch at once. The game's trigger spikes start hidden, rise only after
        /// being touched, and kill only once they are up.
        /// </summary>
        internal void orig_OnCollide(Player player) => player.Die((player.Position - Position).SafeNormalize());
        public override void Render() => Draw.Rect(Collider.AbsoluteLeft, Collider.AbsoluteTop, Width, Height, Color.Gray);
    }

    /// <summary>Slides back and forth between where the map puts it and its node, easing at each end (MoveTime seconds a way).</summary>
    [CustomEntity("trackSpinner")]
    public class TrackSpinner : Entity {
        public Vector2 Start;
        public Vector2 End;
        public float Percent;
        public bool Up = true;
        public bool Moving = true;
        /// <summary>
        /// The map's speed attribute is never read, so every track spinner takes 1.6 s a way here.
        /// The game's track spinner takes its move time from that attribute.
        /// </summary>
        public float MoveTime = 1.6f;

        public TrackSpinner(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Start = Position;
            End = data.Nodes.Length > 0 ? data.Nodes[0] + offset : Position;
            Collider = new Circle(6f);
            Add(new PlayerCollider(OnPlayer));
        }

        public override void Update() {
            base.Update();
            if (!Moving) return;
            Percent += (Up ? 1f : -1f) * Engine.DeltaTime / MoveTime;
            if (Percent >= 1f || Percent <= 0f) {
                Percent = Calc.Clamp(Percent, 0f, 1f);
                Up = !Up;
            }
            Position = Vector2.Lerp(Start, End, Ease.SineInOut(Percent));
        }

        public virtual void OnPlayer(Player player) => On.Celeste.TrackSpinner.OnPlayerHooks.Invoke(this, player);
        internal void orig_OnPlayer(Player player) => player.Die((player.Position - Position).SafeNormalize());
    }

    [CustomEntity("dustTrackSpinner")]
    public class DustTrackSpinner : TrackSpinner {
        public DustTrackSpinner(EntityData data, Vector2 offset) : base(data, offset) =>
            Add(new Image(GFX.Game["danger/dustcreature/base00"]).CenterOrigin());

        public override void OnPlayer(Player player) => On.Celeste.DustTrackSpinner.OnPlayerHooks.Invoke(this, player);
        internal new void orig_OnPlayer(Player player) => player.Die((player.Position - Position).SafeNormalize());
    }

    /// <summary>A starfish on a track: leaves a trail of particles of its colour (one of the three P_Trail) while it moves.</summary>
    [CustomEntity("starTrackSpinner")]
    public class StarTrackSpinner : TrackSpinner {
        public static ParticleType[] P_Trail = {
            new ParticleType { Color = Color.HotPink, Color2 = Color.Pink, SpeedMin = 2f, SpeedMax = 6f, DirectionRange = MathHelper.TwoPi },
            new ParticleType { Color = Color.Gold, Color2 = Color.Yellow, SpeedMin = 2f, SpeedMax = 6f, DirectionRange = MathHelper.TwoPi },
            new ParticleType { Color = Color.DeepSkyBlue, Color2 = Color.LightBlue, SpeedMin = 2f, SpeedMax = 6f, DirectionRange = MathHelper.TwoPi }
        };

        private readonly int colorID = Calc.Random.Next(3);

        public StarTrackSpinner(EntityData data, Vector2 offset) : base(data, offset) =>
            Add(new Image(GFX.Game["danger/starfish" + (colorID * 7).ToString().PadLeft(2, '0')]).CenterOrigin());

        public override void Update() {
            base.Update();
            if (Moving && Scene is Level level && level.OnInterval(0.03f)) level.ParticlesBG.Emit(P_Trail[colorID], 1, Position, Vector2.One * 3f);
        }
    }

    /// <summary>A refill crystal: gives back the player's dash and stamina when they need it, then grows back after 2.5 s.</summary>
    [CustomEntity("refill")]
    public class Refill : Entity {
        private float respawnTimer;

        /// <summary>
        /// The map's twoDash and oneUse attributes are not read here. This crystal never gives two
        /// dashes and always grows back, whereas the game's refill can give two dashes or break for
        /// good.
        /// </summary>
        public Refill(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Collider = new Hitbox(16f, 16f, -8f, -8f);
            Add(new PlayerCollider(OnPlayer));
            Add(new Image(GFX.Game["objects/refill/idle00"]).CenterOrigin());
        }

        public override void Update() {
            base.Update();
            if (respawnTimer > 0f && (respawnTimer -= Engine.DeltaTime) <= 0f) {
                Collidable = Visible = true;
                Audio.Play("event:/game/general/diamond_return", Position);
            }
        }

        public void OnPlayer(Player player) => On.Celeste.Refill.OnPlayerHooks.Invoke(this, player);
        internal void orig_OnPlayer(Player player) {
            if (player.Dashes >= player.MaxDashes && player.Stamina >= 20f) return;
            player.RefillDash();
            player.RefillStamina();
            Audio.Play("event:/game/general/diamond_touch", Position);
            Collidable = Visible = false;
            respawnTimer = 2.5f;
        }
    }

    // ---- Springs and what they launch. ----

    /// <summary>A spring on the floor or on a wall: launches the player, and holdables and puffers that touch it.</summary>
    [CustomEntity("spring", "wallSpringLeft", "wallSpringRight")]
    public class Spring : Entity {
        public enum Orientations { Floor, WallLeft, WallRight }
        public Orientations Orientation;
        private readonly Sprite sprite;

        public Spring(Vector2 position, Orientations orientation, bool playerCanUse) : base(position) {
            Orientation = orientation;
            Depth = -8501;
            Add(sprite = new Sprite(GFX.Game, "objects/spring/"));
            sprite.Add("idle", "", 0f, 0);
            sprite.Add("bounce", "", 0.07f, "idle", 0, 1, 2, 2, 2, 2, 2, 2, 2, 2, 2, 3, 4, 5);
            sprite.Play("idle");
            sprite.Origin = new Vector2(sprite.Width / 2f, sprite.Height);
            Collider pufferCollider;
            switch (orientation) {
                case Orientations.Floor:
                    Collider = new Hitbox(16f, 6f, -8f, -6f);
                    pufferCollider = new Hitbox(16f, 10f, -8f, -10f);
                    break;
                case Orientations.WallLeft:
                    Collider = new Hitbox(6f, 16f, 0f, -8f);
                    pufferCollider = new Hitbox(12f, 16f, 0f, -8f);
                    sprite.Rotation = MathHelper.PiOver2;
                    break;
                default:
                    Collider = new Hitbox(6f, 16f, -6f, -8f);
                    pufferCollider = new Hitbox(12f, 16f, -12f, -8f);
                    sprite.Rotation = -MathHelper.PiOver2;
                    break;
            }
            if (playerCanUse) Add(new PlayerCollider(OnCollide));
            Add(new HoldableCollider(OnHoldable));
            Add(new PufferCollider(OnPuffer, pufferCollider));
        }

        public Spring(EntityData data, Vector2 offset)
            : this(data.Position + offset,
                data.Name == "wallSpringLeft" ? Orientations.WallLeft : data.Name == "wallSpringRight" ? Orientations.WallRight : Orientations.Floor,
                data.Bool("playerCanUse", true)) { }

        private void OnCollide(Player player) {
            if (player.StateMachine.State == Player.StDreamDash) return;
            if (Orientation == Orientations.Floor) {
                if (player.Speed.Y < 0f) return;
                BounceAnimate();
                player.SuperBounce(Top);
            } else if (player.SideBounce(Orientation == Orientations.WallLeft ? 1 : -1, Orientation == Orientations.WallLeft ? Right : Left, CenterY)) {
                BounceAnimate();
            }
        }

        private void OnHoldable(Holdable holdable) {
            if (holdable.HitSpring(this)) BounceAnimate();
        }

        private void OnPuffer(Puffer puffer) {
            if (puffer.HitSpring(this)) BounceAnimate();
        }

        private void BounceAnimate() {
            Audio.Play("event:/game/general/spring", BottomCenter);
            sprite.Play("bounce", true);
        }
    }

    /// <summary>Makes its entity something the player can carry; OnHitSpring (if set) launches it off a spring.</summary>
    public class Holdable : Component {
        /// <summary>
        /// When this is null, HitSpring counts the holdable as taken by any spring unless it is
        /// held. The game's Holdable returns false when it has no OnHitSpring, so such holdables
        /// are not launched there.
        /// </summary>
        public Func<Spring, bool> OnHitSpring;

        public Holdable() : base(true, false) { }

        public bool IsHeld => Scene != null && Scene.Tracker.GetEntities<Player>().Any(p => ((Player) p).Holding == this);

        /// <summary>True when the spring takes it (never while it is held).</summary>
        public bool HitSpring(Spring spring) => !IsHeld && (OnHitSpring?.Invoke(spring) ?? true);
    }

    /// <summary>Helpers for the colliders that look for other entities: checks with a given collider in place of the entity's own.</summary>
    internal static class Overlap {
        public static bool Check(Entity owner, Collider collider, Entity other) {
            if (collider == null || collider == owner.Collider) return owner.CollideCheck(other);
            Collider old = owner.Collider;
            owner.Collider = collider;
            bool hit = owner.CollideCheck(other);
            owner.Collider = old;
            return hit;
        }
    }

    /// <summary>Each update, calls its action for each holdable in the scene that its collider (or its entity's) overlaps.</summary>
    public class HoldableCollider : Component {
        public Collider Collider;
        private readonly Action<Holdable> onCollide;

        public HoldableCollider(Action<Holdable> onCollide, Collider collider = null) : base(true, false) {
            this.onCollide = onCollide;
            Collider = collider;
        }

        public override void Update() {
            if (Scene == null || !Entity.Collidable) return;
            foreach (Holdable holdable in Scene.Tracker.GetComponents<Holdable>().Cast<Holdable>().ToArray())
                if (holdable.Entity != null && holdable.Entity != Entity && Overlap.Check(Entity, Collider, holdable.Entity)) onCollide(holdable);
        }
    }

    /// <summary>Each update, calls its action for each puffer in the scene that its collider (or its entity's) overlaps.</summary>
    public class PufferCollider : Component {
        public Collider Collider;
        private readonly Action<Puffer> onCollide;

        public PufferCollider(Action<Puffer> onCollide, Collider collider = null) : base(true, false) {
            this.onCollide = onCollide;
            Collider = collider;
        }

        public override void Update() {
            if (Scene == null || !Entity.Collidable) return;
            foreach (Puffer puffer in Scene.Tracker.GetEntities<Puffer>().Cast<Puffer>().ToArray())
                if (Overlap.Check(Entity, Collider, puffer)) onCollide(puffer);
        }
    }

    /// <summary>Theo's crystal: falls, slides to a stop on the ground, stops at solids; springs launch it.</summary>
    [CustomEntity("theoCrystal")]
    public class TheoCrystal : Actor {
        public Vector2 Speed;
        public Holdable Hold;

        public TheoCrystal(Vector2 position) : base(position) {
            Collider = new Hitbox(8f, 10f, -4f, -10f);
            Add(Hold = new Holdable { OnHitSpring = HitSpring });
            Add(new Image(GFX.Game["characters/theoCrystal/idle00"]) { Origin = new Vector2(8f, 16f) });
        }

        public TheoCrystal(EntityData data, Vector2 offset) : this(data.Position + offset) { }

        public override void Update() {
            base.Update();
            if (Hold.IsHeld) return;
            if (OnGround() && Speed.Y >= 0f) Speed.X = Calc.Approach(Speed.X, 0f, 300f * Engine.DeltaTime);
            else Speed.Y = Calc.Approach(Speed.Y, 200f, 800f * Engine.DeltaTime);
            MoveH(Speed.X * Engine.DeltaTime, _ => Speed.X = 0f);
            MoveV(Speed.Y * Engine.DeltaTime, _ => Speed.Y = 0f);
        }

        private bool HitSpring(Spring spring) {
            switch (spring.Orientation) {
                case Spring.Orientations.Floor when Speed.Y >= 0f:
                    Speed = new Vector2(Speed.X * 0.5f, -160f);
                    return true;
                case Spring.Orientations.WallLeft when Speed.X <= 60f:
                    Speed = new Vector2(220f, -80f);
                    return true;
                case Spring.Orientations.WallRight when Speed.X >= -60f:
                    Speed = new Vector2(-220f, -80f);
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>A pufferfish: floats, its speed dying away; a spring throws it (not again while it is already flying off that spring).</summary>
    [CustomEntity("eyebomb")]
    public class Puffer : Actor {
        public Vector2 Speed;

        /// <summary>
        /// No player collider is added here, so the player passes through this puffer. The game's
        /// puffer bounces the player off its top and swells up and explodes when the player comes
        /// close.
        /// </summary>
        public Puffer(Vector2 position) : base(position) {
            Collider = new Hitbox(12f, 10f, -6f, -5f);
            Add(new Image(GFX.Game["objects/puffer/idle00"]).CenterOrigin());
        }

        public Puffer(EntityData data, Vector2 offset) : this(data.Position + offset) { }

        public override void Update() {
            base.Update();
            Speed = Calc.Approach(Speed, Vector2.Zero, 200f * Engine.DeltaTime);
            MoveH(Speed.X * Engine.DeltaTime, _ => Speed.X = 0f);
            MoveV(Speed.Y * Engine.DeltaTime, _ => Speed.Y = 0f);
        }

        public bool HitSpring(Spring spring) {
            switch (spring.Orientation) {
                case Spring.Orientations.Floor when Speed.Y >= 0f:
                    Speed = new Vector2(Speed.X * 0.5f, -224f);
                    return true;
                case Spring.Orientations.WallLeft when Speed.X <= 60f:
                    Speed = new Vector2(280f, -80f);
                    return true;
                case Spring.Orientations.WallRight when Speed.X >= -60f:
                    Speed = new Vector2(-280f, -80f);
                    return true;
                default:
                    return false;
            }
        }
    }

    // ---- The absorb orb and water. ----

    /// <summary>A small orb: bursts out, then after consumeDelay speeds to its target (the entity's centre, else the point,
    /// else it stays) and is gone when it gets there; it fades as it nears.</summary>
    public class AbsorbOrb : Entity {
        public Entity AbsorbInto;
        public Vector2? AbsorbTarget;
        private readonly Image sprite;
        private float consumeDelay;
        private Vector2 burstSpeed;
        private float speed;
        private float startDistance = -1f;
        private float alpha = 1f;

        public AbsorbOrb(Vector2 position, Entity into = null, Vector2? absorbTarget = null) : base(position) {
            AbsorbInto = into;
            AbsorbTarget = absorbTarget;
            Depth = -2000000;
            Add(sprite = new Image(GFX.Game["collectables/heartGem/orb"]));
            sprite.CenterOrigin();
            consumeDelay = 0.7f + Calc.Random.NextFloat() * 0.3f;
            burstSpeed = Calc.AngleToVector(Calc.Random.NextFloat(MathHelper.TwoPi), Calc.Random.Range(80f, 160f));
        }

        public override void Update() {
            base.Update();
            Vector2? target = AbsorbInto != null ? AbsorbInto.Center : AbsorbTarget;
            if (consumeDelay > 0f) {
                consumeDelay -= Engine.DeltaTime;
                Position += burstSpeed * Engine.DeltaTime;
                burstSpeed = Calc.Approach(burstSpeed, Vector2.Zero, 200f * Engine.DeltaTime);
            } else if (target.HasValue) {
                if (startDistance < 0f) startDistance = Math.Max(1f, Vector2.Distance(Position, target.Value));
                speed = Math.Min(speed + 600f * Engine.DeltaTime, 400f);
                Position = Calc.Approach(Position, target.Value, speed * Engine.DeltaTime);
                alpha = Calc.ClampedMap(Vector2.Distance(Position, target.Value), 0f, startDistance, 0.2f, 1f);
                if (Position == target.Value) RemoveSelf();
            }
            sprite.Color = Color.White * alpha;
        }
    }

    /// <summary>A pool of water; its top surface rises where ripples are, each ripple spreading out and dying away.</summary>
    [Tracked]
    [CustomEntity("water")]
    public class Water : Entity {
        public Surface TopSurface;

        public Water(Vector2 position, float width, float height) : base(position) {
            Collider = new Hitbox(width, height);
            TopSurface = new Surface(position, width);
            Depth = -9999;
        }

        public Water(EntityData data, Vector2 offset) : this(data.Position + offset, data.Width, data.Height) { }

        public override void Update() {
            base.Update();
            TopSurface.Position = Position;
            TopSurface.Update();
        }

        public override void Render() {
            Draw.Rect(Position, Width, Height, Color.LightSkyBlue * 0.3f);
            for (float x = 0f; x < Width; x += 2f)
                Draw.Rect(X + x, Y - TopSurface.GetSurfaceHeight(new Vector2(X + x, Y)), 2f, 1f, Color.LightSkyBlue);
        }

        public class Surface {
            public class Ripple {
                public float X, Height, Spread;
            }

            public Vector2 Position;
            public float Width;
            public List<Ripple> Ripples = new List<Ripple>();

            public Surface(Vector2 position, float width) {
                Position = position;
                Width = width;
            }

            /// <summary>How far the surface stands above its rest line at this X (0 when calm or outside).</summary>
            public float GetSurfaceHeight(Vector2 position) {
                if (position.X < Position.X || position.X > Position.X + Width) return 0f;
                return Ripples.Sum(r => r.Height * Math.Max(0f, 1f - Math.Abs(position.X - r.X) / r.Spread));
            }

            public void DoRipple(Vector2 position, float multiplier) =>
                Ripples.Add(new Ripple { X = position.X, Height = 4f * multiplier, Spread = 8f });

            public void Update() {
                foreach (Ripple ripple in Ripples) {
                    ripple.Height = Calc.Approach(ripple.Height, 0f, (1f + ripple.Height * 2f) * Engine.DeltaTime);
                    ripple.Spread += 48f * Engine.DeltaTime;
                }
                Ripples.RemoveAll(r => r.Height <= 0f);
            }
        }
    }

    // ---- Entities the mods only name: placeable, nothing more. ----

    [CustomEntity("waterfall")] public class WaterFall : Entity { public WaterFall(EntityData data, Vector2 offset) : base(data.Position + offset) { } }
    [CustomEntity("everest/customBirdTutorial")] public class CustomBirdTutorial : Entity { public CustomBirdTutorial(EntityData data, Vector2 offset) : base(data.Position + offset) { } }
    [CustomEntity("bgTiles")] public class BackgroundTiles : Entity { public BackgroundTiles(EntityData data, Vector2 offset) : base(data.Position + offset) { } }
    [CustomEntity("fakeWall")] public class FakeWall : Entity { public FakeWall(EntityData data, Vector2 offset) : base(data.Position + offset) => Collider = new Hitbox(data.Width, data.Height); }
    [CustomEntity("infiniteStar")] public class FlyFeather : Entity { public FlyFeather(EntityData data, Vector2 offset) : base(data.Position + offset) { } }
    [CustomEntity("booster")] public class Booster : Entity { public Booster(EntityData data, Vector2 offset) : base(data.Position + offset) { } }
    [CustomEntity("cloud")] public class Cloud : Entity { public Cloud(EntityData data, Vector2 offset) : base(data.Position + offset) { } }
    [CustomEntity("glider")] public class Glider : Actor { public Glider(EntityData data, Vector2 offset) : base(data.Position + offset) { } }
    [CustomEntity("torch")] public class Torch : Entity { public Torch(EntityData data, Vector2 offset) : base(data.Position + offset) { } }
    [CustomEntity("key")] public class Key : Entity { public Key(EntityData data, Vector2 offset) : base(data.Position + offset) { } }
    [CustomEntity("finalBoss")] public class FinalBoss : Entity { public FinalBoss(EntityData data, Vector2 offset) : base(data.Position + offset) { } }
    [CustomEntity("touchSwitch")] public class TouchSwitch : Entity { public TouchSwitch(EntityData data, Vector2 offset) : base(data.Position + offset) { } }
    [CustomEntity("zipMover")] public class ZipMover : Solid { public ZipMover(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false) { } }
    [CustomEntity("dreamBlock")] public class DreamBlock : Solid { public DreamBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, true) { } }
    [CustomEntity("switchGate")] public class SwitchGate : Solid { public SwitchGate(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false) { } }
    [CustomEntity("lockBlock")] public class LockBlock : Solid { public LockBlock(EntityData data, Vector2 offset) : base(data.Position + offset, 32f, 32f, false) { } }
    [CustomEntity("moveBlock")] public class MoveBlock : Solid { public MoveBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false) { } }
    [CustomEntity("swapBlock")] public class SwapBlock : Solid { public SwapBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false) { } }
    [CustomEntity("crushBlock")] public class CrushBlock : Solid { public CrushBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false) { } }
    [CustomEntity("bounceBlock")] public class BounceBlock : Solid { public BounceBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, true) { } }

    /// <summary>A decal: the image named "decals/" + its texture attribute, drawn where the map puts it.</summary>
    [CustomEntity("decal")]
    public class Decal : Entity {
        public string Name;

        public Decal(EntityData data, Vector2 offset) : base(data.Position + offset) {
            string texture = data.Attr("texture").Replace('\\', '/');
            if (texture.EndsWith(".png")) texture = texture.Substring(0, texture.Length - 4);
            Name = texture.StartsWith("decals/") ? texture : "decals/" + texture;
            Add(new Image(GFX.Game[Name]) { Scale = new Vector2(data.Float("scaleX", 1f), data.Float("scaleY", 1f)) }.CenterOrigin());
        }
    }

    /// <summary>A lookout (binoculars); `interacting` is true while the player looks through it (never, here).</summary>
    [CustomEntity("towerviewer")]
    public class Lookout : Entity {
#pragma warning disable CS0649
        private bool interacting;
#pragma warning restore CS0649

        public Lookout(EntityData data, Vector2 offset) : base(data.Position + offset) { }
    }

    /// <summary>A strawberry: follows the player once touched.</summary>
    [CustomEntity("strawberry")]
    public class Strawberry : Entity {
        public EntityID ID;
        public Follower Follower;

        public Strawberry(EntityData data, Vector2 offset, EntityID gid) : base(data.Position + offset) {
            ID = gid;
            Collider = new Hitbox(14f, 14f, -7f, -7f);
            Add(Follower = new Follower(gid));
            Add(new PlayerCollider(OnPlayer));
            Add(new Image(GFX.Game["collectables/strawberry/normal00"]).CenterOrigin());
        }

        /// <summary>
        /// Touching only makes it follow here, and nothing ever collects it. The game's strawberry
        /// is also collected later, once the player stands safely on the ground while it follows.
        /// </summary>
        public void OnPlayer(Player player) {
            if (Follower.Leader != null) return;
            player.Leader.GainFollower(Follower);
            Audio.Play("event:/game/general/strawberry_touch", Position);
        }
    }
}
