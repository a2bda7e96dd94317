/*
 * Supplies glow effects for entities. GlowColors turns a level-data color string into a Color.
 * PlatformGlow draws a tiled outline and a translucent fill around a 5-pixel-tall box, and
 * SpinnerGlow draws one frame of a star glow animation. Both entities sit at depth 1000 and draw
 * nothing while TimeController.instance.renderLayer is 0. SpinnerGlow's frameID is written from
 * outside by the spinner that owns it.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.Pelrelio 
{
    class GlowColors 
    {
        /// <summary>
        /// Names are matched case-insensitively first, so "yellow", though six letters long, maps
        /// to its named color and never reaches the hex parse. Any other six-character string goes
        /// to Calc.HexToColor, and everything else falls back to opaque white. A null input throws
        /// at ToLower.
        /// </summary>
        public static Color getColor(string str) 
        {
            str = str.ToLower();

            // "none" gives fully transparent black, so anything drawn with it is invisible.
            if (str == "none")   return new Color(0, 0, 0, 0);
            if (str == "grey")   return new Color(120, 120, 120);
            if (str == "blue")   return new Color(117, 255, 255);
            if (str == "yellow") return new Color(255, 255, 0);
            if (str == "green")  return new Color(32, 255, 32);

            if (str.Length == 6) return Calc.HexToColor(str);

            return new Color(255, 255, 255);     
        }
    }

    class PlatformGlow : Entity 
    {
        public Color glowColor;
        /// <summary>
        /// Pixels by which the outline pieces are pulled in toward the box; the constructor fixes
        /// it at 1.
        /// </summary>
        private int reduceGlow;

	    /// <summary>
	    /// These static textures are read from GFX.Game when the type is first initialized, so the
	    /// game atlas must be loaded before any PlatformGlow is touched.
	    /// </summary>
	    static MTexture rectTopLeft = GFX.Game["objects/pelrelio/rectglow/topleft"];
        static MTexture rectTop = GFX.Game["objects/pelrelio/rectglow/top"];
        static MTexture rectTopRight = GFX.Game["objects/pelrelio/rectglow/topright"];
        static MTexture rectLeft = GFX.Game["objects/pelrelio/rectglow/left"];
        static MTexture rectRight = GFX.Game["objects/pelrelio/rectglow/right"];
        static MTexture rectBottomLeft = GFX.Game["objects/pelrelio/rectglow/bottomleft"];
        static MTexture rectBottom = GFX.Game["objects/pelrelio/rectglow/bottom"];
        static MTexture rectBottomRight = GFX.Game["objects/pelrelio/rectglow/bottomright"];

        static MTexture platformBottomMiddle = GFX.Game["objects/pelrelio/platformglow/platformglow"];

        public PlatformGlow (Vector2 position, float width, Color color) : base(position)
        {
            base.Collider = new Hitbox(width, 5f);
            glowColor = color;
            Depth = 1000;
            reduceGlow = 1;
        }
        
        public override void Render()
        {
            if (TimeController.instance.renderLayer == 0) return;
           
            // Number of whole 8-pixel tiles across; for example, a width of 48 gives 6.
            int top = (int)Width/8;
            for (int i = 0; i < top; i++)  {
                // Origin (0,8) places each top tile above the box, nudged down by reduceGlow.
                rectTop.Draw(Position + new Vector2(8 * i, reduceGlow), new Vector2(0, 8), glowColor);
            }

            // Bottom tiles are laid inward from both ends, (top−2)/2 per side, leaving the centre
            // free. With width 48, top is 6, so tiles cover 0–16 and 32–48, and the middle piece
            // starts at x 16.
            for (int j = 0; j < ((top - 2) / 2); j++) 
            {
               rectBottom.Draw(Position + new Vector2(8 * j, Height - reduceGlow), Vector2.Zero, glowColor);
               rectBottom.Draw(Position + new Vector2(Width - 8 * (j + 1), Height - reduceGlow), Vector2.Zero, glowColor);
            }

            // An odd count leaves a wider gap, which is patched with two 4-pixel half tiles. Width
            // 56 gives top 7 and 2 tiles per side (0–16 and 40–56), and the halves land at x 16
            // and 36, covering 16–20 and 36–40.
            if (top % 2 == 1)
            {
                rectBottom.GetSubtexture(new Rectangle(0, 0, 4, 8)).Draw(Position + new Vector2(Width / 2 - 4 * 3, Height - reduceGlow), Vector2.Zero, glowColor);
                rectBottom.GetSubtexture(new Rectangle(0, 0, 4, 8)).Draw(Position + new Vector2(Width / 2 + 2 * 4, Height - reduceGlow), Vector2.Zero, glowColor);
            }

            platformBottomMiddle.Draw(Position + new Vector2((Width / 2) - 8, Height), Vector2.Zero, glowColor);
            

            // Side pieces are cropped to the box's 5-pixel height. The left piece's origin (8,0)
            // places it outside the left edge.
            rectLeft.GetSubtexture(new Rectangle(0, 0, 8, 5)).Draw(Position + new Vector2(reduceGlow, 0), new Vector2(8, 0), glowColor);
            rectRight.GetSubtexture(new Rectangle(0, 0, 8, 5)).Draw(Position + new Vector2(Width - reduceGlow, 0), Vector2.Zero, glowColor);

            // Each corner is cropped by reduceGlow on its inner sides and anchored so it sits just
            // outside its corner of the box.
            rectTopLeft.GetSubtexture(new Rectangle(0, 0, 8 - reduceGlow, 8 - reduceGlow)).Draw(Position, new Vector2(8 - reduceGlow, 8 - reduceGlow), glowColor);
            rectTopRight.GetSubtexture(new Rectangle(reduceGlow, 0, 8 - reduceGlow, 8 - reduceGlow)).Draw(Position + new Vector2(Width, 0), new Vector2(0, 8 - reduceGlow), glowColor);
            rectBottomLeft.GetSubtexture(new Rectangle(0, reduceGlow, 8 - reduceGlow, 8 - reduceGlow)).Draw(Position + new Vector2(0, Height), new Vector2(8 - reduceGlow, 0), glowColor);
            rectBottomRight.GetSubtexture(new Rectangle(reduceGlow, reduceGlow, 8 - reduceGlow, 8 - reduceGlow)).Draw(Position + new Vector2(Width, Height), Vector2.Zero, glowColor);

            // Fills the box itself with the glow color at 90% opacity.
            Draw.Rect(Position, Width, Height, glowColor * 0.9f);
        }
    }

    

    class SpinnerGlow : Entity
    {
        public SpinnerType spinnerType;
        public Color glowColor;
        /// <summary>
        /// Index into the 21-frame star sheet. The owning spinner sets it after construction and on
        /// each update.
        /// </summary>
        public int frameID;

        /// <summary>
        /// Shared by all instances and filled lazily by LoadSprites.
        /// </summary>
        static MTexture[] starGlowSprites;
        static MTexture[] dustGlowSprites;
        static MTexture[] bladeGlowSprites;

        public SpinnerGlow (Vector2 position, SpinnerType spinner, Color color) : base(position) 
        {
            glowColor = color;
            spinnerType = spinner;
            Depth = 1000;

            LoadSprites(spinner);
        }

        private void LoadSprites(SpinnerType t) 
        {
            if (t == SpinnerType.Star)
            {
                // Loaded once for all instances: 21 frames whose names end in a two-digit index
                // from 00 to 20.
                if (starGlowSprites == null) 
                {
                    starGlowSprites = new MTexture[21];
                    for (int i = 0; i < 21; i++) starGlowSprites[i] = GFX.Game["objects/pelrelio/spinnerglow/starfishglow" + i.ToString().PadLeft(2, '0')];
                }
            } 
            else if (t == SpinnerType.Dust) 
            {
                if (dustGlowSprites == null) {}
            } 
            else 
            {
                if (bladeGlowSprites == null) {}
            }
        }

        public override void Render()
        {
            if (TimeController.instance.renderLayer == 0) return;

            // Only the star type draws, with the frame centred on Position.
            if (spinnerType == SpinnerType.Star) 
            {
                MTexture image = starGlowSprites[frameID];
                image.Draw(Position, new Vector2((image.Width / 2), (image.Height / 2)), glowColor);
            }
        }
    }

    
}
