/*
 * Sets the live player's speed from a modifier vector read as momentumModifierX and
 * momentumModifierY. It adds, subtracts, multiplies or divides component by component, or replaces
 * the speed outright. The onlyX and onlyY flags keep either axis unchanged. ModifyMomentum is
 * static, so other code can call it with values of its own.
 */
using System;
using Celeste;
using Microsoft.Xna.Framework;

namespace ContortHelper {
    /// <summary>
    /// Changes the player's <see cref="Player.Speed"/> by <c>momentumModifier</c> with <c>momentumOperation</c>.
    /// </summary>
    public class MomentumModifierTrigger : AbstractTrigger {
        private readonly Vector2 momentumModifier;
        private readonly ArithmeticOperations momentumOperation;
        private readonly bool momentumOnlyX;
        private readonly bool momentumOnlyY;

        public MomentumModifierTrigger(EntityData data, Vector2 offset, EntityID id) : base(data, offset, id) {
            momentumModifier = EntityDatas.Vector2(data, "momentumModifier", 0, 0, "X", "Y", false);
            momentumOperation = data.Enum("momentumOperation", ArithmeticOperations.Addition);
            momentumOnlyX = data.Bool("momentumOnlyX");
            momentumOnlyY = data.Bool("momentumOnlyY");
        }

        public override void Routine() {
            Player player = Scene.Tracker.GetEntity<Player>();
            // A dead or absent player is left alone.
            if (player != null && !player.Dead)
                ModifyMomentum(player, momentumModifier, momentumOperation, momentumOnlyX, momentumOnlyY);
        }

        /// <summary>
        /// Applies <paramref name="operation"/> with <paramref name="modifier"/> to the player's speed: X unless <paramref name="onlyY"/>, Y unless <paramref name="onlyX"/>.
        /// </summary>
        public static void ModifyMomentum(Player player, Vector2 modifier, ArithmeticOperations operation, bool onlyX, bool onlyY) {
            // Every operation works per component; speed (90, -105) multiplied by (2, 1) gives
            // (180, -105). Set ignores the current speed.
            Vector2 speed = operation switch {
                ArithmeticOperations.Addition => player.Speed + modifier,
                ArithmeticOperations.Subtraction => player.Speed - modifier,
                ArithmeticOperations.Multiplication => player.Speed * modifier,
                ArithmeticOperations.Division => player.Speed / modifier,
                ArithmeticOperations.Set => modifier,
                _ => throw new ArgumentOutOfRangeException(nameof(operation)),
            };
            // onlyX keeps Y unchanged, and onlyY keeps X unchanged; with both set, neither axis
            // changes.
            if (!onlyY)
                player.Speed.X = speed.X;
            if (!onlyX)
                player.Speed.Y = speed.Y;
        }
    }
}
