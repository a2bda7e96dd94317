// The host's part and no more: loads ContortHelper's and Pelrelio's modules (and the VivHelper stand-in) as Everest
// does, opens the map's first room and plays it frame by frame, printing a trace and saving screenshots.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod;
using Microsoft.Xna.Framework.Input;
using Monocle;

public static class Program {
    public static int Main(string[] args) {
        // Without a map path it prints usage and exits with code 2.
        if (args.Length == 0) {
            Console.Error.WriteLine("usage: Example MAP [--frames N] [--hold KEY:FROM-TO]... [--shot FRAME]... [--out DIR]");
            return 2;
        }
        // The full path lets GetDirectoryName give the map's folder for the content roots.
        string map = Path.GetFullPath(args[0]), outDir = ".";
        int frames = 120;
        List<(string key, int from, int to)> holds = new List<(string, int, int)>();
        HashSet<int> shots = new HashSet<int>();
        for (int i = 1; i < args.Length; i++) {
            switch (args[i]) {
                // Each value option takes the next argument; a missing value or a bad number
                // throws rather than returning 2.
                case "--frames": frames = int.Parse(args[++i]); break;
                case "--out": outDir = args[++i]; break;
                case "--shot": shots.Add(int.Parse(args[++i])); break;
                case "--hold":
                    // "jump:10-20" splits into jump, 10 and 20: the key is held from frame 10
                    // through frame 20, both included. A negative number cannot be written this
                    // way.
                    string[] parts = args[++i].Split(':', '-');
                    holds.Add((parts[0].ToLowerInvariant(), int.Parse(parts[1]), int.Parse(parts[2])));
                    break;
                default: Console.Error.WriteLine($"unknown option {args[i]}"); return 2;
            }
        }
        Directory.CreateDirectory(outDir);

        using Engine engine = new Engine();
        engine.Start();
        // The map's folder becomes a content root before the modules load.
        Everest.Content.Roots.Add(Path.GetDirectoryName(map));
        Everest.Loader.LoadMods(typeof(ContortHelper.ContortModule).Assembly, typeof(Celeste.Mod.Pelrelio.PelrelioModule).Assembly,
            typeof(VivHelper.VivHelperModule).Assembly);
        // Built after the modules load, because KeyNames reads their settings' bindings.
        Dictionary<string, Keys> keys = KeyNames();
        // Every hold key is checked before the level opens; the first unknown one stops the run
        // with code 2.
        foreach (string key in holds.Select(h => h.key).Where(k => !keys.ContainsKey(k))) {
            Console.Error.WriteLine($"unknown key '{key}'; known: {string.Join(", ", keys.Keys)}");
            return 2;
        }

        engine.SetSceneNow(Level.Load(new Session(new MapData(map))));
        for (int frame = 1; frame <= frames; frame++) {
            // Cleared every frame, so a key stays down only inside its hold range.
            MInput.HeldKeys.Clear();
            foreach ((string key, int from, int to) in holds)
                if (frame >= from && frame <= to) MInput.HeldKeys.Add(keys[key]);
            engine.Step();
            // With 100 frames, traces print at 30, 60, 90 and 100.
            if (frame % 30 == 0 || frame == frames) Trace(frame);
            // Shots are taken after the step; a shot frame beyond the frame count is never saved.
            if (shots.Contains(frame)) {
                string file = Path.Combine(outDir, $"frame-{frame}.png");
                engine.SaveScreenshot(file);
                Console.WriteLine($"saved {file}");
            }
        }
        // Only reached on a normal finish; an exception in the loop skips unloading.
        Everest.Loader.UnloadMods();
        return 0;
    }

    /// <summary>The game's controls, and each button binding the loaded modules' settings declare, by lower-case name.</summary>
    private static Dictionary<string, Keys> KeyNames() {
        // Arrow keys move; jump, dash and grab use the first key of their game input.
        Dictionary<string, Keys> keys = new Dictionary<string, Keys> {
            ["left"] = Keys.Left, ["right"] = Keys.Right, ["up"] = Keys.Up, ["down"] = Keys.Down,
            ["jump"] = Input.Jump.Keys[0], ["dash"] = Input.Dash.Keys[0], ["grab"] = Input.Grab.Keys[0]
        };
        // Each loaded module with settings adds its ButtonBinding properties by lower-cased name,
        // such as TimeStop giving "timestop"; a later name overwrites an earlier one, the game's
        // controls included.
        foreach (EverestModule module in Everest.Modules.Where(m => m._Settings != null))
        foreach (PropertyInfo property in module.SettingsType.GetProperties().Where(p => p.PropertyType == typeof(ButtonBinding))) {
            ButtonBinding binding = (ButtonBinding) property.GetValue(module._Settings);
            // A binding with no keys, or a null one, adds no name.
            if (binding?.Keys.Count > 0) keys[property.Name.ToLowerInvariant()] = binding.Keys[0];
        }
        return keys;
    }

    private static void Trace(int frame) {
        // Any other scene prints only its type name, or nothing after it when there is no scene.
        if (Engine.Scene is not Level level) {
            Console.WriteLine($"frame {frame} scene {Engine.Scene?.GetType().Name}");
            return;
        }
        Player player = level.Tracker.GetEntity<Player>();
        // Position and speed show at most one decimal, such as (12.5, 40).
        string body = player == null ? "player none" :
            $"player ({player.X:0.#}, {player.Y:0.#}) speed ({player.Speed.X:0.#}, {player.Speed.Y:0.#}) state {player.StateMachine.State} dead {player.Dead}";
        Console.WriteLine($"frame {frame} room {level.Session.Level} {body} camera {level.Camera.Position}");
        // Entities are counted per type name and sorted by name, as in "Player 1, SolidTiles 3".
        Console.WriteLine("  entities: " + string.Join(", ", level.Entities.GroupBy(e => e.GetType().Name).OrderBy(g => g.Key).Select(g => $"{g.Key} {g.Count()}")));
    }
}
