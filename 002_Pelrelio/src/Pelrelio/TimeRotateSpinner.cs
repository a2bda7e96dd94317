/*
 * Runs a vanilla RotateSpinner on its own clock. Each Update scales the engine delta time by
 * timeStep1, or by timeStep2 while TimeController.instance.timeModified is set, lets the base
 * spinner move with that step, then restores the real delta. For the star variant it also tracks
 * elapsed moving time to choose the color and animation frame itself. It draws that frame in
 * Render and copies position and frame to a companion SpinnerGlow, which Awake adds to the scene.
 */
using System;
using MonoMod;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using Celeste.Mod.Entities;
using FMOD.Studio;
using Celeste;

namespace Celeste.Mod.Pelrelio 
{
    [CustomEntity("pelrelio/timerotatespinner")]
    class TimeRotateSpinner : RotateSpinner
    {
        /// <summary>
        /// Reflected handle on the base class's private rotationPercent, written in Update on
        /// reversed counterclockwise steps.
        /// </summary>
        private static readonly FieldInfo rotationPercent = typeof(RotateSpinner).GetField("rotationPercent", BindingFlags.NonPublic | BindingFlags.Instance);
        
        public SpinnerType spinnerType;
        public SpinnerGlow spinnerGlow;

        public Color glowColor = Color.Transparent;
        public float timeStep1 = 1f, timeStep2 = 1f;

        private int frameID;
        private int startingColorID;
        private int colorID;
        private bool glowAdded = false;

        private float timeElapsed = 0f;

        private static MTexture[] starSprites;
        private static MTexture[] dustSprites;
        private static MTexture[] bladeSprites;

        public TimeRotateSpinner(EntityData data, Vector2 offset) : base(data, offset)
        {
            bool isStar = data.Bool("star");
            bool isDust = data.Bool("dust");

            if (isStar) 
            {
                spinnerType = SpinnerType.Star;

                // Each star starts on one of three random colors. Frames come 7 per color, so
                // color c starts at frame 7c.
                startingColorID = Calc.Choose(Calc.Random, 0, 1, 2);
                colorID = startingColorID;
                frameID = colorID * 7;

                Depth = -50;
                Add(new MirrorReflection());
            } 
            else if (isDust) 
            {
                spinnerType = SpinnerType.Dust;
            } 
            else 
            {
                spinnerType = SpinnerType.Blade;
            }

            LoadSprites(spinnerType);

            timeStep1 = data.Float("timeStep1", 1f);
            timeStep2 = data.Float("timeStep2", 1f);

            glowColor = GlowColors.getColor(data.Attr("color", "FFFFFF"));

            spinnerGlow = new SpinnerGlow(data.Position, spinnerType, glowColor);
            // Places the glow at the data position plus the room offset; Update then keeps it on
            // the spinner.
            spinnerGlow.Position = data.Position + offset;
            spinnerGlow.frameID = frameID;
        }

        private void LoadSprites(SpinnerType t) 
        {
            if (t == SpinnerType.Star)
            {
                if (starSprites == null) 
                {
                    starSprites = new MTexture[21];
                    for (int i = 0; i < 21; i++) starSprites[i] = GFX.Game["danger/starfish" + i.ToString().PadLeft(2, '0')];
                }
            } 
            else if (t == SpinnerType.Dust) 
            {
                if (dustSprites == null) {}
            } 
            else 
            {
                if (bladeSprites == null) {}
            }
        }


        public static void OnLoad() {}
        public static void OnUnload() {}


        /// <summary>
        /// The glow is added here because the constructor has no scene to add it to.
        /// </summary>
        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            scene.Add(spinnerGlow);
        }

        public override void Update()
        {
            float unmodTS = Engine.DeltaTime;
            float modTS = (TimeController.instance.timeModified ? timeStep2 : timeStep1) * unmodTS;
            // The modified step is applied globally around base.Update and restored right after,
            // so other entities this frame still see the real delta.
            TimeController.SetDeltaTime(modTS);

            // temporary solution to rotateSpinner's clockwise rotation bug 
            // (which apparently has to do with snapping to 90 degrees)
            if (modTS < 0f && Clockwise == false) rotationPercent.SetValue(this, ((float) rotationPercent.GetValue(this)) + 1f);     

            base.Update();

            TimeController.SetDeltaTime(unmodTS);
            
            // timeElapsed advances only while Moving. A negative step winds it back, and the while
            // loop below re-wraps it by whole 2.4 cycles (3 colors × 0.8).
            if (Moving) timeElapsed += modTS;
            // fake particles
            if (spinnerType == SpinnerType.Star) 
            {
                // Trail particles are emitted only on forward steps, and only when timeElapsed
                // crosses a multiple of 0.03.
                if (Moving && modTS > 0f && OnInterval(0.03f, modTS)) SceneAs<Level>().ParticlesBG.Emit(StarTrackSpinner.P_Trail[colorID], 1, Position, Vector2.One * 3f);
                
                while (timeElapsed <= 0f) timeElapsed += 2.4f;
                // With startingColorID 1 and timeElapsed 1.0, colorID is (int)(1.25+1)%3 = 2; dt
                // is 0.2, which is below 0.44, so the offset is 0 and frameID is 14. At dt 0.5 the
                // offset is (int)((0.5−0.38)/0.06) = 2, and it tops out at 6 just before 0.8,
                // staying within the color's 7 frames.
                colorID = (int)((timeElapsed / 0.8f) + startingColorID) % 3;
                float dt = timeElapsed % 0.8f;
                int animationOffset = dt - 0.44f < 0f ? 0 : (int)((dt - 0.44f + 0.06f) / 0.06f);
                frameID = 7 * colorID + animationOffset;

                spinnerGlow.Position = Position;
                spinnerGlow.frameID = frameID;
            }
        }
        
        public override void Render() 
        {
            base.Render();

            if (spinnerType == SpinnerType.Star) 
            {
                MTexture image = starSprites[frameID];
                // Draws the chosen star frame centred on Position after the base render.
                image.Draw(Position, new Vector2((image.Width / 2), (image.Height / 2)));
            }
        }


        /// <summary>
        /// Returns true when timeElapsed crossed a multiple of interval during the last step. For
        /// example, timeElapsed 0.061 with step 0.0167 gives floors 1 and 2, so it fires.
        /// </summary>
        bool OnInterval(float interval, float step) {
            return (int)((this.timeElapsed - step) / interval) < (int)(this.timeElapsed / interval);
        }

    }
}
