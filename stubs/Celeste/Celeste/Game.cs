// Stand-in for the game's services: tags, atlases, audio, input, settings, save data, freeze frames, wipes,
// the hi-res snow, wind, glitch and distortion values, and the components the mods use. Host output has no
// device here, so sound, music, rumble, shake, flash and freeze are each said in one line on standard output.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Monocle;
using FMOD.Studio;

namespace FMOD.Studio {
    /// <summary>
    /// Holds only the event path it was made with; FMOD's EventInstance wraps a native event handle
    /// that can be started, stopped and given parameters, none of which this class offers.
    /// </summary>
    public class EventInstance {
        public string Path;
        public EventInstance(string path) => Path = path;
    }
}

namespace Celeste {
    public class BitTag {
        private static int total;
        public readonly int Value;
        public readonly string Name;

        public BitTag(string name) {
            Name = name;
            // There is no limit on the number of tags here, unlike Monocle's BitTag, which throws
            // past 32 tags; in C# the shift count wraps, so a 33rd tag would get value 1 and share
            // its bit with the first.
            Value = 1 << total++;
        }

        public static implicit operator int(BitTag tag) => tag.Value;
    }

    public static class Tags {
        public static readonly BitTag Global = new BitTag("global");
        public static readonly BitTag Persistent = new BitTag("persistent");
        public static readonly BitTag HUD = new BitTag("hud");
        public static readonly BitTag FrozenUpdate = new BitTag("frozen_update");
        public static readonly BitTag PauseUpdate = new BitTag("pause_update");
        public static readonly BitTag TransitionUpdate = new BitTag("transition_update");
    }

    public static class TagsExt {
        public static readonly BitTag SubHUD = new BitTag("subhud");
    }

    public static class GFX {
        public static readonly Atlas Game = new Atlas();
        public static readonly Atlas Gui = new Atlas();
        private static BasicEffect vertexEffect;

        /// <summary>Draws coloured triangles in the current target's pixel space, moved by the matrix.</summary>
        public static void DrawVertices<T>(Matrix matrix, T[] vertices, int vertexCount, Effect effect = null, BlendState blendState = null) where T : struct, IVertexType {
            GraphicsDevice device = Engine.Instance.GraphicsDevice;
            vertexEffect ??= new BasicEffect(device) { VertexColorEnabled = true };
            vertexEffect.World = matrix;
            vertexEffect.View = Matrix.Identity;
            vertexEffect.Projection = Matrix.CreateOrthographicOffCenter(0, device.Viewport.Width, device.Viewport.Height, 0, 0, 1);
            device.BlendState = blendState ?? BlendState.AlphaBlend;
            device.RasterizerState = RasterizerState.CullNone;
            device.DepthStencilState = DepthStencilState.None;
            foreach (EffectPass pass in (effect ?? vertexEffect).CurrentTechnique.Passes) {
                pass.Apply();
                device.DrawUserPrimitives(PrimitiveType.TriangleList, vertices, 0, vertexCount / 3);
            }
        }
    }

    public static class OVR {
        public static readonly Atlas Atlas = new Atlas();
    }

    public static class Audio {
        public static EventInstance Play(string path) {
            Console.WriteLine($"audio: {path}");
            return new EventInstance(path);
        }

        /// <summary>
        /// The position is dropped here, while the game places the event at that position in the
        /// world.
        /// </summary>
        public static EventInstance Play(string path, Vector2 position) => Play(path);

        /// <summary>
        /// startPlaying and allowFadeOut are ignored and the result is always true, so callers
        /// cannot tell whether the track actually changed.
        /// </summary>
        public static bool SetMusic(string path, bool startPlaying = true, bool allowFadeOut = true) {
            Console.WriteLine($"music: {path}");
            return true;
        }

        public static bool SetAmbience(string path, bool startPlaying = true) {
            Console.WriteLine($"ambience: {path}");
            return true;
        }
    }

    public enum RumbleStrength { Climb, Light, Medium, Strong }
    public enum RumbleLength { Short, Medium, Long, FullSecond }
    public enum Facings { Right = 1, Left = -1 }

    /// <summary>The game's controls, on the keyboard keys the host holds.</summary>
    public static class Input {
        public static VirtualIntegerAxis MoveX = new VirtualIntegerAxis(Keys.Left, Keys.Right);
        public static VirtualIntegerAxis MoveY = new VirtualIntegerAxis(Keys.Up, Keys.Down);
        public static VirtualButton Jump = new VirtualButton(0.08f, Keys.C);
        public static VirtualButton Dash = new VirtualButton(0.08f, Keys.X);
        public static VirtualButton Grab = new VirtualButton(0f, Keys.Z);
        public static VirtualButton Pause = new VirtualButton(0f, Keys.Enter);
        public static bool GrabCheck => Grab.Check;
        public static bool DashPressed => Dash.Pressed;

        public static void Rumble(RumbleStrength strength, RumbleLength length) => Console.WriteLine($"rumble: {strength} {length}");
        public static void RumbleSpecific(float strength, float time) => Console.WriteLine($"rumble: {strength:0.###} for {time:0.###}");
    }

    public class Settings {
        public static Settings Instance = new Settings();
        public bool DisableFlashes;
        public bool DisableScreenShake;
    }

    public class SaveData {
        public static SaveData Instance = new SaveData();
        public Assists Assists;
    }

    public struct Assists {
        public bool Invincible;
        public bool InfiniteStamina;
    }

    public static class Celeste {
        private static VirtualRenderTarget wipeTarget;
        public static VirtualRenderTarget WipeTarget => wipeTarget ??= new VirtualRenderTarget(1920, 1080);

        public static void Freeze(float time) {
            if (Engine.FreezeTimer < time) Engine.FreezeTimer = time;
            Console.WriteLine($"freeze: {time:0.###}");
        }
    }

    /// <summary>A screen wipe: a renderer whose Percent runs from 0 to 1 over its duration, then calls its OnComplete.</summary>
    public abstract class ScreenWipe : Renderer {
        public static Color WipeColor = Color.Black;
        public Scene Scene;
        public bool WipeIn;
        public float Percent;
        public float Duration = 0.5f;
        public Action OnComplete;
        public bool Completed;

        protected ScreenWipe(Scene scene, bool wipeIn, Action onComplete = null) {
            Scene = scene;
            WipeIn = wipeIn;
            OnComplete = onComplete;
            scene.Add(this);
        }

        public override void Update(Scene scene) {
            if (Completed) return;
            Percent = Math.Min(1f, Percent + Engine.RawDeltaTime / Duration);
            if (Percent < 1f) return;
            Completed = true;
            OnComplete?.Invoke();
            if (WipeIn) scene.Remove(this);
        }

        public static void DrawPrimitives(VertexPositionColor[] vertices) =>
            GFX.DrawVertices(Engine.ScreenMatrix, vertices, vertices.Length);
    }

    public class FadeWipe : ScreenWipe {
        public FadeWipe(Scene scene, bool wipeIn, Action onComplete = null) : base(scene, wipeIn, onComplete) { }

        public override void Render(Scene scene) {
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, null, Engine.ScreenMatrix);
            Draw.Rect(-1f, -1f, 1922f, 1082f, WipeColor * (WipeIn ? 1f - Percent : Percent));
            Draw.SpriteBatch.End();
        }
    }

    public static class StarfieldWipe {
        public static readonly BlendState SubtractBlendmode = new BlendState {
            ColorSourceBlend = Blend.One, ColorDestinationBlend = Blend.One, ColorBlendFunction = BlendFunction.ReverseSubtract,
            AlphaSourceBlend = Blend.One, AlphaDestinationBlend = Blend.One, AlphaBlendFunction = BlendFunction.Add
        };
    }

    /// <summary>Big snowflakes drawn over the screen, drifting along Direction.</summary>
    public class HiresSnow : Renderer {
        public float Alpha = 1f;
        public float ParticleAlpha = 1f;
        public Vector2 Direction = new Vector2(-1f, 0f);
        public FadeWipe AttachAlphaTo;
        private MTexture snow;
        private MTexture overlay;
        private float timer;
        private float overlayAlpha;
        private readonly Vector2[] particles = new Vector2[50];

        public HiresSnow(float overlayAlpha = 0.45f) {
            this.overlayAlpha = overlayAlpha;
            snow = OVR.Atlas["snow"];
            overlay = OVR.Atlas["overlay"];
            for (int i = 0; i < particles.Length; i++) particles[i] = new Vector2(Calc.Random.NextFloat(1920f), Calc.Random.NextFloat(1080f));
        }

        public override void Update(Scene scene) {
            if (AttachAlphaTo != null) Alpha = AttachAlphaTo.Percent;
            timer += Engine.DeltaTime;
            for (int i = 0; i < particles.Length; i++) {
                particles[i] += Direction * 1000f * Engine.DeltaTime;
                particles[i].X = (particles[i].X + 1920f) % 1920f;
                particles[i].Y = (particles[i].Y + 1080f) % 1080f;
            }
        }

        public override void Render(Scene scene) {
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearWrap, null, null, null, Engine.ScreenMatrix);
            foreach (Vector2 p in particles) snow.DrawCentered(p, Color.White * (Alpha * ParticleAlpha), 2f);
            Draw.Rect(0f, 0f, 1920f, 1080f, Color.White * (Alpha * overlayAlpha * 0.1f));
            Draw.SpriteBatch.End();
        }
    }

    /// <summary>Moves the level's wind toward its target speed.</summary>
    public class WindController : Entity {
        private Vector2 targetSpeed;

        /// <summary>
        /// targetSpeed is never assigned, so the wind only eases back to zero at 1000 units per
        /// second; the game's WindController sets its target from a chosen wind pattern.
        /// </summary>
        public override void Update() {
            Level level = SceneAs<Level>();
            level.Wind = Calc.Approach(level.Wind, targetSpeed, 1000f * Engine.DeltaTime);
        }
    }

    public static class Glitch {
        public static float Value;
    }

    public static class Distort {
        public static float Anxiety;
        public static Vector2 AnxietyOrigin;
    }

    /// <summary>The game's own lightning strike: a jagged white line from its position down to its height, shown briefly.</summary>
    public class LightningStrike : Entity {
        private readonly float height;
        private float delay;
        private float life = 0.3f;
        private readonly Vector2[] points;

        public LightningStrike(Vector2 position, int seed, float height, float delay = 0f) : base(position) {
            this.height = height;
            this.delay = delay;
            Random random = new Random(seed);
            points = Enumerable.Range(0, 12).Select(i => new Vector2(random.Range(-8f, 8f), (height - position.Y) * i / 11f)).ToArray();
            Depth = -1000;
        }

        public override void Update() {
            if (delay > 0f) { delay -= Engine.DeltaTime; return; }
            life -= Engine.DeltaTime;
            if (life <= 0f) RemoveSelf();
        }

        public override void Render() {
            if (delay > 0f) return;
            for (int i = 1; i < points.Length; i++) Draw.Line(Position + points[i - 1], Position + points[i], Color.White, 2f);
        }
    }

    public class VertexLight : Component {
        public Vector2 Position;
        public Color Color;
        public float Alpha;
        public float StartRadius;
        public float EndRadius;

        public VertexLight(Color color, float alpha, int startFade, int endFade) : base(true, true) {
            Color = color;
            Alpha = alpha;
            StartRadius = startFade;
            EndRadius = endFade;
        }

        public Vector2 Center => (Entity?.Position ?? Vector2.Zero) + Position;
    }

    public class BloomPoint : Component {
        public Vector2 Position;
        public float Alpha;
        public float Radius;

        public BloomPoint(float alpha, float radius) : base(false, true) {
            Alpha = alpha;
            Radius = radius;
        }
    }

    public class MirrorReflection : Component {
        public MirrorReflection() : base(false, false) { }
    }

    /// <summary>Calls its action when the player's collider meets its entity's (or its own) collider.</summary>
    public class PlayerCollider : Component {
        public Action<Player> OnCollide;
        public Collider Collider;
        public Collider FeatherCollider;

        public PlayerCollider(Action<Player> onCollide, Collider collider = null, Collider featherCollider = null) : base(false, false) {
            OnCollide = onCollide;
            Collider = collider;
            FeatherCollider = featherCollider;
        }

        /// <summary>
        /// FeatherCollider is stored but never used here; the game swaps it in for Collider while
        /// the player is flying as a feather.
        /// </summary>
        public bool Check(Player player) {
            bool hit = Entity.Collidable && Overlap.Check(Entity, Collider, player);
            if (hit) OnCollide?.Invoke(player);
            return hit;
        }
    }

    public class Follower : Component {
        public EntityID ParentEntityID;
        public Leader Leader;
        public Follower(EntityID entityId) : base(true, false) => ParentEntityID = entityId;
    }

    /// <summary>Keeps the followers (strawberries, keys) and the past points they trail along.</summary>
    public class Leader : Component {
        public List<Follower> Followers = new List<Follower>();
        public List<Vector2> PastPoints = new List<Vector2>();

        public Leader() : base(true, false) { }

        public void GainFollower(Follower follower) {
            Followers.Add(follower);
            follower.Leader = this;
        }

        public void TransferFollowers() {
            foreach (Follower follower in Followers)
                if (follower.Entity != null && follower.Entity.Scene != Scene) Scene?.Add(follower.Entity);
        }

        public override void Update() {
            PastPoints.Insert(0, Entity.Position);
            if (PastPoints.Count > 50) PastPoints.RemoveAt(PastPoints.Count - 1);
            for (int i = 0; i < Followers.Count; i++)
                if (Followers[i].Entity != null) Followers[i].Entity.Position = PastPoints[Math.Min(PastPoints.Count - 1, 5 * (i + 1))];
        }
    }

    /// <summary>Afterimages: snapshots of a sprite that fade out.</summary>
    public static class TrailManager {
        public class Snapshot : Entity {
            public Color Color;
            public Vector2 SpriteScale;
            public float Duration, Percent;
            public bool UseRawDeltaTime;
            public MTexture Texture;

            public override void Update() {
                Percent += (UseRawDeltaTime ? Engine.RawDeltaTime : Engine.DeltaTime) / Duration;
                if (Percent >= 1f) RemoveSelf();
            }

            public override void Render() => Texture?.DrawCentered(Position, Color * (1f - Percent), SpriteScale);
        }

        /// <summary>
        /// The hair, frozenUpdate and ignoreskips arguments are ignored, so the snapshot shows only
        /// the sprite's texture, without the player's hair.
        /// </summary>
        public static Snapshot Add(Vector2 position, Image sprite, PlayerHair hair, Vector2 scale, Color color, int depth, float duration = 1f,
            bool frozenUpdate = false, bool useRawDeltaTime = false, bool ignoreskips = false, bool usespritedepth = false) {
            Snapshot snapshot = new Snapshot {
                Position = position, Texture = sprite?.Texture, SpriteScale = scale, Color = color, Duration = duration,
                UseRawDeltaTime = useRawDeltaTime, Depth = usespritedepth && sprite?.Entity != null ? sprite.Entity.Depth + 1 : depth
            };
            Engine.Scene?.Add(snapshot);
            return snapshot;
        }
    }
}
