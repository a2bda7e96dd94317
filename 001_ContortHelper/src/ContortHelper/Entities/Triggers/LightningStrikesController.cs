using System.Collections;
using System.Linq;
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace ContortHelper
{
    /// <summary>
    /// This entity is responsible for spawning in multiple lightning strikes at a time depending on the settings the properties.
    /// </summary>
    [CustomEntity("ContortHelper/LightningStrikesController")]
    public class LightningStrikesController : ControllerEntity
    {
        /// <summary>
        /// This allows you to create a <see cref="LightningStrikesController"/>.
        /// </summary>
        /// <param name="chanceOfPlayingAudio">This determines the chance of playing an audio from the <see cref="audioEvents"/>.</param>
        /// <param name="audioEvents">This contains the audio events that you can play.</param>
        /// <param name="shake">This determines the shake values that are using during the lightning strike.</param>
        /// <param name="amount">This determines the amount of lightning strikes to randomly generated.</param>
        /// <param name="depth">This determines the depth of the lightning strikes.</param>
        /// <param name="flashColors">This determines the colors to use for the <see cref="Level.Flash"/>.</param>
        /// <param name="flashColorAlpha">This determines the color alpha to use for the <see cref="Level.Flash"/>.</param>
        /// <param name="chanceOfUsingFlash">This determines the chance of using the <see cref="Level.Flash"/>.</param>
        /// <param name="chanceOfFlashOverPlayer">This determines the chance of flashing over the player during the <see cref="Level.Flash"/>.</param>
        /// <param name="secondsToTry">This determines the time in seconds to delay during <see cref="Routine"/>.</param>
        /// <param name="chanceOfOccuring">This determines the chance of the lightning effect happening during <see cref="Routine"/>.</param>
        /// <param name="lightningColors">This determines the colors to use for lightning.</param>
        /// <param name="lightningColorAlpha">This determines the color alpha to use for lightning.</param>
        /// <param name="lightningThickness">This determines the thickness to use for lightning.</param>
        /// <param name="lightningSpeed">This determines the speed of the lightning.</param>
        /// <param name="needed">This determines whether the effect should happen when effects are disabled.</param>
        public LightningStrikesController(
            float chanceOfPlayingAudio, string[] audioEvents, Vector2 shake, Vector2 amount, int depth,
            Color[] flashColors, Vector2 flashColorAlpha, float chanceOfUsingFlash,
            float chanceOfFlashOverPlayer, float secondsToTry, float chanceOfOccuring,
            Color[] lightningColors, Vector2 lightningColorAlpha, Vector2 lightningThickness,
            Vector2 lightningSpeed, bool needed
        )
        {
            this.chanceOfPlayingAudio = chanceOfPlayingAudio;
            this.audioEvents = audioEvents;
            this.shake = shake;
            this.amount = amount;
            // depth arrives from the data constructor with 10 already subtracted.
            this.depth = depth;
            this.flashColors = flashColors;
            this.flashColorAlpha = flashColorAlpha;
            this.chanceOfUsingFlash = chanceOfUsingFlash;
            this.chanceOfFlashOverPlayer = chanceOfFlashOverPlayer;
            this.secondsToTry = secondsToTry;
            this.chanceOfOccuring = chanceOfOccuring;
            this.lightningColors = lightningColors;
            this.lightningColorAlpha = lightningColorAlpha;
            this.lightningThickness = lightningThickness;
            this.lightningSpeed = lightningSpeed;
            this.needed = needed;
        }
        
        /// <summary>
        /// This allows you to create a <see cref="LightningStrikesController"/>.
        /// </summary>
        /// <param name="data">The <see cref="EntityData"/> to use for the properties.</param>
        /// <param name="offset">This determines the offset to the entity position.</param>
        public LightningStrikesController(EntityData data, Vector2 offset) : this(
            data.Float("chanceOfPlayingAudio", 1f),
            EntityDatas.EnumerableParse(data, "audioEvents").ToArray(),
            EntityDatas.Vector2(data, "shake", 0.25f, 0.35f),
            EntityDatas.Vector2(data, "amount", 3f, 6f),
            EntityDatas.Depth(data, "depth", -8500) - 10,
            EntityDatas.Colors(data, "flashColors", new[] { Color.White }).ToArray(),
            EntityDatas.Vector2(data, "flashColorAlpha", 1f, 1f),
            data.Float("chanceOfUsingFlash", 1f),
            data.Float("chanceOfFlashOverPlayer", 0.1f),
            data.Float("secondsToTry", 3f),
            data.Float("chanceOfOccuring", 0.5f),
            EntityDatas.Colors(data, "lightningColors", new[] { Color.White }).ToArray(),
            EntityDatas.Vector2(data, "lightningColorAlpha", 1f, 1f),
            EntityDatas.Vector2(data, "lightningThickness", 1f, 1f),
            EntityDatas.Vector2(data, "lightningSpeed", 1f, 1f),
            data.Bool("needed")
        ) {}

        /// <summary>
        /// This method is responsible for adding the <see cref="Routine"/> <see cref="Coroutine"/> when the entity is added into the scene.
        /// </summary>
        /// <param name="scene">The <see cref="Scene"/> this entity is being added into.</param>
        public override void Added(Scene scene)
        {
            base.Added(scene);
            // The routine takes the scene as a Level, so this entity must be added to a Level.
            Add(new Coroutine(Routine((Level) scene)));
        }
        
        /// <summary>
        /// This method spawns in the lightning strikes randomly around the room.
        /// </summary>
        /// <param name="level">The <see cref="Level"/> to spawn the lightning strikes in.</param>
        private IEnumerator Routine(Level level)
        {
            // Runs for as long as the entity exists. Each pass is one attempt.
            while (true)
            {
                // This part waits for the required settings
                while (!ContortSettings.CanContinue(ContortModule.Settings.LightningEffects, needed)) yield return null;
                // Every attempt waits secondsToTry, including ones whose chance roll fails. The
                // average gap between strikes is secondsToTry / chanceOfOccuring, so 3 / 0.5 = 6
                // seconds with the defaults.
                yield return secondsToTry;
                // A failed roll goes back to the settings check before the next wait.
                if (!Calc.Chance(Calc.Random, chanceOfOccuring)) continue;

                // An empty audio list skips the roll, since Choose needs at least one entry.
                if (audioEvents.Length != 0 && Calc.Chance(Calc.Random, chanceOfPlayingAudio))
                    Audio.Play(Calc.Choose(Calc.Random, audioEvents));
                // Shake strength is rolled between shake.X and shake.Y. In the flash below, the
                // second argument is true unless the over-player roll succeeds. With the default
                // 0.1, the player is drawn above the flash nine times in ten.
                level.Shake(Calc.Range(Calc.Random, shake.X, shake.Y));
                
                // This part sets the flash for the level
                if (Calc.Chance(Calc.Random, chanceOfUsingFlash))
                    level.Flash(Calc.Choose(Calc.Random, flashColors) *
                                Calc.Range(Calc.Random, flashColorAlpha.X, flashColorAlpha.Y),
                            !Calc.Chance(Calc.Random, chanceOfFlashOverPlayer));

                // This part spawns in all the lightning strikes
                int count = (int) Calc.Range(Calc.Random, amount.X, amount.Y);
                // Truncating a roll between 3 and 6 gives 3 to 5 strikes with the defaults. Each
                // strike rolls its own position, color, alpha, thickness and speed.
                for (int i = 0; i < count; i++) LightningStrikeTrigger.SpawnLightningStrike(
                    level,
                    LightningStrikeTrigger.RandomVisibleStrikePosition(level),
                    depth,
                    Calc.Choose(Calc.Random, lightningColors),
                    Calc.Range(Calc.Random, lightningColorAlpha.X, lightningColorAlpha.Y),
                    Calc.Range(Calc.Random, lightningThickness.X, lightningThickness.Y),
                    Calc.Range(Calc.Random, lightningSpeed.X, lightningSpeed.Y)
                );
            }
            // ReSharper disable once IteratorNeverReturns
        }
        
        // These are the properties that are being used
        private readonly float chanceOfPlayingAudio;
        private readonly string[] audioEvents;
        private readonly Vector2 shake;
        private readonly Vector2 amount;
        private readonly int depth;
        private readonly Color[] flashColors;
        private readonly Vector2 flashColorAlpha;
        private readonly float chanceOfUsingFlash;
        private readonly float chanceOfFlashOverPlayer;
        private readonly float secondsToTry;
        private readonly float chanceOfOccuring;
        private readonly Color[] lightningColors;
        private readonly Vector2 lightningColorAlpha;
        private readonly Vector2 lightningThickness;
        private readonly Vector2 lightningSpeed;
        private readonly bool needed;
    }
}
