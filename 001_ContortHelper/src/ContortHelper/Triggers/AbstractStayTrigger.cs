/*
 * Base for triggers whose effect runs each frame the player is inside, through the OnStay that
 * subclasses must supply. On leaving, a one-use trigger removes itself, and one that is also
 * persistent records a shifted EntityID in the session's DoNotLoad.
 */
using Celeste;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;

namespace ContortHelper {
    public abstract class AbstractStayTrigger : Trigger {
        /// <summary>
        /// Source of the level name and numeric ID for the DoNotLoad entry, which is shifted by
        /// 10,000,000.
        /// </summary>
        private readonly EntityID id;

        private readonly bool oneUse;
        
        private readonly bool persistent;

        protected AbstractStayTrigger(
            EntityData data,
            Vector2 offset,
            EntityID id) : base(data, offset) {
            this.id = id;
            this.oneUse = data.Bool("oneUse");
            this.persistent = data.Bool("persistent");
        }

        /// <summary>
        /// A general override-able method on what to do in OnStay().
        /// </summary>
        public abstract override void OnStay(Player player);
        
        /// <inheritdoc />
        public override void OnLeave(Player player) {
            base.OnLeave(player);
            if (this.oneUse) {
                Logger.Log("ContortHelper", $"Removing one-use trigger '{GetType().Name}' using '{id.ID} + 10,000,000'");
                this.RemoveSelf();
            }
            
            // persistent takes effect only together with oneUse; oneUse without persistent only
            // removes the trigger.
            if (!this.oneUse || !this.persistent) return;
            Logger.Log("ContortHelper", $"Adding trigger '{GetType().Name}' using '{id.ID} + 10,000,000' to DoNotLoad");
            ((Level) this.Scene).Session.DoNotLoad.Add(new EntityID(id.Level, id.ID + 10000000));
        }
    }
}
