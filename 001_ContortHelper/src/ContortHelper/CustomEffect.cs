/*
 * Wraps a shader Effect with flags saying whether it flashes or shakes, and applies it in place to
 * a render target unless settings forbid it.
 */
using Celeste;
using ContortHelper;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;


namespace ContortHelper {
    public class CustomEffect {
        public readonly Effect Effect;

        public readonly bool Epileptic;
        public readonly bool Shaky;
        public readonly bool AlwaysActive;

        public CustomEffect(Effect effect, bool epileptic = true, bool shaky = true, bool alwaysActive = false) {
            Effect = effect;
            Epileptic = epileptic;
            Shaky = shaky;
            AlwaysActive = alwaysActive;
        }

        /// <summary>
        /// Draws the source through the shader into TempA, then copies TempA back unshaded, so the
        /// result lands in source without drawing a target onto itself.
        /// </summary>
        public virtual void Apply(VirtualRenderTarget source) {
            if (SettingsDontAllowRender()) return;
            Engine.Instance.GraphicsDevice.SetRenderTarget(GameplayBuffers.TempA);
            Engine.Instance.GraphicsDevice.Clear(Color.Transparent);
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, Effect);
            Draw.SpriteBatch.Draw(source, Vector2.Zero, Color.White);
            Draw.SpriteBatch.End();
            Engine.Instance.GraphicsDevice.SetRenderTarget(source);
            Engine.Instance.GraphicsDevice.Clear(Color.Transparent);
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            Draw.SpriteBatch.Draw(GameplayBuffers.TempA, Vector2.Zero, Color.White);
            Draw.SpriteBatch.End();
        }

        /// <summary>
        /// Blocks rendering when ContortSettings.CanContinue rejects the effect for the mod's
        /// CustomEffects setting, when a flashing effect meets the game's flash setting, or when a
        /// shaking one meets the screen-shake setting.
        /// </summary>
        public bool SettingsDontAllowRender() {
            return !ContortSettings.CanContinue(ContortModule.Settings.CustomEffects, Epileptic, Shaky) ||
                   Epileptic && Settings.Instance.DisableFlashes || Shaky && Settings.Instance.DisableScreenShake;
        }
    }
}
