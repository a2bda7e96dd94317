/*
 * Spawns displacement bursts inside its hitbox, batch by batch. Each Update that finds no batch
 * running starts amountPerUpdate coroutines, as long as CustomEffects is on or the zone is needed.
 * Each coroutine marks the zone active, adds one burst at a random point of the zone with a random
 * texture, waits a random delay and then clears the flag, which lets the next batch start.
 */
using System.Collections;
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;

namespace ContortHelper {
    /// <summary>
    /// Like <see cref="ConfettiSpawnZone"/>, but each spawn is a displacement burst at a random point of the zone.
    /// </summary>
    public class BurstZone : Entity, IBurst {
        private readonly MTexture[] textures;
        private readonly Vector2 burstDuration;
        private readonly Vector2 coroutineDuration;
        private readonly Vector2 radiusFrom;
        private readonly Vector2 radiusTo;
        private readonly Vector2 alpha;
        private readonly Ease.Easer alphaEaser;
        private readonly Ease.Easer radiusEaser;
        private readonly int amountPerUpdate;
        private readonly bool needed;
        private bool active;

        public BurstZone(Vector2 position, MTexture[] textures, float width, float height, Vector2 burstDuration, Vector2 coroutineDuration, Vector2 radiusFrom, Vector2 radiusTo, Vector2 alpha, Ease.Easer alphaEaser, Ease.Easer radiusEaser, int amountPerUpdate, bool needed) : base(position) {
            Collider = new Hitbox(width, height);
            this.textures = textures;
            this.burstDuration = burstDuration;
            this.coroutineDuration = coroutineDuration;
            this.radiusFrom = radiusFrom;
            this.radiusTo = radiusTo;
            this.alpha = alpha;
            this.alphaEaser = alphaEaser;
            this.radiusEaser = radiusEaser;
            this.amountPerUpdate = amountPerUpdate;
            this.needed = needed;
        }

        /// <summary>
        /// The active flag is shared by every routine of a batch, so whichever routine ends first
        /// clears it.
        /// </summary>
        public IEnumerator Routine() {
            active = true;
            // Picks a point anywhere in the hitbox: Position plus a random offset of up to Width
            // across and Height down.
            Vector2 position = Position + new Vector2(Calc.Range(Calc.Random, 0, Width), Calc.Range(Calc.Random, 0, Height));
            ((Level) Scene).Displacement.AddBurst(position, Vectors.Range(burstDuration), Vectors.Range(radiusFrom),
                Vectors.Range(radiusTo), Vectors.Range(alpha), alphaEaser, radiusEaser).Texture = Calc.Choose(Calc.Random, textures);
            // Each Vector2 range gives a value between its X and Y; with coroutineDuration (0.5,
            // 1) the batch lasts 0.5 to 1 second.
            float delay = Vectors.Range(coroutineDuration);
            // With no positive delay the routine never yields, so the flag is cleared at once and
            // a new batch can start on the next Update.
            if (delay > 0)
                yield return delay;
            active = false;
        }

        public override void Update() {
            base.Update();
            // If a batch is running, or the effect is turned off and not needed, nothing new is
            // spawned.
            if (active || !ContortSettings.CanContinue(ContortModule.Settings.CustomEffects, needed))
                return;
            for (int i = 0; i < amountPerUpdate; i++)
                Add(new Coroutine(Routine()));
        }
    }
}
