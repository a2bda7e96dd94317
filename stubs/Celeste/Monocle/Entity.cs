// Stand-in for Monocle.Entity and Monocle.Component: an entity runs its components and collides by its Collider.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle {
    public class Entity : IEnumerable<Component> {
        public Vector2 Position;
        public bool Active = true;
        public bool Visible = true;
        public bool Collidable = true;
        public Scene Scene { get; private set; }
        public List<Component> Components { get; } = new List<Component>();
        public int Tag;
        private int depth;
        private Collider collider;

        public Entity(Vector2 position) => Position = position;
        public Entity() : this(Vector2.Zero) { }

        public int Depth {
            get => depth;
            // Only stores the value, and the entity list reorders at UpdateLists and before each
            // render. Monocle's setter also updates the scene's depth order.
            set => depth = value;
        }

        public Collider Collider {
            get => collider;
            set {
                collider?.Removed();
                collider = value;
                collider?.Added(this);
            }
        }

        public float X { get => Position.X; set => Position.X = value; }
        public float Y { get => Position.Y; set => Position.Y = value; }
        public float Width => collider?.Width ?? 0f;
        public float Height => collider?.Height ?? 0f;
        public float Left { get => collider == null ? X : X + collider.Left; set => X = collider == null ? value : value - collider.Left; }
        public float Right { get => collider == null ? X : X + collider.Right; set => X = collider == null ? value : value - collider.Right; }
        public float Top { get => collider == null ? Y : Y + collider.Top; set => Y = collider == null ? value : value - collider.Top; }
        public float Bottom { get => collider == null ? Y : Y + collider.Bottom; set => Y = collider == null ? value : value - collider.Bottom; }
        public float CenterX { get => collider == null ? X : X + collider.CenterX; set => X = collider == null ? value : value - collider.CenterX; }
        public float CenterY { get => collider == null ? Y : Y + collider.CenterY; set => Y = collider == null ? value : value - collider.CenterY; }
        public Vector2 Center { get => new Vector2(CenterX, CenterY); set { CenterX = value.X; CenterY = value.Y; } }
        public Vector2 TopCenter => new Vector2(CenterX, Top);
        public Vector2 BottomCenter => new Vector2(CenterX, Bottom);

        public virtual void SceneBegin(Scene scene) { }
        public virtual void SceneEnd(Scene scene) { }

        public virtual void Added(Scene scene) {
            Scene = scene;
            foreach (Component c in Components.ToArray()) c.EntityAdded(scene);
        }

        public virtual void Removed(Scene scene) {
            foreach (Component c in Components.ToArray()) c.EntityRemoved(scene);
            Scene = null;
        }

        public virtual void Awake(Scene scene) {
            foreach (Component c in Components.ToArray()) c.EntityAwake();
        }

        public virtual void Update() {
            foreach (Component c in Components.ToArray())
                if (c.Active && c.Entity == this) c.Update();
        }

        public virtual void Render() {
            foreach (Component c in Components.ToArray())
                if (c.Visible) c.Render();
        }

        public virtual void DebugRender(Camera camera) {
            collider?.Render(camera, Collidable ? Color.Red : Color.DarkRed);
            foreach (Component c in Components.ToArray()) c.DebugRender(camera);
        }

        public void RemoveSelf() => Scene?.Entities.Remove(this);

        public void Add(Component component) {
            // Adds a component even if it is already on the list, so Added runs on it again.
            // Monocle's component list skips a component it already holds.
            Components.Add(component);
            component.Added(this);
        }

        public void Add(params Component[] components) { foreach (Component c in components) Add(c); }

        public void Remove(Component component) {
            if (Components.Remove(component)) component.Removed(this);
        }

        public T Get<T>() where T : Component => (T) Components.FirstOrDefault(c => c is T);

        public IEnumerator<Component> GetEnumerator() => Components.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public bool TagCheck(int tag) => (Tag & tag) != 0;
        public void AddTag(int tag) => Tag |= tag;
        public void RemoveTag(int tag) => Tag &= ~tag;

        public T SceneAs<T>() where T : Scene => Scene as T;

        public bool CollideCheck(Entity other) => other != this && collider != null && other.Collider != null && other.Collidable && collider.Collide(other.Collider);

        public bool CollideCheck(Entity other, Vector2 at) {
            Vector2 old = Position;
            Position = at;
            bool result = CollideCheck(other);
            Position = old;
            return result;
        }

        public bool CollideCheck<T>() where T : Entity => CollideFirst<T>() != null;
        public bool CollideCheck<T>(Vector2 at) where T : Entity => CollideFirst<T>(at) != null;

        public T CollideFirst<T>() where T : Entity =>
            Scene == null ? null : (T) Scene.Tracker.GetEntities<T>().FirstOrDefault(CollideCheck);

        public T CollideFirst<T>(Vector2 at) where T : Entity {
            Vector2 old = Position;
            Position = at;
            T result = CollideFirst<T>();
            Position = old;
            return result;
        }

        public List<Entity> CollideAll<T>() where T : Entity =>
            Scene == null ? new List<Entity>() : Scene.Tracker.GetEntities<T>().Where(CollideCheck).ToList();
    }

    public class Component {
        public bool Active;
        public bool Visible;
        public Entity Entity { get; private set; }
        public Scene Scene => Entity?.Scene;

        public Component(bool active, bool visible) {
            Active = active;
            Visible = visible;
        }

        public virtual void Added(Entity entity) {
            Entity = entity;
            // Calls EntityAdded when the entity is already in a scene, so a component added late
            // still gets that call. Monocle's Component.Added only records the entity and
            // registers it with the tracker.
            if (entity.Scene != null) EntityAdded(entity.Scene);
        }

        public virtual void Removed(Entity entity) {
            if (entity.Scene != null) EntityRemoved(entity.Scene);
            Entity = null;
        }

        public virtual void EntityAdded(Scene scene) { }
        public virtual void EntityRemoved(Scene scene) { }
        public virtual void EntityAwake() { }
        public virtual void Update() { }
        public virtual void Render() { }
        public virtual void DebugRender(Camera camera) { }

        public void RemoveSelf() => Entity?.Remove(this);

        public T SceneAs<T>() where T : Scene => Scene as T;
        public T EntityAs<T>() where T : Entity => Entity as T;
    }

    /// <summary>The scene's entities: adds and removes between frames, updates them, renders them by depth (higher first).</summary>
    public class EntityList : IEnumerable<Entity> {
        private readonly List<Entity> entities = new List<Entity>();
        private readonly List<Entity> toAdd = new List<Entity>();
        private readonly List<Entity> toRemove = new List<Entity>();
        private readonly Scene scene;

        internal EntityList(Scene scene) => this.scene = scene;

        public int Count => entities.Count;
        public Entity this[int index] => entities[index];

        public void Add(Entity entity) {
            if (!toAdd.Contains(entity) && !entities.Contains(entity)) toAdd.Add(entity);
        }

        public void Remove(Entity entity) {
            if (toAdd.Remove(entity)) return;
            if (!toRemove.Contains(entity) && entities.Contains(entity)) toRemove.Add(entity);
        }

        public void UpdateLists() {
            while (toAdd.Count > 0 || toRemove.Count > 0) {
                if (toRemove.Count > 0) {
                    Entity[] removing = toRemove.ToArray();
                    toRemove.Clear();
                    foreach (Entity e in removing) {
                        entities.Remove(e);
                        e.Removed(scene);
                    }
                }
                if (toAdd.Count > 0) {
                    Entity[] adding = toAdd.ToArray();
                    toAdd.Clear();
                    entities.AddRange(adding);
                    foreach (Entity e in adding) e.Added(scene);
                    SortByDepth();
                    foreach (Entity e in adding) if (e.Scene == scene) e.Awake(scene);
                }
            }
        }

        private void SortByDepth() {
            List<Entity> sorted = entities.OrderByDescending(e => e.Depth).ToList();
            entities.Clear();
            entities.AddRange(sorted);
        }

        internal void Update() {
            foreach (Entity e in entities.ToArray())
                if (e.Active && e.Scene == scene) e.Update();
        }

        public void Render() {
            SortByDepth();
            foreach (Entity e in entities.ToArray()) if (e.Visible) e.Render();
        }

        public void RenderExcept(int excludeTags) {
            SortByDepth();
            foreach (Entity e in entities.ToArray()) if (e.Visible && !e.TagCheck(excludeTags)) e.Render();
        }

        public void RenderOnly(int matchTags) {
            SortByDepth();
            foreach (Entity e in entities.ToArray()) if (e.Visible && e.TagCheck(matchTags)) e.Render();
        }

        public void DebugRender(Camera camera) { foreach (Entity e in entities.ToArray()) e.DebugRender(camera); }

        public IEnumerator<Entity> GetEnumerator() => entities.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
