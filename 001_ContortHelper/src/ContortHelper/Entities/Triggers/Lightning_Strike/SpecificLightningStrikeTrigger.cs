/*
 * A trigger that shakes the level, optionally plays a sound and flashes the screen, and spawns a
 * fixed number of lightning strikes at randomly chosen nodes. It does this when its Routine runs
 * and the lightning effects setting allows it. All settings are read once in the constructor. The
 * strikes themselves are created through LightningStrikeTrigger.SpawnLightningStrike.
 */
using System;
using System.Linq;
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace ContortHelper
{
    [CustomEntity("ContortHelper/SpecificLightningStrikeTrigger")]
    public class SpecificLightningStrikeTrigger : AbstractTrigger
    {
        public SpecificLightningStrikeTrigger(EntityData data, Vector2 offset, EntityID id) : base(data, offset, id)
        {
            // Nodes are shifted by the room offset, and each strike picks one of them
            // independently, so one node can be hit more than once.
            nodes = data.NodesOffset(offset);
            audioEvent = data.Attr("audioEvent");
            shake = data.Float("shake", 0.3f);
            amount = data.Int("amount", 1);
            // Taking 10 from the configured depth draws the strikes in front of entities at that
            // depth, since lower Monocle depths render later.
            depth = EntityDatas.Depth(data, "depth", -8500) - 10;
            flashColor = EntityDatas.Color(data, "flashColor", Color.White);
            flashColorAlpha = data.Float("flashColorAlpha", 1f);
            useFlash = data.Bool("useFlash", true);
            flashOverPlayer = data.Bool("flashOverPlayer");
            lightningColors = EntityDatas.Colors(data, "lightningColors", null).ToArray();
            lightningColorAlpha = data.Float("lightningColorAlpha", 1f);
            lightningThickness = data.Float("lightningThickness", 1f);
            lightningSpeed = data.Float("lightningSpeed", 0.1f);
            needed = data.Bool("needed");
        }

        /// <summary>
        /// This method is responsible for shaking the screen and spawning in multiple lightning strikes.
        /// </summary>
        public override void Routine()
        {
            // When CanContinue returns false for the LightningEffects setting and the needed flag,
            // the trigger does nothing, including no shake or sound.
            if (!ContortSettings.CanContinue(ContortModule.Settings.LightningEffects, needed)) return;
            Level level = Scene as Level;
            Camera camera = level.Camera;
            level.Shake(shake);
            if (!string.IsNullOrWhiteSpace(audioEvent)) Audio.Play(audioEvent);
            // The second argument of Flash is inverted from flashOverPlayer. With the default of
            // false, the player is drawn over the flash.
            if (useFlash) level.Flash(flashColor * flashColorAlpha, !flashOverPlayer);
            // An amount of zero or less spawns no strikes. Node and colour are chosen again for
            // each strike, while alpha, thickness and speed are the same for all of them.
            for (int i = 0; i < amount; i++) LightningStrikeTrigger.SpawnLightningStrike(
                level,
                Calc.Choose(Calc.Random, nodes),
                depth,
                Calc.Choose(Calc.Random, lightningColors),
                lightningColorAlpha,
                lightningThickness,
                lightningSpeed
            );
        }

        // These are the properties that are used
        private readonly Vector2[] nodes;
        private readonly string audioEvent;
        private readonly float shake;
        private readonly int amount;
        private readonly int depth;
        private readonly Color flashColor;
        private readonly float flashColorAlpha;
        private readonly bool useFlash;
        private readonly bool flashOverPlayer;
        private readonly Color[] lightningColors;
        private readonly float lightningColorAlpha;
        private readonly float lightningThickness;
        private readonly float lightningSpeed;
        private readonly bool needed;
    }
}
