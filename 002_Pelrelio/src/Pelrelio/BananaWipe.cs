/*
 * Draws a screen transition in which 25 randomly placed clusters of four banana shapes fall, spin
 * and grow until they cover the screen. The constructor builds one banana as a triangle list in
 * unit space. Each frame, BeforeRender copies that banana through per-cluster transforms into one
 * shared vertex buffer and renders it into Celeste.WipeTarget over a cleared background. Render
 * then composites the target onto the screen with StarfieldWipe's subtract blend. Update moves the
 * clusters on their own, while their size depends only on Percent.
 */
using Celeste;
using Monocle;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Celeste.Mod.Pelrelio;

class BananaWipe : ScreenWipe
{
    /// <summary>
    /// Every vertex drawn per frame, filled in order by DrawBunch: 25 bunches × 4 bananas × 126
    /// template vertices = 12600. Colors are set once in the constructor, and only positions change
    /// afterwards.
    /// </summary>
    private VertexPositionColor[] vert;
    /// <summary>
    /// One banana as a 126-vertex triangle list in unit space. Only its positions are read, so its
    /// colors never reach vert.
    /// </summary>
    private VertexPositionColor[] banana;
    private BananaBunch[] bunches;
    private const int bunchCount = 25;
    /// <summary>
    /// Render skips drawing WipeTarget until BeforeRender has filled it at least once for this
    /// wipe.
    /// </summary>
    private bool hasDrawn; // destination sceen might have done an effect so we are checking

    public BananaWipe(Scene scene, bool wipeIn, Action onComplete = null)
        : base(scene, wipeIn, onComplete)
    {
        this.vert = new VertexPositionColor[12600];
        for (int i = 0; i < this.vert.Length; i++)
        {
            // Bananas are black when wiping in and white when wiping out, the opposite of the
            // color BeforeRender clears to.
            this.vert[i].Color = (WipeIn ? Color.Black : Color.White);
        }
        this.bunches = new BananaBunch[bunchCount];
        for (int i= 0; i< this.bunches.Length; i++)
        {
            this.bunches[i] = new BananaBunch(i);
        }
        this.DrawBanana();
    }

    public override void BeforeRender(Scene scene)
    {
        hasDrawn = true;
        Engine.Graphics.GraphicsDevice.SetRenderTarget(Celeste.WipeTarget);
        Engine.Graphics.GraphicsDevice.Clear(WipeIn ? Color.White : Color.Black);
        // In the last fifth of the wipe, a centered bar in the banana color widens to fill gaps.
        // At Percent 0.9, fill is 0.5 and the width is 961 starting at x 479.5; at 1.0 the bar
        // spans the full 1922 pixels.
        if (Percent > 0.8f)
        {
            float fill = Calc.Map(Percent, 0.8f, 1f, 0f, 1f);
            float width = fill * 1922f;
            Draw.SpriteBatch.Begin();
            Draw.Rect(960f - width * 0.5f, -1f, width, 1082f, this.WipeIn ? Color.Black : Color.White);
            Draw.SpriteBatch.End();
        }
        int vertexIndex = 0;
        for (int i = 0; i < this.bunches.Length; i++)
        {
            // CubeIn starts the bananas at zero size and grows them slowly at first. At Percent
            // 0.5, a bunch with Scale 1 gets 800 × 0.125 = 100.
            float scale = this.bunches[i].Scale * 800f * Ease.CubeIn(Percent);
            BananaBunch bananaBunch = this.bunches[i];
            // XNA multiplies row vectors, so the template is squashed in x first, then rotated,
            // scaled and moved to the bunch position. vertexIndex advances by 504 per bunch.
            DrawBunch(ref vertexIndex, bananaBunch, Matrix.CreateScale(bananaBunch.XScale, 1f, 1f) * 
                Matrix.CreateRotationZ(bananaBunch.Rotation) * Matrix.CreateScale(scale) * Matrix.CreateTranslation(bananaBunch.X, bananaBunch.Y, 0f));
        }
        GFX.DrawVertices<VertexPositionColor>(Matrix.Identity, this.vert, this.vert.Length, null, null);
    }

    public override void Render(Scene scene)
    {
        Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, StarfieldWipe.SubtractBlendmode, SamplerState.LinearClamp, null, null, null, Engine.ScreenMatrix);
        // At the fully covered extreme of the wipe (start of a wipe in, end of a wipe out), a
        // plain white rect replaces the target, so that moment does not depend on the bananas or
        // the bar.
        if ((this.WipeIn && this.Percent <= 0.01f) || (!this.WipeIn && this.Percent >= 0.99f))
        {
            Draw.Rect(-1f, -1f, 1922f, 1082f, Color.White);
        }
        else if (hasDrawn)
        {
            Draw.SpriteBatch.Draw(Celeste.WipeTarget, new Vector2(-1f, -1f), Color.White);
        }
        Draw.SpriteBatch.End();
    }

    public override void Update(Scene scene)
    {
        base.Update(scene);
        for (int i =0; i< this.bunches.Length; i++)
        {
            this.bunches[i].Update();
        }
    }

        private void DrawBanana()
        {
            float a = 1.5f;
            float b = -1.5f;
            float e = 1.044f;
            float f = -1.044f;
            Vector2 h = Vector2.Zero;
            Vector2 i = new(-0.5f, 0f);
            Vector2 k = new(-0.277986f, -1.07547f);
            banana = new VertexPositionColor[126];
            for (int o = 0; o < banana.Length; o++)
                banana[o].Color = ScreenWipe.WipeColor;
            int m = 0;
            // The outer edge is an arc of the unit circle around h from angle a to b, and the
            // inner edge is an arc around i from e to f, both shifted by -k. Each arc has 20
            // steps, and the two arcs are joined as a strip of quads.
            banana[m++].Position = new Vector3(Calc.AngleToVector(a, 1f) + h - k, 0f);
            banana[m++].Position = new Vector3(Calc.AngleToVector(e, 1f) + i - k, 0f);
            banana[m++].Position = new Vector3(Calc.AngleToVector(a + (b - a) / 20f, 1f) + h - k, 0f);
            // C# evaluates the left index before the right side, so after m++ the source banana[m
            // - 3] is two slots back. Slot 3 copies slot 1 (inner point 0) and slot 4 copies slot
            // 2 (outer point 1), forming the quad's second triangle.
            banana[m++].Position = banana[m - 3].Position;
            banana[m++].Position = banana[m - 3].Position;
            banana[m++].Position = new Vector3(Calc.AngleToVector(e + (f - e) / 20f, 1f) + i - k, 0f);
            // Starts at m 6 with s 2 and adds six vertices per pass until m reaches 120, so s ends
            // at 20, exactly on angles b and f, leaving six slots for the stem.
            for (int s = 2; m < banana.Length - 6; s++)
            {
                banana[m++].Position = banana[m - 3].Position;
                banana[m++].Position = banana[m - 3].Position;
                banana[m++].Position = new Vector3(Calc.AngleToVector(a + (b - a) * s / 20f, 1f) + h - k, 0f);
                banana[m++].Position = banana[m - 3].Position;
                banana[m++].Position = banana[m - 3].Position;
                banana[m++].Position = new Vector3(Calc.AngleToVector(e + (f - e) * s / 20f, 1f) + i - k, 0f);
            }
            // Two triangles form the stem. The last write stays at slot 125 without incrementing.
            banana[m++].Position = new Vector3(0.348723f, 0.077975f, 0f);
            banana[m++].Position = new Vector3(0.280753f, 0.211048f, 0f);
            banana[m++].Position = new Vector3(0.033986f, -0.06653f, 0f);
            banana[m++].Position = banana[m - 3].Position;
            banana[m++].Position = banana[m - 3].Position;
            banana[m].Position = new Vector3(-0.033985f, 0.06654f, 0f);
        }

        /// <summary>
        /// Writes four copies of the template from i onward and leaves i 504 further on. Bananas 2
        /// to 4 apply their own rotation and scale before m0, so they fan around the same pivot and
        /// share the bunch's position, squash and size.
        /// </summary>
        private void DrawBunch(ref int i, BananaBunch bunch, Matrix m0)
        {
            for (int j = 0; j < banana.Length; j++)
                vert[i++].Position = Vector3.Transform(banana[j].Position, m0);
            Matrix m2 = Matrix.CreateRotationZ(bunch.Rotation2) *
                Matrix.CreateScale(bunch.Scale2) * m0;
            for (int l = 0; l < banana.Length; l++)
                vert[i++].Position = Vector3.Transform(banana[l].Position, m2);
            Matrix m3 = Matrix.CreateRotationZ(bunch.Rotation3) *
                Matrix.CreateScale(bunch.Scale3) * m0;
            for (int p = 0; p < banana.Length; p++)
                vert[i++].Position = Vector3.Transform(banana[p].Position, m3);
            Matrix m4 = Matrix.CreateRotationZ(bunch.Rotation4) *
                Matrix.CreateScale(bunch.Scale4) * m0;
            for (int t = 0; t < banana.Length; t++)
                vert[i++].Position = Vector3.Transform(banana[t].Position, m4);
        }

        struct BananaBunch
    {
        public float X;
        public float Y;
        public float Scale;
        public float XScale;
        public float Speed;
        public float Rotation;
        public float RotationSpeed;
        public float Scale2;
        public float Scale3;
        public float Scale4;
        public float Rotation2;
        public float Rotation3;
        public float Rotation4;

        public BananaBunch(int i)
        {
            this.X = Calc.Range(Calc.Random, -150f, 1920f+210f);
            this.Y = Calc.Range(Calc.Random, -150f, 1080f+70f);
            this.Scale = Calc.Range(Calc.Random, 0.5f, 1f);
            this.XScale = Calc.Range(Calc.Random, 0.8f, 1f);
            // Smaller bunches fall faster. Scale 0.5 gives a factor of 0.75 and Scale 1 gives 0.5,
            // times a 0.8–1.2 jitter and 384 pixels per second.
            this.Speed = Calc.Range(Calc.Random, 0.8f, 1.2f) * (0.5f + (1f - this.Scale) * 0.5f) * 1920f * 0.2f;
            this.Rotation = Calc.NextFloat(Calc.Random, MathHelper.TwoPi);
            this.RotationSpeed = Calc.Range(Calc.Random, -0.4f, 0.4f);
            this.Scale2 = Calc.Range(Calc.Random, 0.8f, 1.2f);
            this.Scale3 = Calc.Range(Calc.Random, 0.8f, 1.2f);
            this.Scale4 = Calc.Range(Calc.Random, 0.8f, 1.2f);
            // Banana 2 leans one way by 0.2 to 0.36 radians, banana 3 the other way by 0.21 to
            // 0.375, and banana 4 further past banana 3.
            this.Rotation2 = Calc.Range(Calc.Random, 0.25f, 0.3f) * this.Scale2;
            this.Rotation3 = Calc.Range(Calc.Random, -0.25f, -0.3f) / this.Scale3;
            this.Rotation4 = Calc.Range(Calc.Random, this.Rotation3 - 0.25f, this.Rotation3 - 0.3f) / this.Scale4;
        }

        public void Update()
        {
            this.Y += this.Speed * Engine.RawDeltaTime;
            this.Rotation += (1f - this.Scale * 0.2f) * Engine.RawDeltaTime;
        }
    }
}
