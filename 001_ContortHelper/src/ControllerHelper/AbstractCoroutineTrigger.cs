using System.Collections;
using System.Linq;
using Celeste;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;

namespace ContortHelper {
    public abstract class AbstractCoroutineTrigger : Trigger {
        private readonly EntityID id;
        private readonly string[] neededFlags;
        private readonly string[] flagsAfterInvoke;
        protected float Delay;
        private readonly bool occurOnEnter;
        private readonly bool oneUse;
        private readonly bool persistent;

        public abstract IEnumerator Routine();

        protected AbstractCoroutineTrigger(EntityData data, Vector2 offset, EntityID id)
            : base(data, offset) {
            this.id = id;

            neededFlags = data.EnumerableParse("neededFlags", new string[0]).ToArray();
            flagsAfterInvoke = data.EnumerableParse("flagsAfterInvoke", new string[0]).ToArray();

            Delay = data.Float("delay", 0f);
            occurOnEnter = data.Bool("occurOnEnter", true);
            oneUse = data.Bool("oneUse", false);
            persistent = data.Bool("persistent", false);
        }

        private IEnumerator Invoke() {
            if (Delay > 0f)
                yield return Delay;

            var session = ((Level)Scene).Session;
            if (neededFlags.Length > 0 && !neededFlags.All(session.Flags.Contains))
                yield break;

            yield return Routine();

            if (flagsAfterInvoke.Length > 0) {
                foreach (var flag in flagsAfterInvoke) session.Flags.Add(flag);
            }

            if (oneUse) {
                Logger.Log("ContortHelper", $"Removing one-use trigger {GetType().Name} using '{id.ID} + 10,000,000'");
                RemoveSelf();
            }

            if (oneUse && persistent) session.DoNotLoad.Add(new EntityID(id.Level, id.ID + 10000000));
        }

        public override void OnEnter(Player player) {
            base.OnEnter(player);
            if (!occurOnEnter)
                return;

            Add(new Coroutine(Invoke()));
        }

        public override void OnLeave(Player player) {
            base.OnLeave(player);
            if (occurOnEnter)
                return;

            Add(new Coroutine(Invoke()));
        }
    }
}
