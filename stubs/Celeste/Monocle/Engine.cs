// Stand-in for Monocle.Engine, the game's engine: a MonoGame Game that runs one Scene at 60 frames a second.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle {
    public class Engine : Game {
        public static Engine Instance { get; private set; }
        public static GraphicsDeviceManager Graphics { get; private set; }
        public static Commands Commands { get; } = new Commands();
        public static int Width { get; private set; } = 1920;
        public static int Height { get; private set; } = 1080;
        public static int ViewWidth { get; private set; } = 960;
        public static int ViewHeight { get; private set; } = 540;
        public static float DeltaTime { get; private set; }
        public static float RawDeltaTime { get; private set; }
        public static float TimeRate = 1f;
        public static float FreezeTimer;
        public static ulong FrameCounter { get; private set; }
        public static Matrix ScreenMatrix = Matrix.CreateScale((float) ViewWidth / Width);
        public static Scene Scene { get => Instance.scene; set => Instance.nextScene = value; }

        private Scene scene;
        private Scene nextScene;
        private RenderTarget2D screen;

        public Engine() {
            Instance = this;
            Graphics = new GraphicsDeviceManager(this) {
                PreferredBackBufferWidth = ViewWidth,
                PreferredBackBufferHeight = ViewHeight,
                SynchronizeWithVerticalRetrace = false
            };
            IsFixedTimeStep = false;
        }

        protected override void Initialize() {
            base.Initialize();
            Monocle.Draw.Initialize(GraphicsDevice);
            screen = new RenderTarget2D(GraphicsDevice, ViewWidth, ViewHeight, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
        }

        /// <summary>Makes the window and graphics device (the host's start), running one empty frame.</summary>
        public void Start() => RunOneFrame();

        /// <summary>Runs one frame of 1/60 s: update, then draw.</summary>
        public void Step() => Tick();

        protected override void Update(GameTime gameTime) {
            // Each frame is a fixed 1/60 s, whatever gameTime says. Monocle's Engine takes its
            // delta from the elapsed game time.
            RawDeltaTime = 1f / 60f;
            DeltaTime = RawDeltaTime * TimeRate;
            FrameCounter++;
            MInput.Update();
            if (FreezeTimer > 0f) {
                FreezeTimer = Math.Max(FreezeTimer - RawDeltaTime, 0f);
            } else if (scene != null) {
                scene.BeforeUpdate();
                scene.Update();
                scene.AfterUpdate();
            }
            if (nextScene != null && nextScene != scene) {
                scene?.End();
                scene = nextScene;
                nextScene = null;
                scene.Begin();
            } else nextScene = null;
        }

        protected override void Draw(GameTime gameTime) {
            if (scene == null) return;
            scene.BeforeRender();
            GraphicsDevice.SetRenderTarget(screen);
            GraphicsDevice.Clear(Color.Black);
            scene.Render();
            scene.AfterRender();
            GraphicsDevice.SetRenderTarget(null);
            Monocle.Draw.SpriteBatch.Begin();
            Monocle.Draw.SpriteBatch.Draw(screen, Vector2.Zero, Color.White);
            Monocle.Draw.SpriteBatch.End();
        }

        /// <summary>Saves the last drawn frame as a PNG file.</summary>
        public void SaveScreenshot(string path) {
            using System.IO.FileStream file = System.IO.File.Create(path);
            screen.SaveAsPng(file, ViewWidth, ViewHeight);
        }

        /// <summary>Sets the scene at once (the host's start), without waiting for the next frame.</summary>
        public void SetSceneNow(Scene value) {
            scene?.End();
            scene = value;
            nextScene = null;
            scene.Begin();
        }
    }

    public class Commands {
        public bool Open;
    }
}
