/*
 * A momentum modifier trigger that runs its base behaviour only when the player's speed passes a
 * comparison against a configured vector. The constructor reads the vector, the operator
 * (LessThanOrEqualTo when missing) and two axis flags. Routine finds a live player, tests the axes
 * and then calls the base Routine only if the test passed.
 */
using System;
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace ContortHelper
{
    [CustomEntity("ContortHelper/ConditionalMomentumModifierTrigger")]
    public class ConditionalMomentumModifierTrigger : MomentumModifierTrigger
    {
        private readonly Vector2 conditionalModifier;
        private readonly ConditionalOperations conditionalOperation;
        private readonly bool conditionalOnlyX;
        private readonly bool conditionalOnlyY;
        
        public ConditionalMomentumModifierTrigger(EntityData data, Vector2 offset, EntityID id) : base(data, offset, id)
        {
            conditionalModifier = EntityDatas.Vector2(data, "conditionalModifier", 0f, 0f, "X", "Y");
            conditionalOperation =
                data.Enum("conditionalOperation", ConditionalOperations.LessThanOrEqualTo);
            conditionalOnlyX = data.Bool("conditionalOnlyX");
            conditionalOnlyY = data.Bool("conditionalOnlyY");
        }

        public override void Routine()
        {
            Player player = Scene.Tracker.GetEntity<Player>();
            // Nothing happens without a player or while the player is dead.
            if (player == null || player.Dead) return;
            // The axes are combined with OR. X is tested unless conditionalOnlyY is set. Y is
            // tested only if X did not already pass and conditionalOnlyX is unset. For example,
            // GreaterThan with a modifier of (100, 0) and a speed of (50, 20) fails on X, passes
            // on Y and applies. If both flags are set, neither axis is tested and the trigger
            // never applies.
            bool use = false;
            switch (conditionalOperation)
            {
                case ConditionalOperations.LessThan:
                    if (!conditionalOnlyY && !use) use = player.Speed.X < conditionalModifier.X;
                    if (!conditionalOnlyX && !use) use = player.Speed.Y < conditionalModifier.Y;
                    break;
                case ConditionalOperations.LessThanOrEqualTo:
                    if (!conditionalOnlyY && !use) use = player.Speed.X <= conditionalModifier.X;
                    if (!conditionalOnlyX && !use) use = player.Speed.Y <= conditionalModifier.Y;
                    break;
                case ConditionalOperations.EqualTo:
                    if (!conditionalOnlyY && !use) use = player.Speed.X == conditionalModifier.X;
                    if (!conditionalOnlyX && !use) use = player.Speed.Y == conditionalModifier.Y;
                    break;
                case ConditionalOperations.GreaterThan:
                    if (!conditionalOnlyY && !use) use = player.Speed.X > conditionalModifier.X;
                    if (!conditionalOnlyX && !use) use = player.Speed.Y > conditionalModifier.Y;
                    break;
                case ConditionalOperations.GreaterThanOrEqualTo:
                    if (!conditionalOnlyY && !use) use = player.Speed.X >= conditionalModifier.X;
                    if (!conditionalOnlyX && !use) use = player.Speed.Y >= conditionalModifier.Y;
                    break;
                // An operator outside the five handled values throws instead of silently skipping.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (use) base.Routine();
        }
    }
}
