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
            float num = this.WipeIn ? (1f - this.Percent) : this.Percent;
            float num2 = 960f / 2;
            Vector3 value = new Vector3(-10f, -10f, 0f);
            float num3 = 1f + 2f * Ease.CubeIn(1f - num);
            Vector2 face = new Vector2(960f, 540f);
            Vector3 value2 = new Vector3(face, 0f);
            Vector2[] array = new Vector2[] { 
                new Vector2(-12f, 300f), 
                new Vector2(12f, 300f),
                new Vector2(-12f, 430f),
                new Vector2(12f, 430f)
            };
            Matrix matrix = Matrix.CreateRotationZ(0.5235988f);
            float num4 = -1.5707964f + 6.2831855f * num;
            Vector2 vector = Calc.AngleToVector(num4, 1115f) + face;
            int num5 = 0;
            if (num4 < -0.51580906f)
            {
                this.vert[num5++].Position = new Vector3(vector, 0f);
                this.vert[num5++].Position = new Vector3(face, 0f);
                this.vert[num5++].Position = new Vector3(960f, 0f - ClockWipe.wipeBuffer/ 2, 0f);
            }
            else if (num4 < 0.51580906f)
            {
                this.vert[num5++].Position = new Vector3(vector, 0f);
                this.vert[num5++].Position = new Vector3(face, 0f);
                this.vert[num5++].Position = new Vector3(1930f, 0f - ClockWipe.wipeBuffer / 2, 0f);
            }
            else if (num4 < 2.6257834f)
            {
                this.vert[num5++].Position = new Vector3(vector, 0f);
                this.vert[num5++].Position = new Vector3(face, 0f);
                this.vert[num5++].Position = new Vector3(1930f, 1080f + ClockWipe.wipeBuffer / 2, 0f);
            }
            else if (num4 < 3.6574018f)
            {
                this.vert[num5++].Position = new Vector3(vector, 0f);
                this.vert[num5++].Position = new Vector3(face, 0f);
                this.vert[num5++].Position = new Vector3(0f - ClockWipe.wipeBuffer / 2, 1080f + ClockWipe.wipeBuffer / 2, 0f);
            }
            else
            {
                this.vert[num5++].Position = new Vector3(vector, 0f);
                this.vert[num5++].Position = new Vector3(face, 0f);
                this.vert[num5++].Position = new Vector3(0f - ClockWipe.wipeBuffer / 2, 0f-ClockWipe.wipeBuffer / 2, 0f);
            }
            Vector2 vector2;
            if (num4 > -0.51580906f)
            {
                this.vert[num5++].Position = new Vector3(1930f, 0f - ClockWipe.wipeBuffer / 2, 0f);
                this.vert[num5++].Position = new Vector3(face, 0f);
                this.vert[num5++].Position = new Vector3(960f, 0f - ClockWipe.wipeBuffer / 2, 0f);
            }
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    this.vert[num5++].Position = value;
                }
            }
            if (num4 > 0.51580906f)
            {
                this.vert[num5++].Position = new Vector3(1930f, 0f - ClockWipe.wipeBuffer / 2, 0f);
                this.vert[num5++].Position = new Vector3(face, 0f);
                this.vert[num5++].Position = new Vector3(1930f, 1080f + ClockWipe.wipeBuffer / 2, 0f);
            }
            else
            {
                for (int j = 0; j < 3; j++)
                {
                    this.vert[num5++].Position = value;
                }
            }
            if (num4 > 2.6257834f)
            {
                this.vert[num5++].Position = new Vector3(0f - ClockWipe.wipeBuffer / 2, 1080f + ClockWipe.wipeBuffer / 2, 0f);
                this.vert[num5++].Position = new Vector3(face, 0f);
                this.vert[num5++].Position = new Vector3(1930f, 1080f + ClockWipe.wipeBuffer / 2, 0f);
            }
            else
            {
                for (int k = 0; k < 3; k++)
                {
                    this.vert[num5++].Position = value;
                }
            }
            if (num4 > 3.6574018f)
            {
                this.vert[num5++].Position = new Vector3(0f - ClockWipe.wipeBuffer / 2, 1080f + ClockWipe.wipeBuffer / 2, 0f);
                this.vert[num5++].Position = new Vector3(face, 0f);
                this.vert[num5++].Position = new Vector3(0f - ClockWipe.wipeBuffer / 2, 0f - ClockWipe.wipeBuffer / 2, 0f);
            }
            else
            {
                for (int l = 0; l < 3; l++)
                {
                    this.vert[num5++].Position = value;
                }
            }
            if (this.WipeIn)
            {
                for (int m = 0; m < ClockWipe.sweepCount; m++)
                {
                    this.vert[m].Position.X = 1920f - this.vert[m].Position.X;
                }
            }
            vector2 = new Vector2(num2 * num3, 0f);
            for (int i2 = 0; i2 < ClockWipe.circleCount; i2+=6)
            {
                Vector2 vector3 = Calc.AngleToVector((i2 + 6) / (float)ClockWipe.circleCount * 6.2831855f, num2 * num3);
                this.vert[ClockWipe.sweepCount + i2].Position = new Vector3(vector2 * 3f + face, 0f);
                this.vert[ClockWipe.sweepCount + i2 + 1].Position = new Vector3(vector2 + face, 0f);
                this.vert[ClockWipe.sweepCount + i2 + 2].Position = new Vector3(vector3 + face, 0f);
                this.vert[ClockWipe.sweepCount + i2 + 3].Position = new Vector3(vector2 * 3f + face, 0f);
                this.vert[ClockWipe.sweepCount + i2 + 4].Position = new Vector3(vector3 * 3f + face, 0f);
                this.vert[ClockWipe.sweepCount + i2 + 5].Position = new Vector3(vector3 + face, 0f);
                vector2 = vector3;
            }
            num5 += ClockWipe.circleCount;
            for (int n = 0; n < 12; n++)
            {
                this.vert[num5++].Position = new Vector3(array[0] * num3 + face, 0f);
                this.vert[num5++].Position = new Vector3(array[1] * num3 + face, 0f);
                this.vert[num5++].Position = new Vector3(array[2] * num3 + face, 0f);
                this.vert[num5++].Position = new Vector3(array[1] * num3 + face, 0f);
                this.vert[num5++].Position = new Vector3(array[2] * num3 + face, 0f);
                this.vert[num5++].Position = new Vector3(array[3] * num3 + face, 0f);
                for (int j2 = 0; j2 < 4; j2++)
                {
                    array[j2] = Vector2.Transform(array[j2], matrix);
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
