// Stand-in for Monocle's graphics components (Image, Sprite), particles and the state machine.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Monocle {
    public class GraphicsComponent : Component {
        public Vector2 Position;
        public Vector2 Origin;
        public Vector2 Scale = Vector2.One;
        public float Rotation;
        public Color Color = Color.White;

        public GraphicsComponent(bool active) : base(active, true) { }

        public Vector2 RenderPosition => (Entity?.Position ?? Vector2.Zero) + Position;
    }

    public class Image : GraphicsComponent {
        public MTexture Texture;

        public Image(MTexture texture) : base(false) => Texture = texture;
        internal Image(MTexture texture, bool active) : base(active) => Texture = texture;

        public virtual float Width => Texture?.Width ?? 0;
        public virtual float Height => Texture?.Height ?? 0;

        public Image CenterOrigin() {
            Origin = new Vector2(Width / 2f, Height / 2f);
            return this;
        }

        public override void Render() => Texture?.Draw(RenderPosition, Origin, Color, Scale, Rotation);
    }

    /// <summary>An image that plays named animations: lists of atlas frames shown one after another.</summary>
    public class Sprite : Image {
        private class Animation {
            public float Delay;
            public MTexture[] Frames;
            public string Goto;
        }

        private readonly Dictionary<string, Animation> animations = new Dictionary<string, Animation>();
        private Atlas atlas;
        private string path;
        private Animation current;
        private int frame;
        private float timer;

        public string CurrentAnimationID { get; private set; } = "";
        public string LastAnimationID { get; private set; } = "";
        public bool Animating => current != null && current.Delay > 0f;
        public int CurrentAnimationFrame => frame;
        public Action<string> OnFinish;

        public Sprite(Atlas atlas, string path) : base(null, true) {
            this.atlas = atlas;
            this.path = path;
        }

        public Sprite() : this(null, "") { }

        public override float Width => Texture?.Width ?? 8f;
        public override float Height => Texture?.Height ?? 8f;

        public void Reset(Atlas atlas, string path) {
            this.atlas = atlas;
            this.path = path;
            animations.Clear();
            current = null;
            CurrentAnimationID = "";
        }

        private MTexture[] Frames(string key, int[] frames) {
            List<MTexture> all = atlas.GetAtlasSubtextures(path + key);
            if (frames == null || frames.Length == 0) return all.ToArray();
            return Array.ConvertAll(frames, i => all[Math.Min(i, all.Count - 1)]);
        }

        public void Add(string id, string key, float delay = 0f) => animations[id] = new Animation { Delay = delay, Frames = Frames(key, null) };
        public void Add(string id, string key, float delay, params int[] frames) => animations[id] = new Animation { Delay = delay, Frames = Frames(key, frames) };
        public void Add(string id, string key, float delay, string into, params int[] frames) =>
            animations[id] = new Animation { Delay = delay, Frames = Frames(key, frames), Goto = into };

        public bool Has(string id) => animations.ContainsKey(id);

        public void Play(string id, bool restart = false, bool randomizeFrame = false) {
            if (CurrentAnimationID == id && !restart) return;
            // An unknown id is ignored and the current animation keeps playing. Monocle's Sprite
            // throws instead.
            if (!animations.TryGetValue(id, out Animation animation)) return;
            LastAnimationID = CurrentAnimationID;
            CurrentAnimationID = id;
            current = animation;
            frame = randomizeFrame ? Calc.Random.Next(animation.Frames.Length) : 0;
            timer = 0f;
            Texture = animation.Frames.Length > 0 ? animation.Frames[frame] : null;
        }

        public override void Update() {
            if (current == null || current.Delay <= 0f) return;
            timer += Engine.DeltaTime;
            while (timer >= current.Delay) {
                timer -= current.Delay;
                frame++;
                if (frame >= current.Frames.Length) {
                    string done = CurrentAnimationID;
                    if (current.Goto != null) { Play(current.Goto, true); OnFinish?.Invoke(done); return; }
                    // An animation without a follow-on loops back to frame 0 here, and OnFinish is
                    // never called for it. Monocle's Sprite stops on the last frame and calls
                    // OnFinish.
                    frame = 0;
                }
                Texture = current.Frames[frame];
            }
        }
    }

    public class ParticleType {
        public Color Color = Color.White;
        public Color Color2 = Color.White;
        public float SpeedMin = 10f, SpeedMax = 20f;
        public float LifeMin = 0.5f, LifeMax = 1f;
        public float Direction = -MathHelper.PiOver2;
        public float DirectionRange = MathHelper.Pi;
        public float Size = 1f;
    }

    /// <summary>Particles: each moves on from its spawn with its type's speed and colour until its life runs out.</summary>
    public class ParticleSystem : Entity {
        private struct Particle {
            public Vector2 Position, Speed;
            public Color Color;
            public float Life, StartLife, Size;
        }

        private readonly List<Particle> particles = new List<Particle>();

        /// <summary>
        /// maxParticles is ignored, so the list grows with every Emit. Monocle's ParticleSystem
        /// keeps a fixed array of that size and overwrites its oldest slots.
        /// </summary>
        public ParticleSystem(int depth, int maxParticles) => Depth = depth;

        public int Count => particles.Count;

        public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange) {
            for (int i = 0; i < amount; i++) {
                float angle = type.Direction + Calc.Random.Range(-type.DirectionRange / 2f, type.DirectionRange / 2f);
                float life = Calc.Random.Range(type.LifeMin, type.LifeMax);
                particles.Add(new Particle {
                    Position = position + new Vector2(Calc.Random.Range(-positionRange.X, positionRange.X), Calc.Random.Range(-positionRange.Y, positionRange.Y)),
                    Speed = Calc.AngleToVector(angle, Calc.Random.Range(type.SpeedMin, type.SpeedMax)),
                    Color = Calc.Random.Chance(0.5f) ? type.Color : type.Color2,
                    Life = life, StartLife = life, Size = type.Size
                });
            }
        }

        public void Emit(ParticleType type, Vector2 position) => Emit(type, 1, position, Vector2.Zero);

        public override void Update() {
            for (int i = particles.Count - 1; i >= 0; i--) {
                Particle p = particles[i];
                p.Life -= Engine.DeltaTime;
                p.Position += p.Speed * Engine.DeltaTime;
                if (p.Life <= 0f) particles.RemoveAt(i); else particles[i] = p;
            }
        }

        public override void Render() {
            foreach (Particle p in particles) Draw.Rect(p.Position, p.Size, p.Size, p.Color * (p.Life / p.StartLife));
        }
    }

    /// <summary>Runs one update callback for the current state; the callback's answer is the next state.</summary>
    public class StateMachine : Component {
        private readonly Func<int>[] updates;
        private readonly Action[] begins;
        private readonly Action[] ends;
        private readonly Func<IEnumerator>[] coroutines;
        private readonly Coroutine currentCoroutine = new Coroutine();
        private int state;
        public int PreviousState { get; private set; }

        public StateMachine(int maxStates = 10) : base(true, false) {
            updates = new Func<int>[maxStates];
            begins = new Action[maxStates];
            ends = new Action[maxStates];
            coroutines = new Func<IEnumerator>[maxStates];
        }

        public void SetCallbacks(int state, Func<int> onUpdate, Func<IEnumerator> coroutine = null, Action begin = null, Action end = null) {
            updates[state] = onUpdate;
            coroutines[state] = coroutine;
            begins[state] = begin;
            ends[state] = end;
        }

        public int State {
            get => state;
            set {
                if (state == value) return;
                PreviousState = state;
                ends[state]?.Invoke();
                state = value;
                begins[state]?.Invoke();
                if (coroutines[state] != null) currentCoroutine.Replace(coroutines[state]());
                else currentCoroutine.Cancel();
            }
        }

        public static implicit operator int(StateMachine machine) => machine.state;

        public override void Update() {
            if (updates[state] != null) State = updates[state]();
            if (currentCoroutine.Active) currentCoroutine.Update();
        }
    }
}
