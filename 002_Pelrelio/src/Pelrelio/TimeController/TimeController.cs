/*
 * Keeps one global time-stop entity per level, and that entity is added whenever a level loads
 * without it. Load has to be called first, because it registers that level hook and the render
 * hook. Other code sets active and deactivate. Update clears all three flags when deactivate is
 * set, and while active it flips timeModified on each TimeStop press, easing greyscaleLevel
 * between 0 and 20 one step per frame. While active, the render hook replaces the normal gameplay
 * render with four passes of its own renderer.
 */
using System.Reflection;
using Monocle;

namespace Celeste.Mod.Pelrelio
{
    /// <summary>
    /// TimeController handles:
    /// - the time stop of the level (activated by TimeGrabTrigger, flipped by the TimeStop binding)
    /// - the layered gameplay render while active
    /// </summary>
    public class TimeController : Entity
    {
        /// <summary>
        /// The controller built last; onLoadLevel replaces it once it belongs to another scene.
        /// </summary>
        public static TimeController instance;

        public bool active = false;
        public bool timeModified = false;
        public bool deactivate = false;
        public int renderLayer = 0;
        public int greyscaleLevel = 0;
        public float boostCoefficient = 0f;

        /// <summary>
        /// Looked up once; SetDeltaTime writes through it with a null target because the property
        /// is static.
        /// </summary>
        private static readonly PropertyInfo deltaTime = typeof(Engine).GetProperty("DeltaTime");
        /// <summary>
        /// Built on the first active render and then kept across levels, with its camera moved
        /// every frame.
        /// </summary>
        private static TimeGameplayRenderer gameplayRenderer;

        public TimeController()
        {
            instance = this;
            // A global entity stays in the level through room transitions, so one controller
            // serves the whole level.
            Tag = Tags.Global;
        }

        public static void SetDeltaTime(float value)
        {
            deltaTime.SetValue(null, value);
        }

        public static void Load()
        {
            Everest.Events.Level.OnLoadLevel += onLoadLevel;
            On.Celeste.GameplayRenderer.Render += customRender;
        }

        public static void Unload()
        {
            Everest.Events.Level.OnLoadLevel -= onLoadLevel;
            On.Celeste.GameplayRenderer.Render -= customRender;
        }

        public override void Update()
        {
            base.Update();
            // This runs before the press check, so a press in the frame of deactivation is not
            // handled.
            if (deactivate)
            {
                active = false;
                timeModified = false;
                deactivate = false;
            }
            if (active && PelrelioModule.Settings.TimeStop.Pressed)
            {
                PelrelioModule.Settings.TimeStop.ConsumePress();
                timeModified = !timeModified;
                if (TimePlayerSettings.isFrozen())
                {
                    TimePlayerSettings.stoppedX = Input.MoveX.Value;
                    TimePlayerSettings.stoppedY = Input.MoveY.Value;
                }
            }
            // The level moves one step per frame toward 20 or 0; turning time back on at level 12
            // takes 12 frames to clear.
            if (timeModified && greyscaleLevel < 20) greyscaleLevel++;
            else if (!timeModified && greyscaleLevel > 0) greyscaleLevel--;
        }

        private static void onLoadLevel(Level level, Player.IntroTypes intro, bool isFromLoader)
        {
            // Adds a controller when there is none, or when the last one belongs to another scene;
            // reloading the same level adds none.
            if (instance == null || instance.Scene != level) level.Add(new TimeController());
        }

        private static void customRender(On.Celeste.GameplayRenderer.orig_Render orig, GameplayRenderer self, Scene scene)
        {
            // While inactive, the game's own gameplay render runs unchanged.
            if (instance == null || !instance.active)
            {
                orig(self, scene);
                return;
            }
            gameplayRenderer ??= new TimeGameplayRenderer();
            gameplayRenderer.Camera.Position = ((Level)scene).Camera.Position;
            // orig is not called here, so these four passes in the order 0, 2, 3, 10 are the whole
            // gameplay render; renderLayer holds each layer during its pass.
            foreach (int layer in new[] { 0, 2, 3, 10 })
            {
                instance.renderLayer = layer;
                gameplayRenderer.Render(scene);
            }
            // Reset so that code reading renderLayer outside the passes sees 0.
            instance.renderLayer = 0;
        }
    }
}
