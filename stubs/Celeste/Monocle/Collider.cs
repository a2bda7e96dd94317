// Stand-in for Monocle's colliders and Camera: axis-aligned boxes and circles, a 2D camera matrix.
using System;
using Microsoft.Xna.Framework;

namespace Monocle {
    /// <summary>
    /// Imitates Monocle's colliders: a collider sits relative to the entity it is added to, so
    /// absolute edges add the entity's position; Hitbox and Circle test points, rectangles and each
    /// other, a hitbox handing circle tests to the circle.
    /// </summary>
    public abstract class Collider {
        public Entity Entity { get; private set; }
        public Vector2 Position;

        internal virtual void Added(Entity entity) => Entity = entity;
        internal virtual void Removed() => Entity = null;

        public abstract float Width { get; set; }
        public abstract float Height { get; set; }
        public abstract float Left { get; set; }
        public abstract float Top { get; set; }
        public float Right { get => Left + Width; set => Left = value - Width; }
        public float Bottom { get => Top + Height; set => Top = value - Height; }
        public float CenterX { get => Left + Width / 2f; set => Left = value - Width / 2f; }
        public float CenterY { get => Top + Height / 2f; set => Top = value - Height / 2f; }
        public Vector2 Center => new Vector2(CenterX, CenterY);
        public Vector2 AbsolutePosition => Entity == null ? Position : Entity.Position + Position;
        public float AbsoluteLeft => Entity == null ? Left : Entity.X + Left;
        public float AbsoluteTop => Entity == null ? Top : Entity.Y + Top;
        public float AbsoluteRight => AbsoluteLeft + Width;
        public float AbsoluteBottom => AbsoluteTop + Height;
        public Rectangle Bounds => new Rectangle((int) AbsoluteLeft, (int) AbsoluteTop, (int) Width, (int) Height);

        /// <summary>As Monocle's: an entity with no collider is a collider type it cannot collide against.</summary>
        public bool Collide(Entity entity) => entity.Collider != null ? Collide(entity.Collider) : throw new Exception("Collisions against the collider type are not implemented!");
        public abstract bool Collide(Collider other);
        public abstract bool Collide(Vector2 point);
        public abstract bool Collide(Rectangle rect);
        public abstract void Render(Camera camera, Color color);
    }

    public class Hitbox : Collider {
        private float width, height;

        public Hitbox(float width, float height, float x = 0f, float y = 0f) {
            this.width = width;
            this.height = height;
            Position = new Vector2(x, y);
        }

        public override float Width { get => width; set => width = value; }
        public override float Height { get => height; set => height = value; }
        public override float Left { get => Position.X; set => Position.X = value; }
        public override float Top { get => Position.Y; set => Position.Y = value; }

        public override bool Collide(Vector2 point) =>
            point.X >= AbsoluteLeft && point.X < AbsoluteRight && point.Y >= AbsoluteTop && point.Y < AbsoluteBottom;

        public override bool Collide(Rectangle rect) =>
            AbsoluteRight > rect.Left && AbsoluteBottom > rect.Top && AbsoluteLeft < rect.Right && AbsoluteTop < rect.Bottom;

        /// <summary>
        /// Any other collider type gives false here, where Monocle tests grids and collider lists
        /// and throws for types it does not know.
        /// </summary>
        public override bool Collide(Collider other) => other switch {
            Hitbox h => AbsoluteRight > h.AbsoluteLeft && AbsoluteBottom > h.AbsoluteTop && AbsoluteLeft < h.AbsoluteRight && AbsoluteTop < h.AbsoluteBottom,
            Circle c => c.Collide(this),
            _ => false
        };

        public override void Render(Camera camera, Color color) => Draw.HollowRect(AbsoluteLeft, AbsoluteTop, Width, Height, color);
    }

    public class Circle : Collider {
        public float Radius;

        public Circle(float radius, float x = 0f, float y = 0f) {
            Radius = radius;
            Position = new Vector2(x, y);
        }

        public override float Width { get => Radius * 2f; set => Radius = value / 2f; }
        public override float Height { get => Radius * 2f; set => Radius = value / 2f; }
        public override float Left { get => Position.X - Radius; set => Position.X = value + Radius; }
        public override float Top { get => Position.Y - Radius; set => Position.Y = value + Radius; }

        public override bool Collide(Vector2 point) => Vector2.DistanceSquared(AbsolutePosition, point) < Radius * Radius;

        public override bool Collide(Rectangle rect) {
            Vector2 c = AbsolutePosition;
            Vector2 nearest = new Vector2(MathHelper.Clamp(c.X, rect.Left, rect.Right), MathHelper.Clamp(c.Y, rect.Top, rect.Bottom));
            return Vector2.DistanceSquared(c, nearest) < Radius * Radius;
        }

        public override bool Collide(Collider other) => other switch {
            Hitbox h => Collide(new Rectangle((int) h.AbsoluteLeft, (int) h.AbsoluteTop, (int) h.Width, (int) h.Height)),
            Circle c => Vector2.DistanceSquared(AbsolutePosition, c.AbsolutePosition) < (Radius + c.Radius) * (Radius + c.Radius),
            _ => false
        };

        public override void Render(Camera camera, Color color) => Draw.Circle(AbsolutePosition, Radius, color, 12);
    }

    public class Camera {
        public Vector2 Position;
        public Viewport Viewport;

        public Camera(int width, int height) => Viewport = new Viewport(width, height);
        /// <summary>
        /// Fixed at 320 by 180; Monocle's default camera takes the engine's width and height.
        /// </summary>
        public Camera() : this(320, 180) { }

        public float X { get => Position.X; set => Position.X = value; }
        public float Y { get => Position.Y; set => Position.Y = value; }
        public float Left => Position.X;
        public float Top => Position.Y;
        public float Right => Position.X + Viewport.Width;
        public float Bottom => Position.Y + Viewport.Height;
        /// <summary>
        /// Translation only; Monocle's matrix also applies the camera's origin, rotation and zoom.
        /// </summary>
        public Matrix Matrix => Matrix.CreateTranslation(-(float) Math.Floor(Position.X), -(float) Math.Floor(Position.Y), 0f);
    }

    public struct Viewport {
        public int Width, Height;
        public Viewport(int width, int height) { Width = width; Height = height; }
    }
}
