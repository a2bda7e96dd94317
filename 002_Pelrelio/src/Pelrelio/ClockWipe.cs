/*
 * Draws a clock-shaped transition: a hand sweeps from the top and fills the screen area it has
 * passed, while a band outside a clock face closes in or opens up and twelve tick marks sit on the
 * face. Every frame, Render rebuilds positions in one fixed 471-vertex triangle list and draws it
 * with DrawPrimitives. The list holds 15 sweep vertices, then 384 ring vertices, then 72 tick
 * vertices. Colors are set once in the constructor. Sweep slots not needed yet are collapsed onto
 * one off-screen point so the vertex count never changes.
 */
using Celeste;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System;

namespace Celeste.Mod.Pelrelio
{
    class ClockWipe : ScreenWipe
    {
        public ClockWipe(Scene scene, bool wipeIn, Action onComplete = null)
        : base(scene, wipeIn, onComplete)
        {
            this.vert = new VertexPositionColor[471];
            for (int i = 0; i < this.vert.Length; i++)
            {
                this.vert[i].Color = ScreenWipe.WipeColor;
            }
        }

        public override void Render(Scene scene)
        {
            // progress runs from 0 to 1 as the screen gets covered, so a wipe in plays the wipe
            // out backwards.
            float progress = this.WipeIn ? (1f - this.Percent) : this.Percent;
            float radius = 960f / 2;
            Vector3 offscreen = new Vector3(-10f, -10f, 0f);
            // The face is three times its size at progress 0 and normal size at 1. At progress
            // 0.5, the scale is 1 + 2 × 0.125 = 1.25.
            float scale = 1f + 2f * Ease.CubeIn(1f - progress);
            Vector2 face = new Vector2(960f, 540f);
            Vector2[] tickCorners = new Vector2[] { 
                new Vector2(-12f, 300f), 
                new Vector2(12f, 300f),
                new Vector2(-12f, 430f),
                new Vector2(12f, 430f)
            };
            Matrix tickRotation = Matrix.CreateRotationZ(0.5235988f);
            // The hand starts pointing up and turns a full circle. Because screen y points down,
            // growing angles turn clockwise, so at progress 0.5 the angle is π/2 and the hand
            // points straight down.
            float angle = -MathHelper.PiOver2 + MathHelper.TwoPi * progress;
            // 1115 exceeds the center-to-corner distance of about 1101, so the hand's end is
            // always off screen.
            Vector2 handEnd = Calc.AngleToVector(angle, 1115f) + face;
            int index = 0;
            // The thresholds are the angles from the center to the corners of the screen widened
            // by 10 pixels: atan(550 / 970) ≈ 0.5158 for the top-right corner, and π ± 0.5158 for
            // the left corners. This triangle fills the partial wedge from the last corner passed
            // (or the top middle) to the hand.
            if (angle < -0.51580906f)
            {
                this.vert[index++].Position = new Vector3(handEnd, 0f);
                this.vert[index++].Position = new Vector3(face, 0f);
                this.vert[index++].Position = new Vector3(960f, 0f - ClockWipe.wipeBuffer/ 2, 0f);
            }
            else if (angle < 0.51580906f)
            {
                this.vert[index++].Position = new Vector3(handEnd, 0f);
                this.vert[index++].Position = new Vector3(face, 0f);
                this.vert[index++].Position = new Vector3(1930f, 0f - ClockWipe.wipeBuffer / 2, 0f);
            }
            else if (angle < 2.6257834f)
            {
                this.vert[index++].Position = new Vector3(handEnd, 0f);
                this.vert[index++].Position = new Vector3(face, 0f);
                this.vert[index++].Position = new Vector3(1930f, 1080f + ClockWipe.wipeBuffer / 2, 0f);
            }
            else if (angle < 3.6574018f)
            {
                this.vert[index++].Position = new Vector3(handEnd, 0f);
                this.vert[index++].Position = new Vector3(face, 0f);
                this.vert[index++].Position = new Vector3(0f - ClockWipe.wipeBuffer / 2, 1080f + ClockWipe.wipeBuffer / 2, 0f);
            }
            else
            {
                this.vert[index++].Position = new Vector3(handEnd, 0f);
                this.vert[index++].Position = new Vector3(face, 0f);
                this.vert[index++].Position = new Vector3(0f - ClockWipe.wipeBuffer / 2, 0f-ClockWipe.wipeBuffer / 2, 0f);
            }
            Vector2 ringFrom;
            // Each full wedge (top middle to top-right, then the right edge, the bottom edge and
            // the left edge) is drawn once the hand has passed its end corner. Otherwise its three
            // slots collapse onto one point and draw nothing. At angle π/2, only the first two
            // wedges are drawn.
            if (angle > -0.51580906f)
            {
                this.vert[index++].Position = new Vector3(1930f, 0f - ClockWipe.wipeBuffer / 2, 0f);
                this.vert[index++].Position = new Vector3(face, 0f);
                this.vert[index++].Position = new Vector3(960f, 0f - ClockWipe.wipeBuffer / 2, 0f);
            }
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    this.vert[index++].Position = offscreen;
                }
            }
            if (angle > 0.51580906f)
            {
                this.vert[index++].Position = new Vector3(1930f, 0f - ClockWipe.wipeBuffer / 2, 0f);
                this.vert[index++].Position = new Vector3(face, 0f);
                this.vert[index++].Position = new Vector3(1930f, 1080f + ClockWipe.wipeBuffer / 2, 0f);
            }
            else
            {
                for (int j = 0; j < 3; j++)
                {
                    this.vert[index++].Position = offscreen;
                }
            }
            if (angle > 2.6257834f)
            {
                this.vert[index++].Position = new Vector3(0f - ClockWipe.wipeBuffer / 2, 1080f + ClockWipe.wipeBuffer / 2, 0f);
                this.vert[index++].Position = new Vector3(face, 0f);
                this.vert[index++].Position = new Vector3(1930f, 1080f + ClockWipe.wipeBuffer / 2, 0f);
            }
            else
            {
                for (int k = 0; k < 3; k++)
                {
                    this.vert[index++].Position = offscreen;
                }
            }
            if (angle > 3.6574018f)
            {
                this.vert[index++].Position = new Vector3(0f - ClockWipe.wipeBuffer / 2, 1080f + ClockWipe.wipeBuffer / 2, 0f);
                this.vert[index++].Position = new Vector3(face, 0f);
                this.vert[index++].Position = new Vector3(0f - ClockWipe.wipeBuffer / 2, 0f - ClockWipe.wipeBuffer / 2, 0f);
            }
            else
            {
                for (int l = 0; l < 3; l++)
                {
                    this.vert[index++].Position = offscreen;
                }
            }
            // Mirroring x around the screen center makes a wipe in sweep the other way. Collapsed
            // slots move to (1930, -10) and stay degenerate.
            if (this.WipeIn)
            {
                for (int m = 0; m < ClockWipe.sweepCount; m++)
                {
                    this.vert[m].Position.X = 1920f - this.vert[m].Position.X;
                }
            }
            // The ring is 64 quads between radius 480 × scale and three times that, written at
            // fixed slots after the sweep. At scale 1 the outer edge (1440) lies beyond every
            // corner; at scale 3 the inner edge does too, so the band leaves the screen.
            ringFrom = new Vector2(radius * scale, 0f);
            for (int i2 = 0; i2 < ClockWipe.circleCount; i2+=6)
            {
                Vector2 ringTo = Calc.AngleToVector((i2 + 6) / (float)ClockWipe.circleCount * MathHelper.TwoPi, radius * scale);
                this.vert[ClockWipe.sweepCount + i2].Position = new Vector3(ringFrom * 3f + face, 0f);
                this.vert[ClockWipe.sweepCount + i2 + 1].Position = new Vector3(ringFrom + face, 0f);
                this.vert[ClockWipe.sweepCount + i2 + 2].Position = new Vector3(ringTo + face, 0f);
                this.vert[ClockWipe.sweepCount + i2 + 3].Position = new Vector3(ringFrom * 3f + face, 0f);
                this.vert[ClockWipe.sweepCount + i2 + 4].Position = new Vector3(ringTo * 3f + face, 0f);
                this.vert[ClockWipe.sweepCount + i2 + 5].Position = new Vector3(ringTo + face, 0f);
                ringFrom = ringTo;
            }
            // The ring was written by absolute index, so index has to skip past it here.
            index += ClockWipe.circleCount;
            // Each tick is a 24 × 130 rectangle from radius 300 to 430. The corners turn by π/6
            // after each tick, so the twelve ticks sit 30 degrees apart. tickCorners is rebuilt
            // each frame, so the rotation does not accumulate.
            for (int n = 0; n < 12; n++)
            {
                this.vert[index++].Position = new Vector3(tickCorners[0] * scale + face, 0f);
                this.vert[index++].Position = new Vector3(tickCorners[1] * scale + face, 0f);
                this.vert[index++].Position = new Vector3(tickCorners[2] * scale + face, 0f);
                this.vert[index++].Position = new Vector3(tickCorners[1] * scale + face, 0f);
                this.vert[index++].Position = new Vector3(tickCorners[2] * scale + face, 0f);
                this.vert[index++].Position = new Vector3(tickCorners[3] * scale + face, 0f);
                for (int j2 = 0; j2 < 4; j2++)
                {
                    tickCorners[j2] = Vector2.Transform(tickCorners[j2], tickRotation);
                }
            }
            ScreenWipe.DrawPrimitives(this.vert);
        }

        private VertexPositionColor[] vert;

        private const float wipeBuffer = 20f;

        private const int sweepCount = 15;

        private const int circleCount = 384;

        private const int detailCount = 72;
    }
}
