// Stand-in for the game's map data: BinaryPacker elements (read here from an XML text form), MapData, LevelData,
// EntityData, EntityID and the Session.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

namespace Celeste {
    public static class BinaryPacker {
        public class Element {
            public string Name;
            public Dictionary<string, object> Attributes = new Dictionary<string, object>();
            public List<Element> Children = new List<Element>();

            public bool HasAttr(string name) => Attributes.ContainsKey(name);
            public string Attr(string name, string defaultValue = "") =>
                Attributes.TryGetValue(name, out object value) && value != null ? value.ToString() : defaultValue;
            public bool AttrBool(string name, bool defaultValue = false) => bool.TryParse(Attr(name, null), out bool b) ? b : defaultValue;
            public float AttrFloat(string name, float defaultValue = 0f) =>
                float.TryParse(Attr(name, null), NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
            public int AttrInt(string name, int defaultValue = 0) =>
                int.TryParse(Attr(name, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
            public Element Child(string name) => Children.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Reads the XML text form: an element's tag is its name (a '.' in a tag stands for '/', which XML names cannot hold).</summary>
        public static Element FromXml(XElement xml) {
            Element element = new Element { Name = xml.Name.LocalName.Replace('.', '/') };
            // Every value is stored as its text, unlike the game's binary maps, whose attributes
            // come typed, so the typed getters parse text with the invariant culture.
            foreach (XAttribute attribute in xml.Attributes()) element.Attributes[attribute.Name.LocalName] = attribute.Value;
            foreach (XElement child in xml.Elements()) element.Children.Add(FromXml(child));
            return element;
        }
    }

    public struct EntityID : IEquatable<EntityID> {
        public string Level;
        public int ID;

        public EntityID(string level, int entityId) {
            Level = level;
            ID = entityId;
        }

        public string Key => Level + ":" + ID;
        public bool Equals(EntityID other) => Level == other.Level && ID == other.ID;
        public override bool Equals(object obj) => obj is EntityID other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(Level, ID);
        public override string ToString() => Key;
    }

    public class EntityData {
        public int ID;
        public string Name;
        public LevelData Level;
        public Vector2 Position;
        public int Width;
        public int Height;
        public Vector2[] Nodes = new Vector2[0];
        public Dictionary<string, object> Values = new Dictionary<string, object>();

        public bool Has(string key) => Values.ContainsKey(key);

        public string Attr(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out object value) && value != null ? value.ToString() : defaultValue;

        public bool Bool(string key, bool defaultValue = false) => bool.TryParse(Attr(key, null), out bool b) ? b : defaultValue;

        public float Float(string key, float defaultValue = 0f) =>
            float.TryParse(Attr(key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;

        public int Int(string key, int defaultValue = 0) =>
            int.TryParse(Attr(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;

        public T Enum<T>(string key, T defaultValue = default) where T : struct =>
            System.Enum.TryParse(Attr(key, null), true, out T value) ? value : defaultValue;

        public Color HexColor(string key, Color defaultValue = default) => Has(key) ? Monocle.Calc.HexToColor(Attr(key)) : defaultValue;

        public Vector2[] NodesOffset(Vector2 offset) => Nodes.Select(n => n + offset).ToArray();
        public Vector2[] NodesWithPosition(Vector2 offset) => new[] { Position + offset }.Concat(NodesOffset(offset)).ToArray();
        public Vector2? FirstNodeNullable(Vector2? offset = null) => Nodes.Length == 0 ? null : Nodes[0] + (offset ?? Vector2.Zero);
    }

    public class LevelData {
        public string Name;
        public Rectangle Bounds;
        public List<EntityData> Entities = new List<EntityData>();
        public List<EntityData> Triggers = new List<EntityData>();
        public List<Vector2> Spawns = new List<Vector2>();

        public Vector2 Position {
            get => new Vector2(Bounds.X, Bounds.Y);
            set { Bounds.X = (int) value.X; Bounds.Y = (int) value.Y; }
        }

        public LevelData(BinaryPacker.Element data) {
            Name = data.Attr("name");
            Bounds = new Rectangle(data.AttrInt("x"), data.AttrInt("y"), data.AttrInt("width", 320), data.AttrInt("height", 184));
            foreach (BinaryPacker.Element entity in data.Child("entities")?.Children ?? new List<BinaryPacker.Element>()) {
                if (entity.Name == "player") Spawns.Add(Position + new Vector2(entity.AttrFloat("x"), entity.AttrFloat("y")));
                else Entities.Add(Read(entity));
            }
            foreach (BinaryPacker.Element trigger in data.Child("triggers")?.Children ?? new List<BinaryPacker.Element>())
                Triggers.Add(Read(trigger));
        }

        private EntityData Read(BinaryPacker.Element element) {
            EntityData data = new EntityData {
                ID = element.AttrInt("id"), Name = element.Name, Level = this,
                Position = new Vector2(element.AttrFloat("x"), element.AttrFloat("y")),
                Width = element.AttrInt("width"), Height = element.AttrInt("height"),
                Nodes = element.Children.Where(c => c.Name == "node").Select(c => new Vector2(c.AttrFloat("x"), c.AttrFloat("y"))).ToArray()
            };
            foreach (KeyValuePair<string, object> attribute in element.Attributes)
                if (attribute.Key is not ("id" or "x" or "y" or "width" or "height")) data.Values[attribute.Key] = attribute.Value;
            return data;
        }
    }

    public class MapData {
        public string Filepath;
        public List<LevelData> Levels = new List<LevelData>();
        public BinaryPacker.Element Foreground;
        public BinaryPacker.Element Background;
        public BinaryPacker.Element Meta;

        /// <summary>The class name of the map's screen wipe, when the map names one.</summary>
        public string Wipe => Meta?.Attr("wipe", null);

        public MapData(string filepath) {
            Filepath = filepath;
            Meta = BinaryPacker.FromXml(XDocument.Load(filepath).Root!);
            foreach (BinaryPacker.Element level in Meta.Child("levels")?.Children ?? new List<BinaryPacker.Element>()) Levels.Add(new LevelData(level));
            BinaryPacker.Element style = Meta.Child("Style");
            Foreground = style?.Child("Foregrounds") ?? new BinaryPacker.Element { Name = "Foregrounds" };
            Background = style?.Child("Backgrounds") ?? new BinaryPacker.Element { Name = "Backgrounds" };
        }

        public LevelData Get(string name) => Levels.FirstOrDefault(l => l.Name == name);
    }

    public class Session {
        public MapData MapData;
        public string Level;
        public Vector2? RespawnPoint;
        public HashSet<string> Flags = new HashSet<string>();
        public HashSet<EntityID> DoNotLoad = new HashSet<EntityID>();
        public bool GrabbedGolden;
        public int Deaths;

        public Session(MapData mapData) {
            MapData = mapData;
            Level = mapData.Levels[0].Name;
        }

        public LevelData LevelData => MapData.Get(Level);
        public bool GetFlag(string flag) => Flags.Contains(flag);
        public void SetFlag(string flag, bool setTo = true) { if (setTo) Flags.Add(flag); else Flags.Remove(flag); }
    }
}
