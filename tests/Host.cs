// The tests' host: starts the engine and loads the mods' modules once, as the example does, and plays small maps.
using System;
using System.IO;
using System.Linq;
using Celeste;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
    /// <summary>
    /// Static host shared by every test; the assembly turns off parallel runs because the engine,
    /// scene and held keys are process-wide.
    /// </summary>
    public static class Host {
        private static Engine engine;

        public static void Start() {
            // Later calls return here, so the engine starts and the three mods load only once per
            // test run.
            if (engine != null) return;
            engine = new Engine();
            engine.Start();
            Everest.Content.Roots.Add(Path.Combine(Path.GetTempPath(), "mods-tests-content"));
            Everest.Loader.LoadMods(typeof(ContortHelper.ContortModule).Assembly, typeof(Celeste.Mod.Pelrelio.PelrelioModule).Assembly,
                typeof(VivHelper.VivHelperModule).Assembly);
        }

        /// <summary>Opens a one-or-more-room map given as the XML form's rooms (and optional map attributes / style).</summary>
        public static Level Play(string rooms, string mapAttributes = "", string style = "") {
            Start();
            // A fresh GUID name per call keeps maps from different tests from overwriting each
            // other.
            string path = Path.Combine(Path.GetTempPath(), $"mods-test-{Guid.NewGuid():N}.xml");
            File.WriteAllText(path, $"<Map {mapAttributes}><levels>{rooms}</levels><Style>{style}</Style></Map>");
            Level level = Level.Load(new Session(new MapData(path)));
            engine.SetSceneNow(level);
            // The file is removed only after the level is loaded and set as the scene. If loading
            // throws, it stays in the temp folder.
            File.Delete(path);
            return level;
        }

        /// <summary>A 320x184 room named "a" with the given entities and triggers, a floor under the spawn at (40, 160).</summary>
        public static Level PlayRoom(string entities, string triggers = "", string style = "", string mapAttributes = "") =>
            Play($"<level name=\"a\" x=\"0\" y=\"0\" width=\"320\" height=\"184\"><entities><player x=\"40\" y=\"160\"/>" +
                 $"<solid id=\"900\" x=\"0\" y=\"160\" width=\"320\" height=\"24\"/>{entities}</entities><triggers>{triggers}</triggers></level>",
                mapAttributes, style);

        /// <summary>Runs frames at 60 a second with the given keys held.</summary>
        public static void Step(int frames = 1, params Keys[] held) {
            for (int i = 0; i < frames; i++) {
                // Keys are reset every frame, so a key held in one Step call never carries into
                // the next.
                MInput.HeldKeys.Clear();
                foreach (Keys key in held) MInput.HeldKeys.Add(key);
                engine.Step();
            }
            MInput.HeldKeys.Clear();
        }

        /// <summary>
        /// Throws InvalidCastException if the current scene is not a Level.
        /// </summary>
        public static Level Level => (Level) Engine.Scene;
        public static Player Player => Level.Tracker.GetEntity<Player>();
        public static T Get<T>() where T : Entity => Level.Tracker.GetEntity<T>();
        /// <summary>
        /// Counts subclasses of T as well, scanning every entity in the level.
        /// </summary>
        public static int Count<T>() where T : Entity => Level.Entities.Count(e => e is T);

        public static Color[] Pixels() {
            var target = GameplayBuffers.Gameplay.Target;
            Color[] data = new Color[target.Width * target.Height];
            target.GetData(data);
            return data;
        }

        /// <summary>The gameplay buffer's pixel at a point of the world, through the level's camera.</summary>
        public static Color PixelAt(Color[] pixels, Vector2 world) {
            Vector2 p = world - Level.Camera.Position;
            // Assumes rows 320 pixels wide. World (100, 50) with the camera at (0, 0) gives index
            // 50 * 320 + 100 = 16100. Fractions are truncated.
            return pixels[(int) p.Y * 320 + (int) p.X];
        }

        /// <summary>What the host printed while the action ran.</summary>
        public static string Output(Action action) {
            TextWriter old = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            // Console output is restored even when the action throws.
            try { action(); } finally { Console.SetOut(old); }
            return writer.ToString();
        }
    }
}
