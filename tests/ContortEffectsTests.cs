// ContortHelper's effects: custom shader effects, lightning, confetti, burst zones and lights.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Celeste;
using ContortHelper;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;
using Effect = Microsoft.Xna.Framework.Graphics.Effect;

namespace Tests {
    /// <summary>
    /// Each test builds a room from entity XML through Host, steps frames, and then checks the
    /// level's entities, the captured output text or the gameplay pixels. Settings.Instance,
    /// ContortModule.Settings, Calc.Random and the effects manager are shared between tests, so
    /// each test that changes one puts it back in a finally block.
    /// </summary>
    public class ContortEffectsTests {
        // A trigger over the player's spawn (40, 160), so it fires on the first frames.
        private static string Trigger(string name, string attributes, string nodes = "") =>
            $"<ContortHelper.{name} id=\"{Guid.NewGuid().GetHashCode() & 0xffff}\" x=\"16\" y=\"128\" width=\"48\" height=\"40\" {attributes}>{nodes}</ContortHelper.{name}>";

        /// <summary>Writes one of MonoGame's compiled effects under the host's content root; returns its path there.</summary>
        private static string WriteEffect(string name) {
            // The returned path has no extension; only the file written below carries .mgfxo. The
            // tests pass that extensionless form both as an effect attribute and to LoadEffect.
            string path = "ContortEffectsTests/" + name;
            string file = Path.Combine(Path.GetTempPath(), "mods-tests-content", path + ".mgfxo");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Takes the first manifest resource in MonoGame's assembly whose name ends in
            // ".<name>.ogl.mgfxo". If no name matches, First throws and the test fails before any
            // room is played.
            Assembly monogame = typeof(Microsoft.Xna.Framework.Graphics.SpriteEffect).Assembly;
            using Stream resource = monogame.GetManifestResourceStream(monogame.GetManifestResourceNames().First(n => n.EndsWith($".{name}.ogl.mgfxo")));
            using FileStream output = File.Create(file);
            resource.CopyTo(output);
            return path;
        }

        /// <summary>
        /// Looks the field up on the object's runtime type, so public and non-public fields
        /// declared there are found, but private fields of its base types are not. A wrong name
        /// makes GetField return null, and GetValue then throws NullReferenceException.
        /// </summary>
        private static T Field<T>(object o, string name) =>
            (T) o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

        /// <summary>A random source that fails the run once it is asked for more numbers than it should be.</summary>
        private class BoundedRandom : Random {
            private int left;
            public BoundedRandom(int left) => this.left = left;
            /// <summary>
            /// The pre-decrement lets exactly the given count through: with 2 left, the first two
            /// samples return numbers (left becomes 1, then 0), and the third drops left to -1 and
            /// throws. Only draws that go through Sample are counted.
            /// </summary>
            protected override double Sample() => --left >= 0 ? base.Sample() : throw new InvalidOperationException("a routine never yields");
        }

        /// <summary>
        /// Both read the light's fields by name, so renaming Vertex or Bloom in LightSource breaks
        /// these tests at run time, not at compile time.
        /// </summary>
        private static VertexLight Vertex(LightSource light) => Field<VertexLight>(light, "Vertex");
        private static BloomPoint Bloom(LightSource light) => Field<BloomPoint>(light, "Bloom");

        // ---- custom shader effects ----

        [Fact]
        public void CustomEffectTriggerAppliesItsEffectToTheGameplayBufferOnce() {
            string path = WriteEffect("SpriteEffect");
            Host.Start();
            // The matrix is changed on the object LoadEffect returns, so the shift only shows if
            // the trigger renders with that same object for this path. The equality checks in the
            // next test rely on the same thing.
            var matrix = EffectsManager.LoadEffect(path).Parameters["MatrixTransform"];
            Matrix old = matrix.GetValueMatrix();
            // The effect moves the picture 3 pixels right and 2 down; applied twice, it would move it 6 and 4.
            matrix.SetValue(Matrix.CreateTranslation(3, 2, 0) * Matrix.CreateOrthographicOffCenter(0, 320, 180, 0, 0, -1));
            try {
                Host.PlayRoom("", Trigger("CustomEffectTrigger", $"effect=\"{path}\""));
                // Three steps let the player, who spawns inside the trigger, set it off and render
                // at least one frame through the effect.
                Host.Step(3);
                // There is exactly one effect, and it loaded, even though the player stays inside
                // the trigger across all three steps.
                Assert.NotNull(Assert.Single(EffectsManager.Effects).Effect);
                Color[] with = Host.Pixels();
                // SafeClear drops every effect, and the next step renders the same scene without
                // one, so the two captures differ only by the effect's work.
                EffectsManager.SafeClear();
                Host.Step(1);
                Color[] without = Host.Pixels();
                Assert.NotEqual(without, with);
                // Pixels are row-major and 320 wide. The loops stop 2 rows and 3 columns short so
                // the shifted index stays inside 320 by 180. Example: without at (0, 0), index 0,
                // must equal with at (3, 2), index 2 * 320 + 3 = 643.
                for (int y = 0; y < 178; y++)
                    for (int x = 0; x < 317; x++)
                        Assert.True(without[y * 320 + x] == with[(y + 2) * 320 + x + 3], $"({x}, {y})");
            } finally {
                // Restoring the matrix keeps the shifted transform out of later tests that load
                // the same path.
                matrix.SetValue(old);
                EffectsManager.SafeClear();
            }
        }

        [Fact]
        public void ControllersAddInOrderWhileInTheSceneAndTriggersRemoveAndClear() {
            string sprite = WriteEffect("SpriteEffect"), basic = WriteEffect("BasicEffect");
            try {
                // The third controller repeats the first path, yet the manager ends up with two
                // entries in first-added order, so a path already present is not added again.
                Host.PlayRoom($"<ContortHelper.CustomEffectController id=\"2\" x=\"0\" y=\"0\" effect=\"{sprite}\"/>" +
                              $"<ContortHelper.CustomEffectController id=\"3\" x=\"0\" y=\"0\" effect=\"{basic}\"/>" +
                              $"<ContortHelper.CustomEffectController id=\"4\" x=\"0\" y=\"0\" effect=\"{sprite}\"/>");
                Effect[] effects = EffectsManager.Effects.Select(e => e.Effect).ToArray();
                Assert.Equal(new[] { EffectsManager.LoadEffect(sprite), EffectsManager.LoadEffect(basic) }, effects);
                // Playing an empty room leaves no effects, so controllers' effects go away when
                // their room is left.
                Host.PlayRoom("");
                Assert.Empty(EffectsManager.Effects);

                Host.PlayRoom($"<ContortHelper.CustomEffectController id=\"2\" x=\"0\" y=\"0\" effect=\"{sprite}\"/>" +
                              $"<ContortHelper.CustomEffectController id=\"3\" x=\"0\" y=\"0\" effect=\"{basic}\"/>",
                    Trigger("CustomEffectTrigger", $"effect=\"{sprite}\" add=\"false\"") + Trigger("ClearCustomEffectsTrigger", "delay=\"0.3\""));
                Host.Step(5);
                // After 5 steps (about 0.08 s) the sprite effect is gone but the clear delay has
                // not run out, so only the basic effect remains.
                Assert.Equal(EffectsManager.LoadEffect(basic), Assert.Single(EffectsManager.Effects).Effect);
                Host.Step(25);
                // By 30 steps in all (0.5 s at 60 steps a second) the 0.3 s delay has passed and
                // every effect is cleared.
                Assert.Empty(EffectsManager.Effects);
            } finally { EffectsManager.SafeClear(); }
        }

        [Fact]
        public void EmptyOrUnknownEffectPathWarnsAndCopiesTheBufferUnchanged() {
            try {
                // The controller names a path that does not exist and the trigger gives none. Each
                // writes its own warning, which Host.Output captures.
                string output = Host.Output(() => Host.PlayRoom("<ContortHelper.CustomEffectController id=\"2\" x=\"0\" y=\"0\" effect=\"nowhere/none\"/>",
                    Trigger("CustomEffectTrigger", "")));
                Assert.Contains("[ContortHelper] Effect 'nowhere/none' not found", output);
                Assert.Contains("[ContortHelper] No effect path given", output);
                Host.Step(3);
                // Both still join the manager, each with a null Effect, rather than being dropped.
                Assert.Equal(2, EffectsManager.Effects.Count(e => e.Effect == null));
                Color[] with = Host.Pixels();
                EffectsManager.SafeClear();
                Host.Step(1);
                // With only null effects, the frame matches the one with no effects, so a missing
                // effect copies the buffer through unchanged.
                Assert.Equal(Host.Pixels(), with);
            } finally { EffectsManager.SafeClear(); }
        }

        [Fact]
        public void FlashShakeAndModuleSettingsStopEffectsAsTheyShould() {
            (bool epileptic, bool shaky, bool noFlashes, bool noShake, bool customEffects, bool stopped)[] cases = {
                (true, false, true, false, true, true), (true, false, false, true, true, false),
                (false, true, false, true, true, true), (false, true, true, false, true, false),
                (true, false, false, false, false, true), (false, true, false, false, false, true),
                (false, false, false, false, false, false), (true, true, false, false, true, false),
            };
            Host.Start();
            string path = WriteEffect("SpriteEffect");
            try {
                // Read from the rows: an epileptic effect stops when flashes are disabled, a shaky
                // one stops when screen shake is disabled, and either stops when CustomEffects is
                // off. An effect with neither flag keeps rendering even with CustomEffects off.
                // The last row has both flags and still runs, because neither disabling setting is
                // on.
                foreach (var c in cases) {
                    Settings.Instance.DisableFlashes = c.noFlashes;
                    Settings.Instance.DisableScreenShake = c.noShake;
                    ContortModule.Settings.CustomEffects = c.customEffects;
                    // Only SettingsDontAllowRender is checked. The effect passed in is null, so
                    // the table needs no shader.
                    Assert.True(c.stopped == new CustomEffect(null, c.epileptic, c.shaky).SettingsDontAllowRender(), c.ToString());
                }
                // A stopped effect leaves the gameplay buffer as it was.
                Settings.Instance.DisableFlashes = true;
                // The trigger sets no flags of its own, so the pixel check below expects its
                // effect to be one that DisableFlashes stops.
                ContortModule.Settings.CustomEffects = true;
                Host.PlayRoom("", Trigger("CustomEffectTrigger", $"effect=\"{path}\""));
                Host.Step(3);
                Assert.Single(EffectsManager.Effects);
                Color[] with = Host.Pixels();
                EffectsManager.SafeClear();
                Host.Step(1);
                Assert.Equal(Host.Pixels(), with);
            } finally {
                // These settings are process-wide. The finally block returns them to false and
                // true so later tests render normally.
                Settings.Instance.DisableFlashes = Settings.Instance.DisableScreenShake = false;
                ContortModule.Settings.CustomEffects = true;
                EffectsManager.SafeClear();
            }
        }

        // ---- lightning ----

        [Fact]
        public void SpecificLightningStrikeTriggerStrikesAtItsNodesInItsColour() {
            // Amount 4 with two nodes means all four strikes land on one of the two nodes, so
            // nodes repeat when the amount exceeds their number.
            Host.PlayRoom("", Trigger("SpecificLightningStrikeTrigger", "amount=\"4\" lightningColors=\"00ff00\" audioEvent=\"event:/test/thunder\"",
                "<node x=\"100\" y=\"20\"/><node x=\"220\" y=\"20\"/>"));
            // The strike's side effects show up only as text in the captured output: a 0.3 shake,
            // a flash and the named audio event.
            string output = Host.Output(() => Host.Step(3));
            Assert.Contains("shake: 0.3", output);
            Assert.Contains("flash: ", output);
            Assert.Contains("audio: event:/test/thunder", output);
            var strikes = Host.Level.Entities.OfType<BetterLightningStrike>().ToArray();
            Assert.Equal(4, strikes.Length);
            Assert.All(strikes, s => Assert.Contains(s.Position, new[] { new Vector2(100, 20), new Vector2(220, 20) }));
            // The 00ff00 colour must reach the picture: some pixel has to be strongly green with
            // little red or blue.
            Assert.Contains(Host.Pixels(), p => p.G > 200 && p.R < 60 && p.B < 60);
            // After 90 more steps (1.5 s), every strike has been removed.
            Host.Step(90);
            Assert.Equal(0, Host.Count<BetterLightningStrike>());
        }

        [Fact]
        public void LightningControllerLoopsAndBothAreGatedByTheSettingUnlessNeeded() {
            // Both helpers take an extra attribute string so the same room can be played again
            // with needed="true".
            string Room(string needed) =>
                $"<ContortHelper.LightningStrikesController id=\"2\" x=\"0\" y=\"0\" secondsToTry=\"0.1\" chanceOfOccuring=\"1\" amountX=\"2\" amountY=\"2\" {needed}/>";
            string Strike(string needed) => Trigger("SpecificLightningStrikeTrigger", $"lightningColors=\"ffffff\" {needed}", "<node x=\"100\" y=\"20\"/>");
            Host.Start();
            Random random = Calc.Random;
            try {
                // With lightning effects off, neither the controller nor the trigger strikes, and
                // nothing shakes over 40 steps.
                ContortModule.Settings.LightningEffects = false;
                Host.PlayRoom(Room(""), Strike(""));
                string output = Host.Output(() => Host.Step(40));
                Assert.Equal(0, Host.Count<BetterLightningStrike>());
                Assert.DoesNotContain("shake:", output);

                // needed="true" on both overrides the setting. The shake count and the strike at
                // the trigger's node show that both kinds ran.
                Host.PlayRoom(Room("needed=\"true\""), Strike("needed=\"true\""));
                output = Host.Output(() => Host.Step(40));
                Assert.True(output.Split("shake:").Length - 1 >= 4, output);
                Assert.Contains(Host.Level.Entities.OfType<BetterLightningStrike>(), s => s.Position == new Vector2(100, 20));
                Assert.True(Host.Count<BetterLightningStrike>() >= 3);

                // The chance of flashing over the player: 0 always draws the player over the flash, 1 never does.
                foreach ((string chance, bool over) in new[] { ("0", true), ("1", false) }) {
                    Host.PlayRoom(Room($"needed=\"true\" chanceOfFlashOverPlayer=\"{chance}\""));
                    output = Host.Output(() => Host.Step(20));
                    // The captured text records the choice each flash made. Checking for one value
                    // and the absence of the other shows the choice never flips for chance 0 or 1.
                    Assert.Contains($"player over {over}", output);
                    Assert.DoesNotContain($"player over {!over}", output);
                }

                // secondsToTry 0 tries once a frame: a routine that never yields would hang the game.
                Calc.Random = new BoundedRandom(5000);
                // BoundedRandom(5000) turns such a hang into an InvalidOperationException after
                // 5000 draws, so the test fails instead of stopping the run.
                Host.PlayRoom("<ContortHelper.LightningStrikesController id=\"2\" x=\"0\" y=\"0\" secondsToTry=\"0\" chanceOfOccuring=\"1\" amountX=\"1\" amountY=\"1\" needed=\"true\"/>");
                output = Host.Output(() => Host.Step(10));
                // Ten steps give nine shakes: one strike per step after the first.
                Assert.Equal(9, output.Split("shake:").Length - 1);
            } finally {
                ContortModule.Settings.LightningEffects = true;
                // Calc.Random is shared, so the saved source is put back even when the bounded one
                // has thrown.
                Calc.Random = random;
            }
        }

        // ---- confetti ----

        [Fact]
        public void ConfettiSpawnerBurstsConfettiThatFallsFadesAndIsRemoved() {
            // The count of zero at the end expects delaySpawn 10 to start no second burst within
            // the 67 steps checked. Setting durationMinimum and durationMaximum both to 1 fixes
            // the duration at that single value.
            Host.PlayRoom("<ContortHelper.ConfettiSpawner id=\"2\" x=\"100\" y=\"100\" delaySpawn=\"10\" durationMinimum=\"1\" durationMaximum=\"1\"/>");
            string output = Host.Output(() => Host.Step(3));
            Assert.Contains("audio: event:/game/07_summit/checkpoint_confetti", output);
            BetterConfettiRenderer confetti = Host.Level.Entities.OfType<BetterConfettiRenderer>().Single();
            Assert.Equal(new Vector2(100, 100), confetti.Position);
            // particles is the renderer's private array. The two local functions read each
            // element's Position.Y and Alpha through reflection on every call, so they see the
            // current values after each Step.
            Array particles = Field<Array>(confetti, "particles");
            float MeanY() => particles.Cast<object>().Average(p => Field<Vector2>(p, "Position").Y);
            float MaxAlpha() => particles.Cast<object>().Max(p => Field<float>(p, "Alpha"));
            // Steps are cumulative, at 30, 59 and 67. At 30 the particles have risen above the
            // spawn (mean Y under 100) at full alpha; at 59 they have fallen back and faded to 0.8
            // or less; by 67, past one second at 60 steps a second, the renderer is gone.
            Host.Step(27);
            float y = MeanY();
            Assert.True(y < 100);
            Assert.Equal(1f, MaxAlpha());
            Host.Step(29);
            Assert.True(MeanY() > y);
            Assert.InRange(MaxAlpha(), 0f, 0.8f);
            Host.Step(8);
            Assert.Equal(0, Host.Count<BetterConfettiRenderer>());
        }

        [Fact]
        public void EachSpawnerKindBurstsWhereItShould() {
            Host.PlayRoom("<ContortHelper.ConfettiSpawnerPath id=\"2\" x=\"20\" y=\"40\" delaySpawn=\"0.05\" depth=\"-1\" moveSpeed=\"0.5\" moveEaser=\"Linear\"><node x=\"120\" y=\"40\"/></ContortHelper.ConfettiSpawnerPath>" +
                          "<ContortHelper.ConfettiSpawnZone id=\"3\" x=\"200\" y=\"20\" width=\"40\" height=\"20\" delaySpawnMinimum=\"0.05\" delaySpawnMaximum=\"0.05\" depth=\"-2\"/>",
                Trigger("CustomConfettiTrigger", "depth=\"-3\"", "<node x=\"280\" y=\"100\"/>") + Trigger("CustomConfettiTrigger", "depth=\"-4\""));
            Host.Step(30);
            var confetti = Host.Level.Entities.OfType<BetterConfettiRenderer>().ToArray();
            // Renderers sit 10 below the depth given, so depth="-3" gives renderers at -13. At
            // uses this to pick out the bursts of each source.
            Vector2[] At(int depth) => confetti.Where(c => c.Depth == depth - 10).Select(c => c.Position).ToArray();
            // The path spawner moves along y 40 from x 20 to its node at x 120. Within 30 steps
            // its bursts reach both ends, below 40 and above 100.
            Assert.All(At(-1), p => Assert.True(p.Y == 40 && p.X >= 20 && p.X <= 120));
            Assert.True(At(-1).Min(p => p.X) < 40 && At(-1).Max(p => p.X) > 100);
            // A zone that spawns every 0.05 s gives more than 5 bursts in 30 steps (0.5 s), all
            // within its 40 by 20 rectangle.
            Assert.True(At(-2).Length > 5);
            Assert.All(At(-2), p => Assert.True(p.X >= 200 && p.X <= 240 && p.Y >= 20 && p.Y <= 40));
            // A trigger with a node bursts once at that node; one without a node bursts once at
            // the player's centre.
            Assert.Equal(new[] { new Vector2(280, 100) }, At(-3));
            Assert.Equal(new[] { Host.Player.Center }, At(-4));

            // The zone controller covers the whole room. After 60 steps its bursts lie within 320
            // by 184 and spread more than 100 across and more than 50 down.
            Host.PlayRoom("<ContortHelper.ConfettiSpawnZoneController id=\"2\" x=\"0\" y=\"0\" delaySpawnMinimum=\"0.05\" delaySpawnMaximum=\"0.05\"/>");
            Host.Step(60);
            Vector2[] room = Host.Level.Entities.OfType<BetterConfettiRenderer>().Select(c => c.Position).ToArray();
            Assert.All(room, p => Assert.True(p.X >= 0 && p.X <= 320 && p.Y >= 0 && p.Y <= 184));
            Assert.True(room.Max(p => p.X) - room.Min(p => p.X) > 100 && room.Max(p => p.Y) - room.Min(p => p.Y) > 50);
        }

        [Fact]
        public void AttacherPutsNoConfettiOnConfettiAndNothingOnAnAbsentKind() {
            Host.PlayRoom("<ContortHelper.ConfettiSpawnAttacherController id=\"2\" x=\"0\" y=\"0\" attachTo=\"All\" confettiAllAtOnce=\"true\" delaySpawnMinimum=\"10\" delaySpawnMaximum=\"10\" depth=\"-1\"/>" +
                          "<ContortHelper.ConfettiSpawner id=\"3\" x=\"200\" y=\"50\" delaySpawn=\"10\"/>" +
                          "<ContortHelper.ConfettiSpawnZone id=\"4\" x=\"250\" y=\"20\" width=\"20\" height=\"20\" delaySpawn=\"10\"/>");
            Host.Step(3);
            // Depth -1 marks the attacher's renderers at -11, which is what this selection picks
            // out.
            Vector2[] attached = Host.Level.Entities.OfType<BetterConfettiRenderer>().Where(c => c.Depth == -11).Select(c => c.Position).ToArray();
            // attachTo All puts confetti on the player, but not on the ConfettiSpawner at (200,
            // 50) or on the ConfettiSpawnZone's centre at (260, 30).
            Assert.Contains(Host.Player.Center, attached);
            Assert.DoesNotContain(new Vector2(200, 50), attached);
            Assert.DoesNotContain(new Vector2(260, 30), attached);
            Assert.DoesNotContain(new Vector2(160, 92), attached);

            // No booster is in this room, so both Booster controllers, with and without
            // confettiAllAtOnce, add nothing. Every renderer seen comes from the attacher set to
            // Player.
            Host.PlayRoom("<ContortHelper.ConfettiSpawnAttacherController id=\"2\" x=\"0\" y=\"0\" attachTo=\"Booster\" confettiAllAtOnce=\"true\"/>" +
                          "<ContortHelper.ConfettiSpawnAttacherController id=\"3\" x=\"0\" y=\"0\" attachTo=\"Booster\"/>" +
                          "<ContortHelper.ConfettiSpawnAttacher id=\"4\" x=\"16\" y=\"128\" width=\"48\" height=\"40\" attachTo=\"Player\" depth=\"-1\"/>");
            Host.Step(10);
            var confetti = Host.Level.Entities.OfType<BetterConfettiRenderer>().ToArray();
            Assert.NotEmpty(confetti);
            Assert.All(confetti, c => Assert.Equal(Host.Player.Center, c.Position));
        }

        // ---- burst zone ----

        [Fact]
        public void BurstZoneControllerBurstsAtRandomPointsOfTheRoom() {
            Host.PlayRoom("<ContortHelper.BurstZoneController id=\"2\" x=\"0\" y=\"0\" coroutineDurationMinimum=\"0.05\" coroutineDurationMaximum=\"0.05\"/>");
            Host.Step(30);
            var bursts = Host.Level.Displacement.Bursts;
            // A burst every 0.05 s gives at least 5 bursts within 30 steps.
            Assert.True(bursts.Count >= 5);
            Assert.All(bursts, b => Assert.True(b.Position.X >= 0 && b.Position.X <= 320 && b.Position.Y >= 0 && b.Position.Y <= 184 && b.Texture != null));
            // More than one distinct position shows that the burst points vary rather than
            // repeating one spot.
            Assert.True(bursts.Select(b => b.Position).Distinct().Count() > 1);
        }

        [Fact]
        public void BurstsAreGatedByTheCustomEffectsSettingUnlessNeeded() {
            Host.Start();
            try {
                // With CustomEffects off the controller makes no bursts; needed="true" makes it
                // burst anyway.
                ContortModule.Settings.CustomEffects = false;
                Host.PlayRoom("<ContortHelper.BurstZoneController id=\"2\" x=\"0\" y=\"0\"/>");
                Host.Step(10);
                Assert.Empty(Host.Level.Displacement.Bursts);
                Host.PlayRoom("<ContortHelper.BurstZoneController id=\"2\" x=\"0\" y=\"0\" needed=\"true\"/>");
                Host.Step(10);
                Assert.NotEmpty(Host.Level.Displacement.Bursts);
            } finally { ContortModule.Settings.CustomEffects = true; }
        }

        // ---- lights ----

        [Fact]
        public void LightSourceLightsTheGameplayInItsColourUnderEachName() {
            // One light under each of three entity names, all blue, and each one is found as a
            // LightSource.
            Host.PlayRoom("<ContortHelper.LightSource id=\"2\" x=\"60\" y=\"60\" color=\"0000ff\"/>" +
                          "<ContortHelper.FlagLightSource id=\"3\" x=\"160\" y=\"60\" color=\"0000ff\"/>" +
                          "<ContortHelper.AdvanceFlagLightSource id=\"4\" x=\"260\" y=\"60\" color=\"0000ff\"/>");
            Host.Step(2);
            var lights = Host.Level.Entities.OfType<LightSource>().ToArray();
            Assert.Equal(3, lights.Length);
            Color[] pixels = Host.Pixels();
            Assert.All(lights, l => {
                // The pixel at each light's position must be blue with no red or green, so every
                // name lights the picture in its own colour.
                Color p = Host.PixelAt(pixels, l.Position);
                Assert.True(p.B > 40 && p.R == 0 && p.G == 0, p.ToString());
            });
        }

        [Fact]
        public void LerpLightsFollowTheirCurveOverTime() {
            Host.PlayRoom("<ContortHelper.AlphaLerpLightSource id=\"2\" x=\"60\" y=\"60\" alphaA=\"0.2\" alphaB=\"1\" alphaEaser=\"Linear\"/>" +
                          "<ContortHelper.AlphaLerpLightSource id=\"3\" x=\"160\" y=\"60\" alphaA=\"0.2\" alphaB=\"1\" alphaEaser=\"Linear\" inverted=\"true\"/>" +
                          "<ContortHelper.ColorLerpLightSource id=\"4\" x=\"260\" y=\"60\" colorA=\"ff0000\" colorB=\"0000ff\" colorEaser=\"Linear\"/>");
            // Sorted by X, so alpha[0] is the plain light at 60 and alpha[1] the inverted one at
            // 160.
            var alpha = Host.Level.Entities.OfType<AlphaLerpLightSource>().OrderBy(l => l.X).ToArray();
            LightSource color = Host.Level.Entities.OfType<ColorLerpLightSource>().Single();
            // Steps are cumulative: 1, 30, 60 and 120. Linear from 0.2 to 1 gives 0.6 at 30 steps
            // and 1 at 60, while the inverted light runs the other way. Red to blue mixes to about
            // (128, 0, 128) halfway. At 120 both are back where they began, so the curve goes to B
            // and returns.
            foreach ((int frames, float a, float inverted, Color c) in new[] {
                         (1, 0.2f, 1f, Color.Red), (29, 0.6f, 0.6f, new Color(128, 0, 128)), (30, 1f, 0.2f, Color.Blue), (60, 0.2f, 1f, Color.Red) }) {
                Host.Step(frames);
                // The third argument is a tolerance of 0.03, since a step need not land exactly on
                // the curve's point.
                Assert.Equal(a, Vertex(alpha[0]).Alpha, 0.03f);
                Assert.Equal(a, Bloom(alpha[0]).Alpha, 0.03f);
                Assert.Equal(inverted, Vertex(alpha[1]).Alpha, 0.03f);
                Color got = Vertex(color).Color;
                // Colour is checked to within 8 per channel, and green must stay 0 throughout.
                Assert.True(Math.Abs(got.R - c.R) < 8 && Math.Abs(got.B - c.B) < 8 && got.G == 0, $"{frames}: {got}");
            }
        }

        [Fact]
        public void FlickerLightTurnsOnAndOff() {
            Host.PlayRoom("<ContortHelper.FlickerLightSource id=\"2\" x=\"60\" y=\"60\" alpha=\"0.8\" durationOn=\"0.5\" durationOff=\"0.25\"/>" +
                          "<ContortHelper.FlickerLightSource id=\"3\" x=\"160\" y=\"60\" alpha=\"0.8\" durationOn=\"0.5\" durationOff=\"0.25\" startOn=\"false\"/>");
            var lights = Host.Level.Entities.OfType<FlickerLightSource>().OrderBy(l => l.X).ToArray();
            // startOn: on [0, 0.5), off [0.5, 0.75), on again; not: off [0, 0.25), on [0.25, 0.75), off again.
            foreach ((int frames, float on, float off) in new[] { (6, 0.8f, 0f), (30, 0f, 0.8f), (18, 0.8f, 0f) }) {
                // Steps are cumulative, at 6, 36 and 54. At 60 steps a second that is 0.1, 0.6 and
                // 0.9 s, each inside one span listed above, so the two lights are always in
                // opposite states.
                Host.Step(frames);
                // Alpha is compared exactly: on means the full 0.8 and off means 0.
                Assert.Equal(on, Vertex(lights[0]).Alpha);
                Assert.Equal(on, Bloom(lights[0]).Alpha);
                Assert.Equal(off, Vertex(lights[1]).Alpha);
            }
        }

        [Fact]
        public void PathLightsMoveToTheirNodeAndBack() {
            string Path(string name, int id, int y) =>
                $"<ContortHelper.{name} id=\"{id}\" x=\"20\" y=\"{y}\" moveSpeed=\"0.5\" moveEaser=\"Linear\"><node x=\"120\" y=\"{y}\"/></ContortHelper.{name}>";
            // Three path light kinds, each going from x 20 to a node at x 120, on separate rows.
            Host.PlayRoom(Path("AlphaLerpLightSourcePath", 2, 40) + Path("ColorLerpLightSourcePath", 3, 80) + Path("FlickerLightSourcePath", 4, 120));
            var lights = Host.Level.Entities.OfType<LightSource>().ToArray();
            Assert.Equal(3, lights.Length);
            // Steps are cumulative: 15, 30, 45 and 60. With moveSpeed 0.5 and linear easing each
            // leg takes 30 steps, so a light is halfway (70) at 15, at the node (120) at 30,
            // halfway back at 45 and home (20) at 60.
            foreach ((int frames, float x) in new[] { (15, 70f), (15, 120f), (15, 70f), (15, 20f) }) {
                Host.Step(frames);
                // Each light must be within 1 pixel of the expected X.
                Assert.All(lights, l => Assert.Equal(x, l.X, 1f));
            }
        }
    }
}
