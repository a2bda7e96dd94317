// Pelrelio's movement and effects (boost caps and pads, wallbounce, springs, fixed speed, rain, wipes, absorb orbs), each played from a small map through the loaded module, and the rules they rest on.
using System;
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod.Pelrelio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;
using Xunit;

namespace Tests {
    /// <summary>
    /// Each test opens its own room with Host.PlayRoom, which replaces the running scene, so no
    /// test depends on the level another left behind; the assembly-wide setting in Host turns off
    /// parallel runs, which these shared statics need.
    /// </summary>
    public class PelrelioMovementAndEffectsTests {
        /// <summary>
        /// The trigger spans x 0 to 100 over the whole room height, so the player spawning at (40,
        /// 160) starts inside it; the boost cap theory swaps the caps by plain text replacement,
        /// which works because "350" and "200" each appear only once in this string.
        /// </summary>
        private const string CapTrigger = "<pelrelio.boostcaptrigger id=\"1\" x=\"0\" y=\"0\" width=\"100\" height=\"184\" horizontalCap=\"350\" verticalCap=\"200\"/>";

        /// <summary>
        /// Setting this solid's Speed is how the tests give the player a lift speed to carry into a
        /// jump.
        /// </summary>
        private static Solid Floor => Host.Level.Entities.OfType<SolidTiles>().First();

        /// <summary>Steps until the condition holds (at most the given frames), holding the keys.</summary>
        private static bool StepUntil(Func<bool> done, int frames, params Keys[] held) {
            // The condition is checked before each step, so if it already holds no frame runs; the
            // final check lets a condition met on the last allowed frame still count.
            for (int i = 0; i < frames && !done(); i++) Host.Step(1, held);
            return done();
        }

        /// <summary>
        /// Reads a non-public instance field by name from the object's runtime type, letting tests
        /// look at state the type does not expose.
        /// </summary>
        private static T Private<T>(object owner, string field) =>
            (T) owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        // ---- boost cap ----

        [Theory]
        [InlineData(350f, 200f, 400f, -300f, 350f, -305f)]
        [InlineData(50f, 20f, 150f, -100f, 50f, -125f)]
        public void BoostCapKeepsLiftBeyondVanillaUpToTheTriggersCaps(float xCap, float yCap, float liftX, float liftY, float x, float y) {
            // The first row's lift of (400, -300) is cut to 350 and -200; the jump's own -105
            // added to -200 gives the expected -305.
            Host.PlayRoom("", CapTrigger.Replace("350", xCap.ToString()).Replace("200", yCap.ToString()));
            // Two frames let the player settle on the floor inside the trigger before the floor
            // starts moving.
            Host.Step(2);
            Floor.Speed = new Vector2(liftX, liftY);
            // The player must ride the moving floor for a couple of frames to pick up its lift
            // speed before jumping.
            Host.Step(2);
            Host.Step(1, Keys.C);
            Assert.Equal(new Vector2(x, y), Host.Player.Speed);
        }

        [Fact]
        public void BoostCapsResetOnLeavingAndOnSaveAndQuitInside() {
            Host.PlayRoom("", CapTrigger);
            Host.Step(2);
            // Entering the trigger has copied its horizontal cap into the module's session.
            Assert.Equal(350f, PelrelioModule.Session.xCap);
            // Walking right past x 110 takes the player out of the trigger, which ends at x 100.
            Assert.True(StepUntil(() => Host.Player.X > 110f, 120, Keys.Right));
            Floor.Speed = new Vector2(400f, 0f);
            Host.Step(6);
            Host.Step(1, Keys.C);
            // Outside the trigger the lift is capped at 250 again, not the trigger's 350.
            Assert.Equal(250f, Host.Player.Speed.X);

            Host.PlayRoom("", CapTrigger);
            Host.Step(2);
            // Saving and quitting while still inside must put the session caps back to 250 and
            // -130 rather than leave the trigger's values.
            Host.Level.Exit(LevelExit.Mode.SaveAndQuit);
            Assert.Equal((250f, -130f), (PelrelioModule.Session.xCap, PelrelioModule.Session.yCap));
        }

        // ---- boost pad ----

        [Theory]
        [InlineData(0, 300f, 0f)]
        [InlineData(1, -300f, 0f)]
        [InlineData(2, 0f, -300f)]
        [InlineData(3, 0f, 300f)]
        public void BoostPadLendsItsSpeedToThePlayerOnIt(int direction, float x, float y) {
            // The pad spans x 32 to 48 on the floor, right under the spawn at x 40; the data rows
            // pair directions 0 to 3 with right, left, up and down.
            Host.PlayRoom($"<pelrelio.boostpad id=\"5\" x=\"32\" y=\"160\" width=\"16\" height=\"8\" direction=\"{direction}\" speed=\"300\"/>");
            Host.Step(2);
            Assert.Equal(new Vector2(x, y), Host.Player.LiftSpeed);
        }

        // ---- dejank wallbounce ----

        private const string Dejank = "<pelrelio.dejankwallbounce id=\"2\" x=\"0\" y=\"0\" width=\"100\" height=\"184\" amount=\"1\"/>";

        [Theory]
        [InlineData(true, "jump_superwall", -170f)]
        [InlineData(false, "jump_wall_left", -130f)]
        public void AnUpDashBesideAWallWallbouncesLateOnlyInsideDejankWallbounce(bool inside, string sound, float speedX) {
            // The wall fills x 44 to 60 from the ceiling down to the floor, just right of the
            // spawn, so an upward dash runs beside it.
            Host.PlayRoom("<solid id=\"3\" x=\"44\" y=\"0\" width=\"16\" height=\"160\"/>", inside ? Dejank : "");
            Host.Step(2);
            // X is held with Up to dash upward; the following 20 idle frames leave the player
            // airborne beside the wall before the jump.
            Host.Step(4, Keys.Up, Keys.X);
            Host.Step(20);
            Assert.False(Host.Player.OnGround());
            // The sound is checked in what the host prints while the jump frame runs, since the
            // played audio event shows up in that text.
            string output = Host.Output(() => Host.Step(1, Keys.C));
            Assert.Contains($"audio: event:/char/madeline/{sound}", output);
            Assert.Equal(speedX, Host.Player.Speed.X);
        }

        [Fact]
        public void DejankWallbounceKeepsUpwardSpeedOnACeilingBump() {
            // This solid's underside is at y 138, a few pixels above the standing player, so an
            // upward dash hits it at once.
            Host.PlayRoom("<solid id=\"3\" x=\"0\" y=\"130\" width=\"100\" height=\"8\"/>", Dejank);
            Host.Step(2);
            Host.Step(6, Keys.Up, Keys.X);
            // A Top of 138 shows the player pressed against the ceiling's underside, yet the
            // upward speed is not cleared.
            Assert.Equal(138f, Host.Player.Top);
            Assert.True(Host.Player.Speed.Y < 0f);
        }

        // ---- fixed launch spring ----

        [Theory]
        [InlineData("", 100, 160, 0, Keys.Right, 100f, 136f)]
        [InlineData("left", 8, 152, 10, Keys.Left, 28f, 134f)]
        [InlineData("right", 72, 152, -10, Keys.Right, 52f, 134f)]
        public void FixedLaunchSpringLaunchesThePlayerFromItsOffset(string side, int x, int y, int offsetX, Keys walk, float toX, float toY) {
            // An empty side gives the upright spring; "left" and "right" pick the wall variants,
            // and the walk key carries the player onto each.
            Host.PlayRoom($"<pelrelio.fixedlaunchspring{side} id=\"4\" x=\"{x}\" y=\"{y}\" launchOffsetX=\"{offsetX}\" launchOffsetY=\"-20\"/>");
            // The position is checked on the first frame the player rises at 140 or faster, the
            // frame of the launch.
            Assert.True(StepUntil(() => Host.Player.Speed.Y <= -140f, 90, walk));
            Assert.Equal(new Vector2(toX, toY), Host.Player.Position);
        }

        [Fact]
        public void FixedLaunchSpringLaunchesHoldablesAndPuffersFromItsOffset() {
            // The crystal sits above the first spring and the eyebomb, which the game adds as a
            // Puffer, above the second, so both fall or rest onto their springs.
            Host.PlayRoom("<theoCrystal id=\"6\" x=\"104\" y=\"140\"/><eyebomb id=\"7\" x=\"204\" y=\"150\"/>" +
                          "<pelrelio.fixedlaunchspring id=\"4\" x=\"100\" y=\"160\" launchOffsetY=\"-20\"/>" +
                          "<pelrelio.fixedlaunchspring id=\"8\" x=\"200\" y=\"160\" launchOffsetY=\"-20\"/>");
            TheoCrystal theo = Host.Level.Entities.OfType<TheoCrystal>().First();
            Puffer puffer = Host.Level.Entities.OfType<Puffer>().First();
            Host.Step(1);
            // After a single frame the puffer has already been placed at its launch point and
            // given its upward speed.
            Assert.Equal((new Vector2(200f, 130f), -224f), (puffer.Position, puffer.Speed.Y));
            // The crystal needs some frames to fall onto its spring, so the launch is taken as the
            // first frame it moves upward.
            Assert.True(StepUntil(() => theo.Speed.Y < 0f, 60));
            Assert.Equal(new Vector2(100f, 135f), theo.Position);
        }

        [Fact]
        public void FixedLaunchSpringLeavesThePlayerWhenPlayerCannotUseItAndTakesItsSpriteDirectory() {
            // With playerCanUse off, walking right across the spring at x 80 must leave the player
            // on the ground; the sprite path is the given directory plus frame "00".
            Host.PlayRoom("<pelrelio.fixedlaunchspring id=\"4\" x=\"80\" y=\"160\" playerCanUse=\"false\" spriteDirectory=\"objects/mine/spring\"/>");
            Host.Step(40, Keys.Right);
            Assert.True(Host.Player.X > 90f && Host.Player.Speed.Y == 0f);
            Assert.Equal("objects/mine/spring/00", Host.Level.Entities.OfType<Spring>().First().Get<Sprite>().Texture.AtlasPath);
        }

        // ---- fixed speed ----

        [Fact]
        public void FixedSpeedTriggerHoldsThePlayersSpeedInsideAndAfter() {
            // The trigger covers x 0 to 60, so the spawning player is inside and gets an X speed
            // of 120 without any input.
            Host.PlayRoom("", "<pelrelio.fixedspeedtrigger id=\"1\" x=\"0\" y=\"0\" width=\"60\" height=\"184\" xMovement=\"set\" xSpeed=\"120\"/>");
            Host.Step(2);
            Assert.Equal(120f, Host.Player.Speed.X);
            Assert.True(StepUntil(() => Host.Player.X > 80f, 60));
            // Holding left after leaving the trigger still leaves the speed at 120, showing the
            // set speed outlives the trigger.
            Host.Step(2, Keys.Left);
            Assert.Equal(120f, Host.Player.Speed.X);
        }

        [Fact]
        public void FixedSpeedSettingsActPerAxisUntilUnset() {
            // The first trigger sets only X, the second only Y while keeping X, and the third,
            // with no movement attributes, releases both.
            Host.PlayRoom("", "<pelrelio.fixedspeedtrigger id=\"1\" x=\"0\" y=\"0\" width=\"60\" height=\"184\" xMovement=\"set\" xSpeed=\"120\" yMovement=\"unchanged\"/>" +
                              "<pelrelio.fixedspeedtrigger id=\"2\" x=\"100\" y=\"0\" width=\"20\" height=\"184\" xMovement=\"unchanged\" yMovement=\"set\" ySpeed=\"-30\"/>" +
                              "<pelrelio.fixedspeedtrigger id=\"3\" x=\"200\" y=\"0\" width=\"20\" height=\"184\"/>");
            Assert.True(StepUntil(() => Host.Player.X > 150f, 90));
            Assert.Equal(new Vector2(120f, -30f), Host.Player.Speed);
            Assert.True(StepUntil(() => Host.Player.X > 200f, 90));
            Host.Step(20);
            // Once released, the player stops and, with the normal Y speed back, falls onto the
            // floor at y 160.
            Assert.Equal((0f, 160f), (Host.Player.Speed.X, Host.Player.Y));
        }

        // ---- rain ----

        private const string Rain = "<Backgrounds><pelrelio.rainbg/></Backgrounds>";
        /// <summary>
        /// The rain backdrop adds its drops to the level as entities, so they are found among the
        /// level's entities.
        /// </summary>
        private static CustomRainBG.Raindrop[] Drops => Host.Level.Entities.OfType<CustomRainBG.Raindrop>().ToArray();
        /// <summary>
        /// The splash state is a private field, read through reflection and compared by its name.
        /// </summary>
        private static string State(CustomRainBG.Raindrop drop) => Private<object>(drop, "splashState").ToString();

        [Fact]
        public void RainBackdropDrawsBackgroundDropsAndDropsFallThroughTheRoom() {
            Host.PlayRoom("", style: Rain);
            Host.Step(2);
            CustomRainBG.Raindrop[] drops = Drops;
            Assert.Equal(9, drops.Length);
            float[] before = drops.Select(d => d.Y).ToArray();
            Host.Step(1);
            // Every drop must have moved down after one frame, unless it sits at y 0.
            Assert.All(drops.Zip(before), d => Assert.True(d.First.Y > d.Second || d.First.Y == 0f));
            // The level buffer is read into a 320 by 180 array each frame until it shows a pixel
            // of the tested colour or 30 frames pass.
            Color[] pixels = new Color[320 * 180];
            Assert.True(StepUntil(() => {
                GameplayBuffers.Level.Target.GetData(pixels);
                return pixels.Contains(new Color(51, 51, 51));
            }, 30));
        }

        [Fact]
        public void RainDropsSplashOnSolidsAndOnWaterWhichRipples() {
            // The water spans x 160 to 320, so drops between x 60 and 160 land on the bare floor;
            // both flags are ORed across 60 frames, so each event needs to happen only once.
            Host.PlayRoom("<water id=\"6\" x=\"160\" y=\"120\" width=\"160\" height=\"40\"/>", style: Rain);
            Water water = Host.Get<Water>();
            bool splashed = false, rippled = false;
            for (int i = 0; i < 60; i++) {
                Host.Step(1);
                splashed |= Drops.Any(d => d.X > 60f && d.X < 160f && State(d) == "splashing");
                rippled |= water.TopSurface.Ripples.Count > 0;
            }
            Assert.True(splashed && rippled);
        }

        [Fact]
        public void RainStopsInABlockerHangsWhileTimeIsStoppedAndALobbyGetsOneDrop() {
            // The blocker covers the whole room, so after 30 frames no drop may be below y 0
            // unless it has finished.
            Host.PlayRoom("<pelrelio.rainblocker id=\"7\" x=\"0\" y=\"0\" width=\"320\" height=\"184\"/>", style: Rain);
            Host.Step(30);
            Assert.DoesNotContain(Drops, d => d.Y > 0f && State(d) != "done");

            Host.PlayRoom("", "<pelrelio.timegrabtrigger id=\"1\" x=\"0\" y=\"0\" width=\"100\" height=\"184\"/>", Rain);
            Host.Step(2);
            // T is the time stop key, as the time tests check; the drops' heights must then stay
            // the same over five frames.
            Host.Step(1, Keys.T);
            Host.Step(2);
            float[] before = Drops.Select(d => d.Y).ToArray();
            Host.Step(5);
            Assert.Equal(before, Drops.Select(d => d.Y));

            // The lobby room is played with Host.Play because PlayRoom always names its room "a".
            Host.Play("<level name=\"lobby-2\" x=\"0\" y=\"0\" width=\"320\" height=\"184\"><entities><player x=\"40\" y=\"160\"/></entities></level>", style: Rain);
            Host.Step(2);
            Assert.Single(Drops);
        }

        // ---- screen wipes ----

        [Theory]
        [InlineData("Celeste.Mod.Pelrelio.BananaWipe")]
        [InlineData("Celeste.Mod.Pelrelio.ClockWipe")]
        public void MapsWipeRunsOutAndInToCompletion(string wipe) {
            Level level = Host.PlayRoom("", mapAttributes: $"wipe=\"{wipe}\"");
            bool done = false;
            // The wipe type comes from the map's wipe attribute, given as a full type name; the
            // out wipe and then the in wipe must each call back within 40 frames.
            level.DoScreenWipe(false, () => done = true);
            Assert.Equal(wipe, level.Wipe.GetType().FullName);
            Assert.True(StepUntil(() => done, 40));
            done = false;
            level.DoScreenWipe(true, () => done = true);
            Assert.True(StepUntil(() => done, 40));
            Host.Step(1);
            // One frame after the in wipe finishes, the wipe must be gone from the level's
            // renderers.
            Assert.DoesNotContain(level.Wipe, level.RendererList.Renderers);
        }

        // ---- colored absorb orb ----

        [Fact]
        public void ColoredAbsorbOrbKeepsItsColourWhileFadingAndArrivesBeforeAPlainOne() {
            Host.PlayRoom("");
            Vector2 from = new Vector2(100f, 100f), target = new Vector2(200f, 60f);
            // Both constructors start from the same seed, so any random values they draw from
            // Calc.Random match; the unseeded Random afterwards keeps later code from running on a
            // fixed sequence.
            Calc.Random = new Random(5);
            ColoredAbsorbOrb colored = new ColoredAbsorbOrb(from, Color.Orange, null, target);
            Calc.Random = new Random(5);
            AbsorbOrb plain = new AbsorbOrb(from, null, target);
            Calc.Random = new Random();
            Host.Level.Add(colored);
            Host.Level.Add(plain);
            Host.Step(1);
            Image sprite = colored.Get<Image>();
            bool faded = false;
            Assert.True(StepUntil(() => {
                // Masking off the top byte drops the alpha and compares only the RGB channels,
                // which must stay orange every frame while the alpha falls below 128 at some
                // point.
                Assert.Equal(Color.Orange.PackedValue & 0xFFFFFF, sprite.Color.PackedValue & 0xFFFFFF);
                faded |= sprite.Color.A < 128;
                return colored.Scene == null;
            }, 120));
            // When the coloured orb leaves its scene, the plain orb from the same start must still
            // be in the level.
            Assert.True(faded && plain.Scene != null);
        }
    }
}
