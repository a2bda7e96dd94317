// Stand-in for Monocle's drawing: Draw through a real SpriteBatch, textures, render targets and atlases.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle {
    public static class Draw {
        public static SpriteBatch SpriteBatch { get; private set; }
        public static MTexture Pixel { get; private set; }
        private static Rectangle rect;

        internal static void Initialize(GraphicsDevice device) {
            SpriteBatch = new SpriteBatch(device);
            Texture2D white = new Texture2D(device, 1, 1);
            white.SetData(new[] { Color.White });
            Pixel = new MTexture(new VirtualTexture(white));
        }

        public static void Point(Vector2 at, Color color) =>
            SpriteBatch.Draw(Pixel.Texture.Texture, at, null, color, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);

        public static void Line(Vector2 start, Vector2 end, Color color) => LineAngle(start, Calc.Angle(start, end), Vector2.Distance(start, end), color);
        public static void Line(Vector2 start, Vector2 end, Color color, float thickness) =>
            LineAngle(start, Calc.Angle(start, end), Vector2.Distance(start, end), color, thickness);
        public static void Line(float x1, float y1, float x2, float y2, Color color) => Line(new Vector2(x1, y1), new Vector2(x2, y2), color);

        public static void LineAngle(Vector2 start, float angle, float length, Color color, float thickness = 1f) =>
            SpriteBatch.Draw(Pixel.Texture.Texture, start, null, color, angle, new Vector2(0f, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0f);

        public static void Rect(float x, float y, float width, float height, Color color) {
            rect.X = (int) x;
            rect.Y = (int) y;
            rect.Width = (int) width;
            rect.Height = (int) height;
            SpriteBatch.Draw(Pixel.Texture.Texture, rect, color);
        }

        public static void Rect(Vector2 position, float width, float height, Color color) => Rect(position.X, position.Y, width, height, color);
        public static void Rect(Rectangle rectangle, Color color) => SpriteBatch.Draw(Pixel.Texture.Texture, rectangle, color);

        public static void HollowRect(float x, float y, float width, float height, Color color) {
            Rect(x, y, width, 1f, color);
            Rect(x, y + height - 1f, width, 1f, color);
            Rect(x, y, 1f, height, color);
            Rect(x + width - 1f, y, 1f, height, color);
        }

        public static void HollowRect(Vector2 position, float width, float height, Color color) => HollowRect(position.X, position.Y, width, height, color);

        public static void Circle(Vector2 position, float radius, Color color, int resolution) {
            Vector2 last = Vector2.UnitX * radius;
            for (int i = 1; i <= resolution; i++) {
                Vector2 next = Calc.AngleToVector(i * MathHelper.TwoPi / resolution, radius);
                Line(position + last, position + next, color);
                last = next;
            }
        }
    }

    public class VirtualTexture {
        public Texture2D Texture { get; protected set; }
        public Texture2D Texture_Safe => Texture;
        public int Width => Texture.Width;
        public int Height => Texture.Height;
        public VirtualTexture(Texture2D texture) => Texture = texture;
        protected VirtualTexture() { }
    }

    public class VirtualRenderTarget : VirtualTexture {
        public RenderTarget2D Target => (RenderTarget2D) Texture;

        public VirtualRenderTarget(int width, int height) =>
            Texture = new RenderTarget2D(Engine.Instance.GraphicsDevice, width, height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PreserveContents);

        public static implicit operator RenderTarget2D(VirtualRenderTarget target) => target.Target;
    }

    public class MTexture {
        public VirtualTexture Texture { get; private set; }
        public Rectangle ClipRect { get; private set; }
        public string AtlasPath;
        public int Width => ClipRect.Width;
        public int Height => ClipRect.Height;
        public Vector2 Center => new Vector2(Width / 2f, Height / 2f);

        public MTexture(VirtualTexture texture) : this(texture, new Rectangle(0, 0, texture.Width, texture.Height)) { }

        public MTexture(VirtualTexture texture, Rectangle clipRect) {
            Texture = texture;
            ClipRect = clipRect;
        }

        public MTexture GetSubtexture(Rectangle rect) =>
            new MTexture(Texture, new Rectangle(ClipRect.X + rect.X, ClipRect.Y + rect.Y, Math.Min(rect.Width, Width - rect.X), Math.Min(rect.Height, Height - rect.Y))) { AtlasPath = AtlasPath };

        public void Draw(Vector2 position) => Draw(position, Vector2.Zero, Color.White, Vector2.One, 0f);
        public void Draw(Vector2 position, Vector2 origin) => Draw(position, origin, Color.White, Vector2.One, 0f);
        public void Draw(Vector2 position, Vector2 origin, Color color) => Draw(position, origin, color, Vector2.One, 0f);
        public void Draw(Vector2 position, Vector2 origin, Color color, float scale, float rotation = 0f) => Draw(position, origin, color, new Vector2(scale), rotation);
        public void Draw(Vector2 position, Vector2 origin, Color color, Vector2 scale, float rotation = 0f, SpriteEffects flip = SpriteEffects.None) {
            SpriteEffects effects = flip;
            if (scale.X < 0f) { effects |= SpriteEffects.FlipHorizontally; scale.X = -scale.X; origin.X = Width - origin.X; }
            if (scale.Y < 0f) { effects |= SpriteEffects.FlipVertically; scale.Y = -scale.Y; origin.Y = Height - origin.Y; }
            Monocle.Draw.SpriteBatch.Draw(Texture.Texture, position, ClipRect, color, rotation, origin, scale, effects, 0f);
        }

        public void DrawCentered(Vector2 position) => Draw(position, Center);
        public void DrawCentered(Vector2 position, Color color) => Draw(position, Center, color);
        public void DrawCentered(Vector2 position, Color color, float scale, float rotation = 0f) => Draw(position, Center, color, scale, rotation);
        public void DrawCentered(Vector2 position, Color color, Vector2 scale, float rotation = 0f) => Draw(position, Center, color, scale, rotation);
    }

    /// <summary>The game's sprite atlas. Here every path answers with a plain white placeholder texture made in code.</summary>
    public class Atlas {
        private readonly Dictionary<string, MTexture> textures = new Dictionary<string, MTexture>(StringComparer.OrdinalIgnoreCase);
        private Texture2D placeholder;

        public MTexture this[string path] {
            get {
                if (textures.TryGetValue(path, out MTexture texture)) return texture;
                if (placeholder == null) {
                    placeholder = new Texture2D(Engine.Instance.GraphicsDevice, 8, 8);
                    Color[] white = new Color[64];
                    Array.Fill(white, Color.White);
                    placeholder.SetData(white);
                }
                return textures[path] = new MTexture(new VirtualTexture(placeholder)) { AtlasPath = path };
            }
        }

        /// <summary>
        /// Answers true for any path, even one never requested. Monocle's Atlas.Has reports whether
        /// the atlas actually holds that texture.
        /// </summary>
        public bool Has(string path) => true;

        public List<MTexture> GetAtlasSubtextures(string key) {
            List<MTexture> frames = new List<MTexture>();
            // Always builds exactly six frames, named by the key followed by 00 through 05, and
            // each is a placeholder from the indexer. Monocle's version returns as many numbered
            // frames as the atlas holds.
            for (int i = 0; i < 6; i++) frames.Add(this[key + i.ToString("00")]);
            return frames;
        }
    }
}
