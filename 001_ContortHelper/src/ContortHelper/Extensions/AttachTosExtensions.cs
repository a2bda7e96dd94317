/*
 * Maps an AttachTo choice to the entities in a scene's EntityList that match it. Each named choice
 * filters by one game type through EntitiesOfType and returns an array copied at call time. All
 * returns every entity that is not an instance of an excluded type. Any value not listed in the
 * switch yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Celeste;
using Monocle;

namespace ContortHelper {
    public static class AttachTos {
        /// <summary>
        /// notAllowed is read only for All. In that branch the result is a lazy Where query, so the
        /// list is read when the result is enumerated, not when this is called. IsInstanceOfType
        /// also matches subclasses, so excluding a base type excludes all of its subclasses.
        /// Several choices map to types with different names: Chaser to BadelineOldsite, TouchGate
        /// to SwitchGate, LockDoor to LockBlock, Oshiro to AngryOshiro, Spinner to
        /// CrystalStaticSpinner, Feather to FlyFeather and Boss to FinalBoss.
        /// </summary>
        public static IEnumerable<Entity> GetEntitiesFromAttachTo(this EntityList entities, AttachTo attachTo, IEnumerable<Type> notAllowed)
            => attachTo switch {
                AttachTo.All => entities.Where(e => !notAllowed.Any(t => t.IsInstanceOfType(e))),
                AttachTo.Player => EntitiesOfType<Player>(entities),
                AttachTo.Spikes => EntitiesOfType<Spikes>(entities),
                AttachTo.ZipMover => EntitiesOfType<ZipMover>(entities),
                AttachTo.Refill => EntitiesOfType<Refill>(entities),
                AttachTo.Strawberry => EntitiesOfType<Strawberry>(entities),
                AttachTo.DreamBlock => EntitiesOfType<DreamBlock>(entities),
                AttachTo.Chaser => EntitiesOfType<BadelineOldsite>(entities),
                AttachTo.TouchSwitch => EntitiesOfType<TouchSwitch>(entities),
                AttachTo.TouchGate => EntitiesOfType<SwitchGate>(entities),
                AttachTo.Key => EntitiesOfType<Key>(entities),
                AttachTo.LockDoor => EntitiesOfType<LockBlock>(entities),
                AttachTo.Oshiro => EntitiesOfType<AngryOshiro>(entities),
                AttachTo.Spinner => EntitiesOfType<CrystalStaticSpinner>(entities),
                AttachTo.Cloud => EntitiesOfType<Cloud>(entities),
                AttachTo.Booster => EntitiesOfType<Booster>(entities),
                AttachTo.MoveBlock => EntitiesOfType<MoveBlock>(entities),
                AttachTo.Snowball => EntitiesOfType<Snowball>(entities),
                AttachTo.Seeker => EntitiesOfType<Seeker>(entities),
                AttachTo.SwapBlock => EntitiesOfType<SwapBlock>(entities),
                AttachTo.TheoCrystal => EntitiesOfType<TheoCrystal>(entities),
                AttachTo.Torch => EntitiesOfType<Torch>(entities),
                AttachTo.CrushBlock => EntitiesOfType<CrushBlock>(entities),
                AttachTo.Feather => EntitiesOfType<FlyFeather>(entities),
                AttachTo.Boss => EntitiesOfType<FinalBoss>(entities),
                AttachTo.BounceBlock => EntitiesOfType<BounceBlock>(entities),
                AttachTo.Glider => EntitiesOfType<Glider>(entities),
                AttachTo.Puffer => EntitiesOfType<Puffer>(entities),
                _ => new List<Entity>(),
            };

        /// <summary>
        /// The is T test also matches subclasses of T. Unlike the All branch, ToArray copies the
        /// matches at once, so entities added to or removed from the list afterwards do not change
        /// the returned array.
        /// </summary>
        internal static Entity[] EntitiesOfType<T>(EntityList el) => el.Where(e => e is T).ToArray();
    }
}
