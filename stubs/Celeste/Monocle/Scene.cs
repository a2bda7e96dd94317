// Stand-in for Monocle.Scene: holds entities and renderers, updates them, renders them by depth.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle {
    public class Scene {
        public bool Paused;
        public float TimeActive;
        public float RawTimeActive;
        public bool Focused;
        public EntityList Entities { get; }
        public Tracker Tracker { get; }
        public RendererList RendererList { get; }
        public event Action OnEndOfFrame;

        public Scene() {
            Entities = new EntityList(this);
            Tracker = new Tracker(this);
            RendererList = new RendererList(this);
        }

        public virtual void Begin() {
            Focused = true;
            foreach (Entity entity in Entities) entity.SceneBegin(this);
        }

        public virtual void End() {
            Focused = false;
            foreach (Entity entity in Entities) entity.SceneEnd(this);
        }

        public virtual void BeforeUpdate() {
            if (!Paused) TimeActive += Engine.DeltaTime;
            RawTimeActive += Engine.RawDeltaTime;
            Entities.UpdateLists();
            RendererList.UpdateLists();
        }

        public virtual void Update() {
            if (Paused) return;
            Entities.Update();
            RendererList.Update();
        }

        public virtual void AfterUpdate() {
            Action onEnd = OnEndOfFrame;
            OnEndOfFrame = null;
            onEnd?.Invoke();
        }

        public virtual void BeforeRender() => RendererList.BeforeRender();
        public virtual void Render() => RendererList.Render();
        public virtual void AfterRender() => RendererList.AfterRender();

        public void Add(Entity entity) => Entities.Add(entity);
        public void Remove(Entity entity) => Entities.Remove(entity);
        public void Add(IEnumerable<Entity> entities) { foreach (Entity e in entities) Entities.Add(e); }
        public void Add(Renderer renderer) => RendererList.Add(renderer);
        public void Remove(Renderer renderer) => RendererList.Remove(renderer);

        public bool OnInterval(float interval) => (int) ((TimeActive - Engine.DeltaTime) / interval) < (int) (TimeActive / interval);

        public bool CollideCheck<T>(Vector2 point) where T : Entity => CollideFirst<T>(point) != null;
        public bool CollideCheck<T>(Rectangle rect) where T : Entity => Tracker.GetEntities<T>().Any(e => e.Collidable && e.Collider != null && e.Collider.Collide(rect));
        public T CollideFirst<T>(Vector2 point) where T : Entity =>
            (T) Tracker.GetEntities<T>().FirstOrDefault(e => e.Collidable && e.Collider != null && e.Collider.Collide(point));
        public List<Entity> CollideAll<T>(Vector2 point) where T : Entity =>
            Tracker.GetEntities<T>().Where(e => e.Collidable && e.Collider != null && e.Collider.Collide(point)).ToList();
    }

    public abstract class Renderer {
        public bool Visible = true;
        public virtual void Update(Scene scene) { }
        public virtual void BeforeRender(Scene scene) { }
        public virtual void Render(Scene scene) { }
        public virtual void AfterRender(Scene scene) { }
    }

    public class RendererList {
        public List<Renderer> Renderers = new List<Renderer>();
        private readonly List<Renderer> adding = new List<Renderer>();
        private readonly List<Renderer> removing = new List<Renderer>();
        private readonly Scene scene;

        internal RendererList(Scene scene) => this.scene = scene;

        public void Add(Renderer renderer) => adding.Add(renderer);
        public void Remove(Renderer renderer) => removing.Add(renderer);

        public void UpdateLists() {
            Renderers.AddRange(adding.Where(r => !Renderers.Contains(r)));
            adding.Clear();
            foreach (Renderer r in removing) Renderers.Remove(r);
            removing.Clear();
        }

        internal void Update() { foreach (Renderer r in Renderers.ToArray()) r.Update(scene); }
        internal void BeforeRender() { foreach (Renderer r in Renderers.ToArray()) if (r.Visible) r.BeforeRender(scene); }
        internal void Render() { foreach (Renderer r in Renderers.ToArray()) if (r.Visible) r.Render(scene); }
        internal void AfterRender() { foreach (Renderer r in Renderers.ToArray()) if (r.Visible) r.AfterRender(scene); }
    }

    /// <summary>Answers for the entities of a type in the scene (the game tracks the types marked [Tracked]).</summary>
    public class Tracker {
        private readonly Scene scene;
        internal Tracker(Scene scene) => this.scene = scene;

        public T GetEntity<T>() where T : Entity => (T) scene.Entities.FirstOrDefault(e => e is T);
        /// <summary>
        /// Scans every entity in the scene on each call and answers for any type, whether it is
        /// marked [Tracked] or not; Monocle's Tracker instead returns lists it keeps for tracked
        /// types, and asking it for a type it does not track fails.
        /// </summary>
        public List<Entity> GetEntities<T>() where T : Entity => scene.Entities.Where(e => e is T).ToList();
        public List<Component> GetComponents<T>() where T : Component =>
            scene.Entities.SelectMany(e => e.Components).Where(c => c is T).ToList();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class Tracked : Attribute {
        public bool Inherited;
        public Tracked(bool inherited = false) => Inherited = inherited;
    }
}
