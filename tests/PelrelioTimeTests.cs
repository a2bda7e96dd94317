// Pelrelio's module start and time stop, through the module as the host loads it and small maps.
using System;
using System.Linq;
using Celeste;
using Celeste.Mod.Pelrelio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;
using Xunit;

namespace Tests {
    /// <summary>
    /// xUnit builds a new instance for each test and calls Dispose after it, so the reset below
    /// runs after every test here.
    /// </summary>
    public class PelrelioTimeTests : IDisposable {
        /// <summary>The time settings outlive a level: put back their defaults for the tests after these.</summary>
        public void Dispose() {
            // The trigger settings and the stopped speeds are static, so without this reset a stop
            // from one test would carry into the next.
            TimeGrabTrigger.changeSettings(false);
            TimePlayerSettings.stoppedX = TimePlayerSettings.stoppedY = 0;
        }

        private const string Spinner = "<pelrelio.timerotatespinner id=\"2\" x=\"200\" y=\"60\" star=\"true\" timeStep1=\"1\" timeStep2=\"0\">" +
                                       "<node x=\"200\" y=\"100\"/></pelrelio.timerotatespinner>";

        /// <summary>
        /// The trigger lies at y 120 to 160 over the floor; the flag is lowercased because
        /// bool.ToString gives "True".
        /// </summary>
        private static string Grab(string stopType, int x = 16, int width = 64, bool activate = true) =>
            $"<pelrelio.timegrabtrigger id=\"3\" x=\"{x}\" y=\"120\" width=\"{width}\" height=\"40\" activate=\"{activate.ToString().ToLower()}\" playerStopType=\"{stopType}\"/>";

        /// <summary>
        /// The first key bound to the module's time stop setting; the module start test checks that
        /// it is T.
        /// </summary>
        private static Keys TimeStop => PelrelioModule.Settings.TimeStop.Keys[0];

        /// <summary>How far the player and the time rotate spinner go over some frames with right held.</summary>
        private static (float player, float spinner) Moved(int frames) {
            // The player's move counts only along X, while the spinner's is the straight distance
            // between its two positions, as it moves along a path.
            Vector2 player = Host.Player.Position, spinner = Host.Level.Entities.OfType<TimeRotateSpinner>().Single().Position;
            Host.Step(frames, Keys.Right);
            return (Host.Player.X - player.X, Vector2.Distance(spinner, Host.Level.Entities.OfType<TimeRotateSpinner>().Single().Position));
        }

        /// <summary>Whether a player frozen by a green time grab trigger dies when the hazard comes onto it.</summary>
        private static bool FrozenPlayerDies<T>(string hazard) where T : Entity {
            Host.PlayRoom(hazard, Grab("green"));
            Host.Step(3, Keys.Right);
            // The hazard is moved onto the player's centre after three frames inside the green
            // trigger have frozen them.
            Host.Level.Entities.OfType<T>().Single().Position = Host.Player.Center;
            Host.Step(3, Keys.Right);
            return Host.Player.Dead;
        }

        [Fact]
        public void ModuleStart_HazardsSpareAFrozenPlayer_UntilUnload() {
            Host.Start();
            Assert.NotNull(PelrelioModule.Session);
            Assert.Equal(Keys.T, TimeStop);
            const string vanilla = "<spinner id=\"5\" x=\"200\" y=\"150\"/>", viv = "<VivHelper.CustomSpinner id=\"6\" x=\"200\" y=\"150\"/>";
            Assert.False(FrozenPlayerDies<CrystalStaticSpinner>(vanilla));
            Assert.False(FrozenPlayerDies<VivHelper.Entities.CustomSpinner>(viv));
            // After Unload the same hazards must kill the frozen player; the finally block runs
            // Load and Initialize again so later tests run with the module loaded.
            PelrelioModule.Instance.Unload();
            try {
                Assert.True(FrozenPlayerDies<CrystalStaticSpinner>(vanilla));
                Assert.True(FrozenPlayerDies<VivHelper.Entities.CustomSpinner>(viv));
            } finally {
                PelrelioModule.Instance.Load();
                PelrelioModule.Instance.Initialize();
            }
        }

        [Fact]
        public void TimeStop_GreenHoldsThePlayerUntilTheBinding_ThenTheSpinnerStops() {
            Host.PlayRoom(Spinner, Grab("green"));
            (float player, float spinner) before = Moved(20);
            // The frozen player is drawn over the time stop's layered render.
            Assert.True(TimeController.instance.active);
            // The pixel at the player's centre, taken through the camera, must be red while the
            // stop is active.
            Assert.Equal(Color.Red, Host.PixelAt(Host.Pixels(), Host.Player.Center));
            // Pressing the time stop key here flips the state: the player then walks while the
            // spinner stays still.
            Host.Step(1, Keys.Right, TimeStop);
            (float player, float spinner) after = Moved(20);
            Assert.Equal(0f, before.player);
            Assert.True(before.spinner > 5f, $"spinner moved {before.spinner}");
            Assert.True(after.player > 20f, $"player moved {after.player}");
            Assert.Equal(0f, after.spinner);
        }

        [Theory]
        [InlineData("blue", true, true)]
        [InlineData("none", true, false)]
        public void TimeStop_StopTypeDecidesWhetherThePlayerMoves(string stopType, bool movesBefore, bool movesAfter) {
            // A width of 320 puts the whole room inside the trigger, so the player cannot walk out
            // of it.
            Host.PlayRoom(Spinner, Grab(stopType, width: 320));
            float before = Moved(10).player;
            Host.Step(1, Keys.Right, TimeStop);
            float after = Moved(10).player;
            Assert.Equal(movesBefore, before > 5f);
            Assert.Equal(movesAfter, after > 5f);
        }

        [Fact]
        public void TimeStop_DeactivateTriggerEndsTheStop() {
            // The second trigger gets id 4 so the two ids differ; it spans x 120 to 136 with
            // activate off, and a player past x 136 has crossed it.
            Host.PlayRoom(Spinner, Grab("green") + Grab("none", x: 120, width: 16, activate: false).Replace("id=\"3\"", "id=\"4\""));
            Host.Step(2, Keys.Right);
            Host.Step(1, Keys.Right, TimeStop);
            Assert.Equal(0f, Moved(10).spinner);
            Host.Step(60, Keys.Right);
            Assert.True(Host.Player.X > 136f, $"player at {Host.Player.X}");
            Assert.False(TimeController.instance.active || TimeController.instance.timeModified);
            Host.Step(1, Keys.Right, TimeStop);
            // After the stop ends, pressing the key again must not stop time, so the spinner keeps
            // moving.
            Assert.True(Moved(10).spinner > 2f);
        }

        [Fact]
        public void TimeStop_SaveAndQuitInsideTheTriggerEndsTheStop() {
            Host.PlayRoom(Spinner, Grab("green"));
            Host.Step(2, Keys.Right);
            Host.Level.Exit(LevelExit.Mode.SaveAndQuit);
            // Saving and quitting inside the trigger puts timeStep1 back to 1 and flags the
            // controller to deactivate.
            Assert.Equal(1f, TimePlayerSettings.instance.timeStep1);
            Assert.True(TimeController.instance.deactivate);
        }
    }
}
