// Stand-in for the mod loader Everest: modules, their settings and sessions, the loader, events, content,
// the logger, button bindings and the attributes that name a mod's entities and backdrops.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace Celeste.Mod {
    /// <summary>
    /// Imitates Everest's mod loading: each concrete EverestModule in the given assemblies is
    /// created, given default settings and a session, registered and loaded, and all are
    /// initialized once every one is loaded; level events, content lookup under host-named folders,
    /// logging and button bindings cover only what a mod's code calls.
    /// </summary>
    public class EverestModuleMetadata {
        public string Name;
        public Version Version = new Version(1, 0, 0);
    }

    public class EverestModuleSettings { }

    public class EverestModuleSession { }

    public abstract class EverestModule {
        public EverestModuleMetadata Metadata { get; set; } = new EverestModuleMetadata();
        public virtual Type SettingsType => null;
        public virtual Type SessionType => null;
        public EverestModuleSettings _Settings { get; set; }
        public EverestModuleSession _Session { get; set; }

        public abstract void Load();
        public abstract void Unload();
        public virtual void Initialize() { }

        /// <summary>Creates the settings object from SettingsType, with each button binding made from its default.</summary>
        public virtual void LoadSettings() {
            if (SettingsType == null) return;
            // Always builds fresh defaults; Everest instead loads the module's saved settings.
            _Settings = (EverestModuleSettings) Activator.CreateInstance(SettingsType);
            foreach (PropertyInfo property in SettingsType.GetProperties().Where(p => p.PropertyType == typeof(ButtonBinding))) {
                DefaultButtonBindingAttribute defaults = property.GetCustomAttribute<DefaultButtonBindingAttribute>();
                ButtonBinding binding = new ButtonBinding();
                // Only the default key is bound and the attribute's button is ignored, though
                // Everest binds both.
                if (defaults != null) binding.Keys.Add(defaults.Key);
                property.SetValue(_Settings, binding);
            }
        }

        public virtual void LoadSession() {
            if (SessionType != null) _Session = (EverestModuleSession) Activator.CreateInstance(SessionType);
        }
    }

    public static class Everest {
        public static readonly List<EverestModule> Modules = new List<EverestModule>();

        public static class Loader {
            /// <summary>Loads the mods' assemblies as Everest does: creates each module, registers and loads it; once all are loaded, initializes them.</summary>
            public static List<EverestModule> LoadMods(params Assembly[] assemblies) {
                List<EverestModule> loaded = new List<EverestModule>();
                foreach (Assembly assembly in assemblies)
                foreach (Type type in assembly.GetTypes().Where(t => typeof(EverestModule).IsAssignableFrom(t) && !t.IsAbstract)) {
                    EverestModule module = (EverestModule) Activator.CreateInstance(type);
                    // Named after the assembly with version 1.0.0; Everest reads both from the
                    // mod's metadata.
                    module.Metadata = new EverestModuleMetadata { Name = assembly.GetName().Name };
                    module.LoadSettings();
                    module.LoadSession();
                    Modules.Add(module);
                    module.Load();
                    Logger.Log("Everest", $"loaded module {type.FullName}");
                    loaded.Add(module);
                }
                foreach (EverestModule module in loaded) module.Initialize();
                return loaded;
            }

            public static void UnloadMods() {
                foreach (EverestModule module in Modules.ToArray()) {
                    module.Unload();
                    Modules.Remove(module);
                }
            }

            /// <summary>
            /// Compares names only; Everest also checks that the loaded version satisfies the
            /// dependency's.
            /// </summary>
            public static bool DependencyLoaded(EverestModuleMetadata meta) => Modules.Any(m => m.Metadata.Name == meta.Name);
        }

        public static class Events {
            public static class Level {
                public delegate void ExitHandler(global::Celeste.Level level, LevelExit exit, LevelExit.Mode mode, Session session, HiresSnow snow);
                public delegate Backdrop LoadBackdropHandler(MapData map, BinaryPacker.Element child, BinaryPacker.Element above);
                public delegate void LoadLevelHandler(global::Celeste.Level level, Player.IntroTypes playerIntro, bool isFromLoader);

                public static event ExitHandler OnExit;
                public static event LoadBackdropHandler OnLoadBackdrop;
                public static event LoadLevelHandler OnLoadLevel;

                internal static void Exit(global::Celeste.Level level, LevelExit exit, LevelExit.Mode mode, Session session, HiresSnow snow) =>
                    OnExit?.Invoke(level, exit, mode, session, snow);

                internal static Backdrop LoadBackdrop(MapData map, BinaryPacker.Element child, BinaryPacker.Element above) =>
                    OnLoadBackdrop?.GetInvocationList().Cast<LoadBackdropHandler>().Select(h => h(map, child, above)).FirstOrDefault(b => b != null);

                internal static void LoadLevel(global::Celeste.Level level, Player.IntroTypes playerIntro, bool isFromLoader) =>
                    OnLoadLevel?.Invoke(level, playerIntro, isFromLoader);
            }
        }

        /// <summary>The mods' content: here the files under the folders the host names.</summary>
        public static class Content {
            public static readonly List<string> Roots = new List<string>();

            /// <summary>The asset at a path, written with or without its file extension; null when there is none.</summary>
            public static ModAsset Get(string path) {
                if (string.IsNullOrWhiteSpace(path)) return null;
                foreach (string root in Roots) {
                    string exact = Path.Combine(root, path);
                    if (File.Exists(exact)) return new ModAsset(path, File.ReadAllBytes(exact));
                    string dir = Path.GetDirectoryName(exact);
                    if (!Directory.Exists(dir)) continue;
                    string file = Directory.GetFiles(dir, Path.GetFileName(exact) + ".*").FirstOrDefault();
                    if (file != null) return new ModAsset(path, File.ReadAllBytes(file));
                }
                return null;
            }
        }
    }

    public class ModAsset {
        public string PathVirtual;
        public byte[] Data;

        public ModAsset(string path, byte[] data) {
            PathVirtual = path;
            Data = data;
        }
    }

    public enum LogLevel { Verbose, Debug, Info, Warn, Error }

    public static class Logger {
        /// <summary>
        /// The level is dropped and nothing is filtered, where Everest's logger filters by level
        /// and prints it.
        /// </summary>
        public static void Log(LogLevel level, string tag, string message) => Console.WriteLine($"[{tag}] {message}");
        public static void Log(string tag, string message) => Log(LogLevel.Verbose, tag, message);
    }

    /// <summary>A button a mod's settings declare; the host binds it to keys.</summary>
    public class ButtonBinding {
        public List<Buttons> Buttons = new List<Buttons>();
        public VirtualButton Button { get; } = new VirtualButton(0.08f);
        public List<Keys> Keys => Button.Keys;
        public bool Pressed => Button.Pressed;
        public bool Check => Button.Check;
        public bool Released => Button.Released;
        public void ConsumePress() => Button.ConsumePress();
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class DefaultButtonBindingAttribute : Attribute {
        public Buttons Button;
        public Keys Key;

        public DefaultButtonBindingAttribute(Buttons button, Keys key) {
            Button = button;
            Key = key;
        }
    }
}

namespace Celeste.Mod.Entities {
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEntityAttribute : Attribute {
        public string[] IDs;
        public CustomEntityAttribute(params string[] ids) => IDs = ids;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CustomBackdropAttribute : Attribute {
        public string[] IDs;
        public CustomBackdropAttribute(params string[] ids) => IDs = ids;
    }
}
