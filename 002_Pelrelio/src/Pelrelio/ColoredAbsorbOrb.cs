/*
 * Creates an AbsorbOrb that keeps a chosen color and has 0.3 less consumeDelay, by reading and
 * writing the base class's private sprite and consumeDelay fields through reflection.
 */
using Microsoft.Xna.Framework;

namespace Celeste.Mod.Pelrelio
{
    class ColoredAbsorbOrb : AbsorbOrb
    {
        /// <summary>
        /// Looked up by name once. GetField returns null when no such private instance field
        /// exists, and the constructor would then throw.
        /// </summary>
        private static readonly System.Reflection.FieldInfo orbSprite = typeof(AbsorbOrb).GetField("sprite", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        private static readonly System.Reflection.FieldInfo consumeDelay = typeof(AbsorbOrb).GetField("consumeDelay", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        Color orbColor = Color.Transparent;
        public ColoredAbsorbOrb(Vector2 position, Color color, Monocle.Entity into = null, Vector2? absorbTarget = null) : base(position, into, absorbTarget)
        {
            orbColor = color;
            ((Monocle.Image)orbSprite.GetValue(this)).Color = color;
            // i didn't use inheritance to change orb delay because it's done in constructor and i can't really pass it in

            consumeDelay.SetValue(this, (float)consumeDelay.GetValue(this) - 0.3f);
        }
        public override void Update()
        {
            base.Update();
            // Keeps only the alpha the base update left on the sprite and resets the color to
            // orbColor every frame.
            Monocle.Image sprite = ((Monocle.Image)orbSprite.GetValue(this));
            byte alpha = sprite.Color.A;
            sprite.Color = orbColor;
            sprite.Color.A = alpha;
        }
    }
}
