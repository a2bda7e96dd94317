using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace ContortHelper
{
    /// <summary>
    /// This entity is responsible for drawing lightning strikes in different ways.
    /// </summary>
    public class BetterLightningStrike : Entity
    {
        /// <summary>
        /// This allows you to create a <see cref="BetterLightningStrike"/>.
        /// </summary>
        /// <param name="position">This determines the position this lightning strike should appear at.</param>
        /// <param name="seed">This determines the seed that should be used for the randomness.</param>
        /// <param name="height">This determines the max height of the lightning strike.</param>
        /// <param name="delay">This determines the delay before this lightning strike is displayed on screen.</param>
        /// <param name="depth">This determines what depth this lightning strike should render at.</param>
        /// <param name="color">This determines the color of the lightning strike.</param>
        /// <param name="colorAlpha">This determines the alpha of the color of the lightning strike.</param>
        /// <param name="thicknessMultiplier">This determines the thickness multiplier of the lightning strike.</param>
        /// <param name="speed">This determines the delay between each flash of the lightning strike.</param>
        public BetterLightningStrike(Vector2 position, int seed, float height, float delay, int depth, Color color, float colorAlpha, float thicknessMultiplier, float speed)
            : base(position)
        {
            Depth = depth;
            // Seeding from the given seed makes the branch layout and every wiggle repeat for the
            // same seed.
            random = new Random(seed);
            this.height = height;
            this.color = color;
            this.colorAlpha = colorAlpha;
            this.thicknessMultiplier = thicknessMultiplier;
            this.speed = speed;
            // The coroutine waits out the delay, flashes the strike, then removes the entity.
            // Nothing happens before it runs.
            Add(new Coroutine(Routine(delay)));
        }

        /// <summary>
        /// This method is responsible for rendering this <see cref="BetterLightningStrike"/>.
        /// </summary>
        public override void Render()
        {
            base.Render();
            // strike stays null until Routine generates the nodes. on only becomes true after
            // that, so this guard also keeps Render from touching a null tree.
            if (on) strike.Render(Position, scale, color, colorAlpha, thicknessMultiplier);
        }

        /// <summary>
        /// This method is responsible for all of the stuff that needs waiting.
        /// </summary>
        /// <param name="delay">This determines the delay before this lightning strike is displayed on screen.</param>
        private IEnumerator Routine(float delay)
        {
            // A zero delay is not yielded, so the routine goes straight on to building the strike.
            if (delay != 0f) yield return delay;
            scale = 1f;
            // The first branch leans left (direction -1) with base thickness 10. The root sits at
            // (0, 0) relative to Position.
            GenerateStrikeNodes(-1, 10f);
            // Five flashes, each shorter and thinner than the last. The on-times are (1 - i/5) *
            // 0.1 seconds: 0.1, 0.08, 0.06, 0.04 and 0.02. The scale is 1.0, 0.8, 0.6, 0.4 and 0.2
            // while each one shows.
            for (int i = 0; i < 5; i++)
            {
                on = true;
                yield return (1f - (i / 5f)) * 0.1f;
                scale -= 0.2f;
                on = false;
                // Wiggling while hidden makes each flash show a slightly shifted shape.
                strike.Wiggle(random);
                // speed is the dark gap between flashes. Zero means the next flash follows without
                // a wait.
                if (speed != 0f) yield return speed;
            }

            // After the fifth flash the strike removes itself, so each instance draws once.
            RemoveSelf();
        }
        
        /// <summary>
        /// This method is responsible for recursively generating the nodes for the lightning strike.
        /// </summary>
        /// <param name="direction">This determines the direction of the lightning strike. It should be either -1 or 1.</param>
        /// <param name="size">This determines the size of the lightning strike.</param>
        /// <param name="parent">This determines the parent node this node is connected to.</param>
        private void GenerateStrikeNodes(int direction, float size, Node parent = null)
        {
            // The loop handles side branches. After the straight child chain finishes, a 10% roll
            // may add a split, and the loop continues from that split with the direction flipped.
            while (true)
            {
                // Only the first call has no parent. It creates the root and stores it as strike.
                if (parent == null) 
                    parent = strike = new Node(0f, 0f, size);
                // Y grows by 8 to 16 each step, so every chain ends once it reaches height. If
                // height is 0 or less, the root keeps no children.
                if (parent.Position.Y >= height) return;

                // The range -8 to 20 is multiplied by direction, so drift mostly follows direction
                // and sometimes goes back.
                float dX = direction * Calc.Range(random, -8f, 20f);
                float dY = Calc.Range(random, 8f, 16f);
                // Thickness tapers from the full size near the top to a quarter at height. For
                // example, with height 160, a new Y of 80 and size 10, the result is (0.25 + 0.5 *
                // 0.75) * 10 = 6.25. The unchanged size passes down, so the taper always starts
                // from the original size.
                float splitSize = (0.25f + (1f - ((parent.Position.Y + dY) / height)) * 0.75f) * size;
                Node child = new Node(parent.Position + new Vector2(dX, dY), splitSize);
                parent.Children.Add(child);

                // Adds another node
                GenerateStrikeNodes(direction, size, child);
                // Each node has a 10% chance of a side branch.
                if (!Calc.Chance(random, 0.1f)) return;
                // The split mirrors the horizontal offset and drops 1.5 times as far.
                Node split = new Node(parent.Position + new Vector2(-dX, dY * 1.5f), splitSize);
                parent.Children.Add(split);
                // The split branch drifts the opposite way from the chain it left.
                direction = -direction;
                parent = split;
            }
        }

        private bool on;
        private float scale; // This determines the size of the lightning strike as it fades
        private readonly Random random; // This allows the lightning strikes to all look different
        private readonly float height; // This determines the max height
        private Node strike; // This is where all the "randomness" starts
        private readonly Color color;
        private readonly float colorAlpha;
        private readonly float thicknessMultiplier;
        private readonly float speed;

        /// <summary>
        /// This determines a node that is ones that dictate how big and where the lightning strike should go.
        /// </summary>
        private class Node
        {
            /// <summary>
            /// Position is a mutable field so Wiggle can shift the node in place.
            /// </summary>
            public Vector2 Position;
            private readonly float size;
            public readonly List<Node> Children;

            /// <summary>
            /// This allows you to create a <see cref="Node"/>.
            /// </summary>
            /// <param name="position">This determines where this node should appear.</param>
            /// <param name="size">This determines how big the lightning strike is.</param>
            public Node(Vector2 position, float size)
            {
                Position = position;
                this.size = size;
                Children = new List<Node>();
            }

            /// <summary>
            /// This allows you to create a <see cref="Node"/>.
            /// </summary>
            /// <param name="x">This determines <see cref="Vector2.X"/> of where this node should appear.</param>
            /// <param name="y">This determines <see cref="Vector2.Y"/> of where this node should appear.</param>
            /// <param name="size">This determines how big the lightning strike is.</param>
            public Node(float x, float y, float size) : this(new Vector2(x, y), size) { }
            
            /// <summary>
            /// This method wiggles the position around a bit.
            /// </summary>
            /// <param name="random">This determines the <see cref="Random"/> to use for calculations.</param>
            public void Wiggle(Random random)
            {
                Position.X += Calc.Range(random, -2f, 2f);
                // The root sits at Y 0, so it never moves vertically and the strike stays anchored
                // at the top. It can still move sideways.
                if (Position.Y != 0f) Position.Y += Calc.Range(random, -1f, 1f);
                foreach (Node child in Children) child.Wiggle(random);
            }
            
            /// <summary>
            /// This method renders all the children of the <see cref="Node"/>.
            /// </summary>
            /// <param name="offset">This determines the offset to use to root the lightning strike.</param>
            /// <param name="scale">This determines the scale to use in the lightning strike.</param>
            /// <param name="color">This determines the color the lightning strike should be.</param>
            /// <param name="colorAlpha">This determines the alpha of the color of the lightning strike.</param>
            /// <param name="thicknessMultiplier">This determines the thickness multiplier of the lightning strike.</param>
            public void Render(Vector2 offset, float scale, Color color, float colorAlpha, float thicknessMultiplier)
            {
                // The fading scale from Routine shrinks every segment's thickness.
                float adjustedSize = size * scale;
                foreach (Node child in Children)
                {
                    // Each line end is pushed past the child by half the scaled thickness times
                    // thicknessMultiplier. The line width itself is adjustedSize without the
                    // multiplier.
                    Vector2 normalized = Calc.SafeNormalize(child.Position - Position);
                    Draw.Line(
                        offset + Position, 
                        offset + child.Position + normalized * adjustedSize * 0.5f * thicknessMultiplier, 
                        color * colorAlpha,
                        adjustedSize
                    );
                    // Children draw depth-first, so every segment of the tree renders from this
                    // one call.
                    child.Render(offset, scale, color, colorAlpha, thicknessMultiplier);
                }
            }
        }
    }
}
