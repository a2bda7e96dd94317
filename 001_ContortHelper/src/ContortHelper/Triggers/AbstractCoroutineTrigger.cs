using System.Collections;
using System.Linq;
using Celeste;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;

namespace ContortHelper {
    /// <summary>
    /// Literally just <see cref="Trigger"/>, but with the main routine quickly made with <see cref="Coroutine"/>.
    /// </summary>
    public abstract class AbstractCoroutineTrigger : Trigger {
        /// <summary>
        /// The <see cref="EntityID"/> for
        /// <see cref="OneUse"/> or
        /// <see cref="persistent"/>.
        /// </summary>
        private readonly EntityID id;
        
        /// <summary>
        /// The flags that are needed to invoke this.
        /// </summary>
        private readonly string[] neededFlags;
        
        /// <summary>
        /// The flags that are added after invoking this.
        /// </summary>
        private readonly string[] flagsAfterInvoke;
        
        /// <summary>
        /// The amount of time (im seconds) after being triggered that this actually gets invoked.
        /// </summary>
        protected float Delay;
        
        /// <summary>
        /// Whether to invoke upon entry or leave of the bounds.
        /// </summary>
        private readonly bool occurOnEnter;
        
        /// <summary>
        /// Whether to use one-use or not.
        /// </summary>
        protected readonly bool OneUse;
        
        /// <summary>
        /// Whether to add to <see cref="Session.DoNotLoad"/> if <see cref="OneUse"/> is <c>true</c>.
        /// This does not work with <see cref="StaticMover"/>s which are static EntityIDs for linked levels, so those trigger is UNPYRNETIABABLABBBAALBABLALB!
        /// </summary>
        private readonly bool persistent;

        /// <summary>
        /// The main method for handling what the trigger does.
        /// </summary>
        /// <returns>An <see cref="IEnumerator"/> in order to yield within the task.</returns>
        public abstract IEnumerator Routine();

        /// <summary>
        /// The constructor.
        /// Meant to speed up time on making a specific type of trigger when using this.
        /// </summary>
        /// <param name="data">The extra EntityData thrown in for a trigger.</param>
        /// <param name="offset">A Vector2 offset the position specified in the XML file.</param>
        /// <param name="id">The ID that's used by Ahorn to specify what EntityData to use for a given entity.</param>
        protected AbstractCoroutineTrigger(
            EntityData data, 
            Vector2 offset,
            EntityID id) : base(data, offset) {
            // Missing flag lists default to empty arrays, so both lists are never null; delay
            // defaults to 0 and occurOnEnter to true.
            this.id = id;
            this.neededFlags = EntityDatas.EnumerableParse(data, "neededFlags", new string[] { }).ToArray();
            this.flagsAfterInvoke = EntityDatas.EnumerableParse(data, "flagsAfterInvoke", new string[]{}).ToArray();
            this.Delay = data.Float("delay", 0.0f);
            this.occurOnEnter = data.Bool("occurOnEnter", true);
            this.OneUse = data.Bool("oneUse");
            this.persistent = data.Bool("persistent");
        }

        /// <summary>
        /// A general override-able method on what to do when the Coroutine is called in OnEnter().
        /// </summary>
        /// <returns>An <see cref="IEnumerator"/> in order to yield within the task.</returns>
        public IEnumerator Invoke() {
            // Yielding a float makes the Coroutine wait that many seconds; a zero or negative
            // delay skips the wait.
            if(this.Delay > 0.0f) yield return this.Delay;
            
            Session session = ((Level) this.Scene).Session;

            // An empty list sets no condition. Otherwise every flag must be set, or the run ends
            // here with no flags added and a one-use trigger left in place.
            if (this.neededFlags.Length > 0 && !this.neededFlags.All(session.Flags.Contains))
                yield break;
            
            // The Coroutine runs the yielded enumerator to its end before going on, so the flags
            // below are set only after Routine finishes.
            yield return this.Routine();
            
            if(this.flagsAfterInvoke.Length > 0)
                foreach(var flag in this.flagsAfterInvoke)
                    session.Flags.Add(flag);
            
            if (this.OneUse) {
                Logger.Log("ContortHelper", $"Removing one-use trigger {GetType().Name} using '{id.ID} + 10,000,000'");
                this.RemoveSelf();
            }
            
            // Only a trigger that is both one-use and persistent is kept from loading again. The
            // key is the ID plus 10,000,000, e.g. ID 42 becomes 10000042; the other abstract
            // triggers use the same offset.
            if (!this.OneUse || !this.persistent) yield break;
            Logger.Log("ContortHelper", $"Adding trigger {GetType().Name} using '{id.ID} + 10,000,000' to DoNotLoad");
            session.DoNotLoad.Add(new EntityID(id.Level, id.ID + 10000000));
        }

        /// <inheritdoc />
        public override void OnEnter(Player player) {
            base.OnEnter(player);
            // Each entry adds a separate Coroutine, so entering again before a run ends starts a
            // second run.
            if (this.occurOnEnter) base.Add(new Coroutine(this.Invoke()));
        }

        /// <inheritdoc />
        public override void OnLeave(Player player) {
            base.OnLeave(player);
            if (!this.occurOnEnter) base.Add(new Coroutine(this.Invoke()));
        }
    }
}
