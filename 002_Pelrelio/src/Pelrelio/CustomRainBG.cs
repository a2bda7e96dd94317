/*
 * Draws rain as a backdrop made of a few parallax background streaks plus foreground Raindrop
 * entities. The backdrop adds the Raindrops to the level and moves them itself; they splash on
 * solids, water and the player. Update advances both layers, refills the foreground when the room
 * or scene changes, and flags old drops for removal. While TimeController reports time modified,
 * movement stops and drops are drawn as a still droplet image. The shared timeSinceFreeze then
 * lets streaks regrow once time resumes. OnLoad hooks AddCustomBackdrop so map elements named
 * pelrelio/rainbg create this backdrop.
 */
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections.Generic;
using System;
using static Celeste.Celeste;

namespace Celeste.Mod.Pelrelio;
[CustomEntity("pelrelio/rainbg")]
class CustomRainBG : Backdrop
{
    //fg
    private static float timeSinceFreeze = 1f;
    public class Raindrop : Entity
    {
        /// <summary>
        /// Normal drops fall and draw as streaks, and splashing ones show a two-frame splash at
        /// splashPos. Done ones draw nothing but keep falling until recycled.
        /// </summary>
        private enum SplashState : int
        {
            normal,
            splashing,
            done,
        }

        private Vector2 splashPos;
        private SplashState splashState;
        private float splashTimer;
        /// <summary>
        /// Set by the backdrop when the drop leaves its list; the drop removes itself on its next
        /// update.
        /// </summary>
        public bool remove = false;
        //doesn't have collision, just reads the solids from the scene

        public Raindrop(Vector2 position) : base(position)
        {
            this.Depth = 50;
            this.init();
        }

        public void init()
        {
            this.splashState = SplashState.normal;
            this.splashTimer = 0f;
        }

        /// <summary>
        /// While the drop is still falling, probes in steps of at most 8 pixels so a thin solid is
        /// not skipped. The drop still ends the full dist lower: with dist 20 and a solid 12 pixels
        /// below, probing stops at 16 with 4 left, and those 4 are then added. With makeSplash
        /// false, a hit marks the drop done instead of splashing.
        /// </summary>
        public void moveDown(Level level, float dist = 10f / 1.7142859f, bool makeSplash = true)
        {
            if (this.splashState != SplashState.normal)
            {
                this.Position.Y += dist;
                return;
            }
            float remaining = dist;
            while (remaining > 0f && !level.CollideCheck<Solid>(this.Position))
            {
                float step = Math.Min(8f, remaining);
                this.Position.Y += step;
                remaining -= step;
            }
            // Marks the drop done, though a water or solid hit below can still switch it to
            // splashing.
            if (level.CollideCheck<RainBlocker>(Position)) this.splashState = SplashState.done;
            Water firstHitWater;
            if ((firstHitWater = level.CollideFirst<Water>(this.Position)) != null) {
                if (makeSplash)
                {
                    this.splashPos = new Vector2(this.Position.X, firstHitWater.Y - firstHitWater.TopSurface.GetSurfaceHeight(this.Position) + 7f);
                    this.splashState = SplashState.splashing;
                    firstHitWater.TopSurface.DoRipple(this.splashPos, 0.58f);
                }
                else this.splashState = SplashState.done;
            }
            if (level.CollideCheck<Solid>(this.Position))
            {
                if (makeSplash)
                {
                    this.splashPos = this.Position - Vector2.UnitY;
                    while (level.CollideCheck<Solid>(this.splashPos)) this.splashPos.Y--;
                    this.splashState = SplashState.splashing;
                }
                else this.splashState = SplashState.done;
            }
            this.Position.Y += remaining;
        }

        public override void Update()
        {
            if (this.remove) this.RemoveSelf();
            // Touching the player splashes 4 pixels above the player's top, unless time is frozen,
            // in which case the drop just disappears.
            if (this.splashState == SplashState.normal && this.Scene is Level && ((Level)this.Scene).CollideCheck<Player>(this.Position))
            {
                if (TimeController.instance != null && TimeController.instance.timeModified) this.splashState = SplashState.done;
                else
                {
                    this.splashState = SplashState.splashing;
                    this.splashPos = new Vector2(this.Position.X, this.Scene.Tracker.GetEntity<Player>().Top - 4f);
                }
            }
            if (this.splashState == SplashState.splashing)
            {
                // Uses Engine.DeltaTime rather than the backdrop's freeze-aware time, so a splash
                // in progress finishes.
                this.splashTimer += Engine.DeltaTime;
            }
            base.Update();
        }

        private static readonly Color FGdropColor = new Color(0.5f, 0.5f, 0.5f, 0.65f);
        private static readonly Color FGfrozenColor = new Color(0.6f, 0.6f, 0.6f, 0.8f);
        public override void Render()
        {
            if (this.splashState == SplashState.normal)
            {
                if (TimeController.instance != null && TimeController.instance.timeModified)
                {
                    Vector2 flip = (this.Position.X - ((Level)this.Scene).Camera.X < 260) ? new Vector2(-1, 1) : new Vector2(1, 1);
                    dropImage.Draw(this.Position, Vector2.One, FGfrozenColor, flip);
                }
                else
                {
                    // Length grows at 300 pixels per second after time resumes and reaches the
                    // 24-pixel cap in 0.08 seconds. The streak ends at the drop's position.
                    float length = Math.Min(300f * timeSinceFreeze, 24f);
                    Vector2 position = this.Position - Vector2.UnitY * (length * 0.5f);
                    Draw.Pixel.DrawCentered(position, FGdropColor, new Vector2(1, length));
                }
            }
            else if (this.splashState == SplashState.splashing)
            {
                // Shows the first frame for 0.06 seconds and the second until 0.12, then Render
                // marks the drop done. Drops at even x are drawn mirrored.
                if (this.splashTimer < 0.06f)
                {
                    splash1.Draw(this.splashPos, new Vector2(3f, 6f), FGdropColor, ((int)this.Position.X % 2 == 0) ? flipX : Vector2.One);
                }
                else if (this.splashTimer < 0.12f)
                {
                    splash2.Draw(this.splashPos, new Vector2(3f, 6f), FGdropColor, ((int)this.Position.X % 2 == 0) ? flipX : Vector2.One);
                }
                else
                {
                    this.splashState = SplashState.done;
                }
            }
            base.Render();
        }
    }




    //bg
    struct Droplet
    {
        public Vector2 Pos;
        public bool Visible;

        public void Init()
        {
            Pos = new Vector2(Calc.Random.Next(320), Calc.Random.Next(240));
            Visible = true;
        }
    }
    /// <summary>
    /// Background drops live in a 320 × 240 space that scrolls at 0.6 of the camera's movement.
    /// </summary>
    private int BGdropletCount = 8;
    private Droplet[] BGdroplets;
    private List<Raindrop> FGdroplets;
    private static readonly Color BGdropColor = new Color(0.2f, 0.2f, 0.2f, 0.4f);
    private static readonly Color BGfrozenColor = new Color(0.3f, 0.3f, 0.3f, 0.5f);
    private static readonly Vector2 flipX = new Vector2(-1, 1);
    /// <summary>
    /// 16 foreground drops per 100000 square pixels of room.
    /// </summary>
    private const float dropDensity = 16f / 100000;
    private const float DropletSpeed = 350f;
    private static MTexture dropImage;
    private static MTexture splash1;
    private static MTexture splash2;
    private string roomName = "";

    public CustomRainBG() : base()
    {
        // Loaded on first construction and shared by all instances.
        if (dropImage == null) dropImage = GFX.Game["decals/SJ2021/pelrelio/droplet"];
        if (splash1 == null) splash1 = GFX.Game["decals/SJ2021/pelrelio/splash1"];
        if (splash2 == null) splash2 = GFX.Game["decals/SJ2021/pelrelio/splash2"];
        BGdroplets = new Droplet[BGdropletCount];
        for (int i =0; i<BGdroplets.Length;i++)
        {
            BGdroplets[i].Init();
        }
        FGdroplets = new List<Raindrop>();
    }


    public override void Update(Scene scene)
    {
        if (!Visible)
        {
            foreach (Raindrop drop in FGdroplets)
            {
                drop.remove = true;
            }
        }
        if (Visible)
        {
            float deltaTime = (TimeController.instance != null && TimeController.instance.timeModified) ? 0f : Engine.DeltaTime; //doesn't use Level.FrozenOrPaused because the titlescreen is frozen
            if (deltaTime == 0f) timeSinceFreeze = 0f;
            else timeSinceFreeze += deltaTime;
            Level level = (Level)scene;
            float y = level.Camera.Y * 0.6f;
            //update bg
            for (int i = 0; i < BGdroplets.Length; i++)
            {
                BGdroplets[i].Pos.Y = BGdroplets[i].Pos.Y + DropletSpeed * deltaTime;
                // A drop leaving the 240-pixel band respawns up to 20 pixels below y. Render
                // subtracts y and 20, so a respawn at y + 5 appears at screen y -15, just above
                // the top.
                if (BGdroplets[i].Pos.Y >= y + 240)
                {
                    BGdroplets[i].Pos = new Vector2(Calc.Random.Next(320), y + Calc.Random.Next(20));
                }
            }

            //update fg
            Rectangle roomBounds = level.Bounds;
            // Old drops are only flagged here, since each removes itself in its own update.
            if ((FGdroplets.Count > 0 && FGdroplets[0].Scene != scene) || roomName != level.Session.LevelData.Name)
            {
                roomName = level.Session.LevelData.Name;
                foreach (Raindrop drop in FGdroplets)
                    if (drop != null)
                        drop.remove = true;
                FGdroplets = new List<Raindrop>();
                // A 320 × 184 room gives 0.00016 × 58880 ≈ 9.4, truncated to 9 drops. Rooms whose
                // name starts with lobby, in any case, get one drop.
                int dropCount = (int)(dropDensity * roomBounds.Width * roomBounds.Height);
                if (roomName.StartsWith("lobby", StringComparison.InvariantCultureIgnoreCase))
                    dropCount = 1;
                for (int j = 0; j < dropCount; j++)
                {
                    Raindrop drop = new Raindrop(new Vector2(Calc.Random.Next(roomBounds.X, roomBounds.X + roomBounds.Width), roomBounds.Y));
                    FGdroplets.Add(drop);
                    scene.Add(drop);
                    // Each new drop starts on the top edge and is pushed down a random part of the
                    // room height without splashing, spreading the rain over the room.
                    drop.moveDown(level, Calc.NextFloat(Calc.Random, roomBounds.Height), false);
                }
            }
            for (int i = 0; i < FGdroplets.Count; i++)
            {
                FGdroplets[i].moveDown(level, DropletSpeed * deltaTime);  // this method makes a splash automatically
                // Drops 40 pixels below the room are recycled to a random x on the top edge.
                if (FGdroplets[i].Position.Y >= roomBounds.Y + roomBounds.Height + 40)
                {
                    FGdroplets[i].Position = new Vector2(Calc.Random.Next(roomBounds.X, roomBounds.X + roomBounds.Width), roomBounds.Y);
                    FGdroplets[i].init();
                }
            }
        }
        base.Update(scene);
    }

    public override void Render(Scene scene)
    {
        if (Visible)
        {
            bool frozen = TimeController.instance != null && TimeController.instance.timeModified;
            Camera camera = ((Level)scene).Camera;
            for (int i = 0; i < BGdroplets.Length; i++)
            {
                // X is wrapped into 0..320 so drops tile as the camera moves, and y is lifted 20
                // to hide respawns.
                Vector2 pos = new Vector2(mod(BGdroplets[i].Pos.X - camera.X * 0.6f, 320), BGdroplets[i].Pos.Y - camera.Y * 0.6f - 20f);

                if (frozen)
                {
                    Vector2 flip = (pos.X < 260) ? flipX : Vector2.One;
                    dropImage.Draw(pos, Vector2.One, BGfrozenColor, flip);
                }
                else
                {
                    // The 18-pixel cap is reached 0.06 seconds after time resumes.
                    float length = Math.Min(300f * timeSinceFreeze, 18f);
                    Vector2 position = pos - Vector2.UnitY * (length * 0.5f);
                    Draw.Pixel.DrawCentered(position, BGdropColor, new Vector2(1, length));
                }
            }
        }
        base.Render(scene);
    }

    /// <summary>
    /// Stays in [0, m) for negative x when m is positive: mod(-10, 320) is 310.
    /// </summary>
    private float mod(float x, float m)
    {
        return ((x % m) + m) % m;
    }

    /// <summary>
    /// OnLoad and OnUnload must be called in pairs so the handler is neither left registered nor
    /// added twice.
    /// </summary>
    public static void OnLoad()
    {
        Everest.Events.Level.OnLoadBackdrop += AddCustomBackdrop;
    }

    public static void OnUnload()
    {
        Everest.Events.Level.OnLoadBackdrop -= AddCustomBackdrop;
    }

    /// <summary>
    /// Names are compared ignoring case, and any other element yields null.
    /// </summary>
    public static Backdrop AddCustomBackdrop(MapData mapdata, BinaryPacker.Element child, BinaryPacker.Element above)
    {
        if (child.Name.Equals("pelrelio/rainbg", StringComparison.OrdinalIgnoreCase))
        {
            return new CustomRainBG();
        }
        else return null;
    }
}
