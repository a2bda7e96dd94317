// Stand-in for Celeste.Level and its loader: loads a room's entities and triggers from the map through the mods'
// [CustomEntity] constructors, the backdrops through [CustomBackdrop] and Everest's event, and renders the
// gameplay, lights, backdrops and wipes through real render targets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste {
    public class Level : Scene {
        public Session Session;
        public Camera Camera = new Camera(320, 180);
        public Vector2 CameraOffset;
        public Rectangle Bounds;
        public Vector2 Wind;
        public HiresSnow HiresSnow;
        public bool InCutscene;
        public bool Transitioning;
        public bool CanPause = true;
        public bool Frozen;
        public GameplayRenderer GameplayRenderer = new GameplayRenderer();
        public BackdropRenderer Background = new BackdropRenderer();
        public BackdropRenderer Foreground = new BackdropRenderer();
        public LightingRenderer Lighting = new LightingRenderer();
        public DisplacementRenderer Displacement = new DisplacementRenderer();
        public ParticleSystem Particles = new ParticleSystem(-8000, 400);
        public ParticleSystem ParticlesBG = new ParticleSystem(8000, 400);
        public ParticleSystem ParticlesFG = new ParticleSystem(-50000, 400);
        private WindController windController;
        private ScreenWipe wipe;
        private Color flashColor;
        private float flash;
        private float shakeTimer;

        public Vector2 LevelOffset => new Vector2(Bounds.Left, Bounds.Top);
        public bool FrozenOrPaused => Frozen || Paused;
        public float ShakeTimer => shakeTimer;

        public ScreenWipe Wipe {
            get => wipe;
            set {
                if (wipe != null && wipe != value) Remove(wipe);
                wipe = value;
            }
        }

        /// <summary>Makes the level of a session, as the game's level loader does, and loads its first room.</summary>
        public static Level Load(Session session) {
            foreach (EverestModule module in Everest.Modules) module.LoadSession();
            GameplayBuffers.Create();
            Level level = new Level { Session = session };
            level.windController = new WindController();
            foreach (Entity entity in new Entity[] { level.windController, level.Particles, level.ParticlesBG, level.ParticlesFG }) {
                entity.AddTag(Tags.Global);
                level.Add(entity);
            }
            level.Background.Backdrops.AddRange(LoadBackdrops(session.MapData, session.MapData.Background));
            level.Foreground.Backdrops.AddRange(LoadBackdrops(session.MapData, session.MapData.Foreground));
            level.LoadLevel(Player.IntroTypes.Respawn, true);
            return level;
        }

        private static IEnumerable<Backdrop> LoadBackdrops(MapData map, BinaryPacker.Element parent) {
            foreach (BinaryPacker.Element child in parent.Children) {
                Backdrop backdrop = Everest.Events.Level.LoadBackdrop(map, child, parent);
                if (backdrop == null) {
                    Type type = Registry.Backdrops.TryGetValue(child.Name, out Type t) ? t : null;
                    if (type == null) {
                        Logger.Log(LogLevel.Warn, "Level", $"no backdrop named {child.Name}");
                        continue;
                    }
                    backdrop = (Backdrop) (type.GetConstructor(new[] { typeof(BinaryPacker.Element) }) != null
                        ? Activator.CreateInstance(type, child)
                        : Activator.CreateInstance(type));
                }
                backdrop.Only = child.Attr("only", "*");
                yield return backdrop;
            }
        }

        public void LoadLevel(Player.IntroTypes playerIntro, bool isFromLoader = false) {
            LevelData data = Session.LevelData ?? throw new KeyNullException(Session.Level);
            Bounds = data.Bounds;
            Vector2 offset = data.Position;
            foreach (EntityData entity in data.Entities)
                if (!Session.DoNotLoad.Contains(new EntityID(data.Name, entity.ID))) LoadEntity(entity, offset, new EntityID(data.Name, entity.ID));
            foreach (EntityData trigger in data.Triggers)
                if (!Session.DoNotLoad.Contains(new EntityID(data.Name, trigger.ID + 10000000))) LoadEntity(trigger, offset, new EntityID(data.Name, trigger.ID));
            if (playerIntro != Player.IntroTypes.Transition) {
                Vector2 spawn = Session.RespawnPoint ?? (data.Spawns.Count > 0 ? data.Spawns[0] : offset + new Vector2(16f, data.Bounds.Height - 16f));
                Session.RespawnPoint = spawn;
                Player player = new Player(spawn, PlayerSpriteMode.Madeline);
                Add(player);
            }
            Everest.Events.Level.LoadLevel(this, playerIntro, isFromLoader);
            Entities.UpdateLists();
            if (playerIntro != Player.IntroTypes.Transition) Camera.Position = Tracker.GetEntity<Player>()?.CameraTarget ?? Camera.Position;
        }

        private void LoadEntity(EntityData data, Vector2 offset, EntityID id) {
            if (!Registry.Entities.TryGetValue(data.Name, out Type type)) {
                Logger.Log(LogLevel.Warn, "Level", $"no entity named {data.Name}");
                return;
            }
            ConstructorInfo withId = type.GetConstructor(new[] { typeof(EntityData), typeof(Vector2), typeof(EntityID) });
            Entity entity = withId != null
                ? (Entity) withId.Invoke(new object[] { data, offset, id })
                : (Entity) Activator.CreateInstance(type, data, offset);
            Add(entity);
        }

        public void UnloadLevel() {
            foreach (Entity entity in Entities)
                if (!entity.TagCheck(Tags.Global)) Remove(entity);
            Entities.UpdateLists();
        }

        public override void Update() {
            if (flash > 0f) flash = Math.Max(0f, flash - Engine.DeltaTime * 4f);
            if (shakeTimer > 0f) shakeTimer = Math.Max(0f, shakeTimer - Engine.DeltaTime);
            base.Update();
            foreach (Backdrop backdrop in Background.Backdrops.Concat(Foreground.Backdrops)) {
                backdrop.Visible = backdrop.IsVisible(this);
                backdrop.Update(this);
            }
            Displacement.Update(this);
        }

        public override void BeforeRender() {
            base.BeforeRender();
            if (HiresSnow != null && !RendererList.Renderers.Contains(HiresSnow)) HiresSnow.BeforeRender(this);
        }

        /// <summary>
        /// No bloom, colour grade or shake offset is applied on the way to the screen, unlike the
        /// game's level render.
        /// </summary>
        public override void Render() {
            GraphicsDevice device = Engine.Instance.GraphicsDevice;
            RenderTargetBinding[] screen = device.GetRenderTargets();
            device.SetRenderTarget(GameplayBuffers.Gameplay);
            device.Clear(Color.Transparent);
            GameplayRenderer.Render(this);
            Lighting.Render(this);

            device.SetRenderTarget(GameplayBuffers.Level);
            device.Clear(Color.Black);
            Background.Render(this);
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, RasterizerState.CullNone);
            Draw.SpriteBatch.Draw(GameplayBuffers.Gameplay, Vector2.Zero, Color.White);
            Draw.SpriteBatch.End();
            Foreground.Render(this);
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, RasterizerState.CullNone, null, Camera.Matrix);
            Displacement.Render(this);
            if (flash > 0f) Draw.Rect(Camera.X - 1f, Camera.Y - 1f, 322f, 182f, flashColor * flash);
            Draw.SpriteBatch.End();

            device.SetRenderTargets(screen);
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, RasterizerState.CullNone);
            Draw.SpriteBatch.Draw(GameplayBuffers.Level, Vector2.Zero, null, Color.White, 0f, Vector2.Zero, Engine.ViewWidth / 320f, SpriteEffects.None, 0f);
            Draw.SpriteBatch.End();
            HiresSnow?.Render(this);
            foreach (Renderer renderer in RendererList.Renderers.ToArray())
                if (renderer.Visible && renderer != HiresSnow) renderer.Render(this);
        }

        /// <summary>
        /// Only raises the shake timer and logs it. Nothing here moves the view by the timer,
        /// unlike the game, where a running shake offsets the drawn level.
        /// </summary>
        public void Shake(float time = 0.3f) {
            shakeTimer = Math.Max(shakeTimer, time);
            Console.WriteLine($"shake: {time:0.###}");
        }

        /// <summary>
        /// The direction only goes to the log, and the timer is the same one Shake uses.
        /// </summary>
        public void DirectionalShake(Vector2 dir, float time = 0.3f) {
            shakeTimer = Math.Max(shakeTimer, time);
            Console.WriteLine($"shake: {time:0.###} direction ({dir.X:0.##}, {dir.Y:0.##})");
        }

        /// <summary>
        /// drawPlayerOver only goes to the log, so the flash always covers the whole gameplay,
        /// player included. The game can instead draw the player above the flash.
        /// </summary>
        public void Flash(Color color, bool drawPlayerOver = false) {
            flashColor = color;
            flash = 1f;
            Console.WriteLine($"flash: {color} player over {drawPlayerOver}");
        }

        /// <summary>Starts the map's wipe (the class the map names, made with (scene, wipeIn, onComplete)); a fade where it names none.</summary>
        public void DoScreenWipe(bool wipeIn, Action onComplete = null, bool hiresSnow = false) {
            Type type = Session.MapData.Wipe == null ? null : AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(Session.MapData.Wipe)).FirstOrDefault(t => t != null);
            Wipe = type == null
                ? new FadeWipe(this, wipeIn, onComplete)
                : (ScreenWipe) Activator.CreateInstance(type, this, wipeIn, onComplete);
        }

        public void EndCutscene() => InCutscene = false;

        /// <summary>Leaves the level as the game does, telling Everest's OnExit.</summary>
        public void Exit(LevelExit.Mode mode) {
            LevelExit exit = new LevelExit(mode, Session, HiresSnow);
            Everest.Events.Level.Exit(this, exit, mode, Session, HiresSnow);
            Engine.Scene = exit;
        }

        private class KeyNullException : Exception {
            public KeyNullException(string room) : base($"no room named '{room}' in the map") { }
        }

        /// <summary>The map names of every loaded assembly's [CustomEntity] and [CustomBackdrop] types.</summary>
        private static class Registry {
            public static readonly Dictionary<string, Type> Entities = new Dictionary<string, Type>();
            public static readonly Dictionary<string, Type> Backdrops = new Dictionary<string, Type>();

            static Registry() {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                foreach (Type type in SafeTypes(assembly)) {
                    foreach (CustomEntityAttribute attribute in type.GetCustomAttributes<CustomEntityAttribute>(false))
                        if (typeof(Entity).IsAssignableFrom(type)) foreach (string id in attribute.IDs) Entities[id.Trim()] = type;
                    foreach (CustomBackdropAttribute attribute in type.GetCustomAttributes<CustomBackdropAttribute>(false))
                        foreach (string id in attribute.IDs) Backdrops[id.Trim()] = type;
                }
            }

            private static Type[] SafeTypes(Assembly assembly) {
                try { return assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
            }
        }
    }

    public class LevelExit : Scene {
        public enum Mode { SaveAndQuit, GiveUp, Completed, CompletedInterlude, Restart, GoldenBerryRestart }
        public Mode ExitMode;
        public Session Session;

        /// <summary>
        /// The snow argument is ignored and the scene only keeps the mode and session, unlike the
        /// game's exit scene, which keeps the snow and runs the save or restart itself.
        /// </summary>
        public LevelExit(Mode mode, Session session, HiresSnow snow = null) {
            ExitMode = mode;
            Session = session;
        }
    }

    public static class GameplayBuffers {
        public static VirtualRenderTarget Gameplay;
        public static VirtualRenderTarget Level;
        public static VirtualRenderTarget TempA;
        public static VirtualRenderTarget TempB;
        public static VirtualRenderTarget Light;

        internal static void Create() {
            if (Gameplay != null) return;
            Gameplay = new VirtualRenderTarget(320, 180);
            Level = new VirtualRenderTarget(320, 180);
            TempA = new VirtualRenderTarget(320, 180);
            TempB = new VirtualRenderTarget(320, 180);
            Light = new VirtualRenderTarget(320, 180);
        }
    }

    /// <summary>Draws the level's entities (but the HUD's) through the level's camera.</summary>
    public class GameplayRenderer : Renderer {
        public override void Render(Scene scene) => On.Celeste.GameplayRenderer.RenderHooks.Invoke(this, scene);

        internal void orig_Render(Scene scene) {
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null,
                ((Level) scene).Camera.Matrix);
            scene.Entities.RenderExcept(Tags.HUD);
            Draw.SpriteBatch.End();
        }
    }

    public class BackdropRenderer : Renderer {
        public List<Backdrop> Backdrops = new List<Backdrop>();

        public override void Render(Scene scene) {
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointWrap, null, RasterizerState.CullNone);
            foreach (Backdrop backdrop in Backdrops) if (backdrop.Visible) backdrop.Render(scene);
            Draw.SpriteBatch.End();
        }
    }

    public abstract class Backdrop {
        public bool Visible = true;
        public string Only = "*";
        public string Name;

        public virtual bool IsVisible(Level level) =>
            Only == "*" || Only.Split(',').Any(room => room.Trim() == level.Session.Level);

        public virtual void Update(Scene scene) { }
        public virtual void BeforeRender(Scene scene) { }
        public virtual void Render(Scene scene) { }
    }

    /// <summary>Adds each vertex light of the level onto the gameplay, a soft disc of its colour and alpha.</summary>
    public class LightingRenderer : Renderer {
        private static Texture2D disc;

        public override void Render(Scene scene) {
            disc ??= MakeDisc(64);
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, null, RasterizerState.CullNone, null, ((Level) scene).Camera.Matrix);
            foreach (VertexLight light in scene.Tracker.GetComponents<VertexLight>().Cast<VertexLight>())
                if (light.Visible && light.Alpha > 0f)
                    Draw.SpriteBatch.Draw(disc, light.Center, null, light.Color * (light.Alpha * 0.5f), 0f, new Vector2(32f), light.EndRadius / 32f, SpriteEffects.None, 0f);
            Draw.SpriteBatch.End();
        }

        private static Texture2D MakeDisc(int size) {
            Texture2D texture = new Texture2D(Engine.Instance.GraphicsDevice, size, size);
            Color[] data = new Color[size * size];
            for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++) {
                float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(size / 2f)) / (size / 2f);
                data[y * size + x] = Color.White * MathHelper.Clamp(1f - d, 0f, 1f);
            }
            texture.SetData(data);
            return texture;
        }
    }

    /// <summary>Displacement bursts: each grows from its start radius to its end radius and fades over its duration (drawn here as a ring).</summary>
    public class DisplacementRenderer : Renderer {
        public class Burst {
            public MTexture Texture;
            public Vector2 Position;
            public float Duration, Percent, RadiusFrom, RadiusTo, AlphaFrom;
            public Ease.Easer AlphaEase, RadiusEase;
            public float Radius => MathHelper.Lerp(RadiusFrom, RadiusTo, (RadiusEase ?? Ease.Linear)(Percent));
            public float Alpha => AlphaFrom * (1f - (AlphaEase ?? Ease.Linear)(Percent));
        }

        public readonly List<Burst> Bursts = new List<Burst>();

        public Burst AddBurst(Vector2 position, float duration, float radiusFrom, float radiusTo, float alpha = 1f, Ease.Easer alphaEase = null, Ease.Easer radiusEase = null) {
            Burst burst = new Burst {
                Position = position, Duration = duration, RadiusFrom = radiusFrom, RadiusTo = radiusTo, AlphaFrom = alpha,
                AlphaEase = alphaEase, RadiusEase = radiusEase
            };
            Bursts.Add(burst);
            return burst;
        }

        public override void Update(Scene scene) {
            foreach (Burst burst in Bursts.ToArray()) {
                burst.Percent += burst.Duration <= 0f ? 1f : Engine.DeltaTime / burst.Duration;
                if (burst.Percent >= 1f) Bursts.Remove(burst);
            }
        }

        public override void Render(Scene scene) {
            foreach (Burst burst in Bursts) Draw.Circle(burst.Position, burst.Radius, Color.White * (burst.Alpha * 0.5f), 16);
        }
    }
}
