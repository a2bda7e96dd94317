// ContortHelper's triggers, each played from a small map through the loaded module, and the rules they rest on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using ContortHelper;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;
using Xunit;

namespace Tests {
    /// <summary>
    /// Several tests share static state: CountingTrigger.Count and StringStorageTrigger.Store are
    /// reset at the start of each test that reads them, and ContortModule.Settings.FlashEffects is
    /// set back to true in a finally block.
    /// </summary>
    public class ContortTriggersTests {
        /// <summary>A trigger over the spawn (the player stands in it from the first frame).</summary>
        private static string AtSpawn(string name, string attributes, int id = 3) =>
            $"<{name} id=\"{id}\" x=\"16\" y=\"120\" width=\"64\" height=\"48\" {attributes}/>";

        /// <summary>
        /// Builds one 320 by 184 room whose x is its world offset, with the player spawn at local
        /// (40, 160) standing on a floor solid spanning y 160 to 184; in room "b" at x 400 that
        /// spawn is world (440, 160).
        /// </summary>
        private static string Room(string name, int x, string entities = "", string triggers = "") =>
            $"<level name=\"{name}\" x=\"{x}\" y=\"0\" width=\"320\" height=\"184\"><entities><player x=\"40\" y=\"160\"/>" +
            $"<solid id=\"900\" x=\"0\" y=\"160\" width=\"320\" height=\"24\"/>{entities}</entities><triggers>{triggers}</triggers></level>";

        /// <summary>Room "a" with the teleport trigger over its spawn, room "b" (at x 400) with the target tagged "t" at (200, 140).</summary>
        private static Level PlayTeleport(string attributes, string more = "") =>
            Host.Play(Room("a", 0, "", AtSpawn("ContortHelper.TeleportationTrigger", "roomName=\"b\" targetTag=\"t\" " + attributes)) +
                      Room("b", 400, "<ContortHelper.TeleportationTarget id=\"4\" x=\"200\" y=\"140\" targetTag=\"t\"/>") + more);

        /// <summary>
        /// Checks done before every frame, so it stops on the first frame the condition holds and
        /// steps at most frames times while holding the keys; the final call means true only if the
        /// condition holds after the last step, and with zero frames it just reports the current
        /// state.
        /// </summary>
        private static bool StepUntil(Func<bool> done, int frames, params Keys[] held) {
            for (int i = 0; i < frames && !done(); i++) Host.Step(1, held);
            return done();
        }

        /// <summary>
        /// Wraps the attributes in a throwaway element named e and passes it through
        /// BinaryPacker.FromXml, giving the packed element form that both the Attr helpers and Data
        /// read.
        /// </summary>
        private static BinaryPacker.Element Element(string attributes) => BinaryPacker.FromXml(XElement.Parse($"<e {attributes}/>"));

        /// <summary>
        /// Shares the parsed attribute dictionary with an EntityData, so tests can build entities
        /// directly and call the EntityData helpers on the same values.
        /// </summary>
        private static EntityData Data(string attributes) => new EntityData { Name = "e", Values = Element(attributes).Attributes };

        /// <summary>
        /// Unloads and reloads the current room with a respawn intro, which rebuilds its entities
        /// while skipping any IDs in Session.DoNotLoad; the one-use tests use this to tell a
        /// lasting removal from one undone by reloading.
        /// </summary>
        private static void Reload() {
            Host.Level.UnloadLevel();
            Host.Level.LoadLevel(Player.IntroTypes.Respawn);
        }

        // ---- conditional momentum ----

        [Fact]
        public void ConditionalMomentumTriggerSetsTheSpeedOfAPlayerAtRest() {
            // The EqualTo condition on X only, with no conditionalModifierX given, holds for a
            // player at rest, and Set puts the X speed at 300.
            Host.PlayRoom("", AtSpawn("ContortHelper.ConditionalMomentumModifierTrigger",
                "conditionalOperation=\"EqualTo\" conditionalOnlyX=\"true\" momentumOperation=\"Set\" momentumModifierX=\"300\" momentumOnlyX=\"true\""));
            Host.Step(10);
            // The spawn is at X 40, so passing 50 shows the set speed moved the player right
            // within ten frames.
            Assert.True(Host.Player.X > 50f);
        }

        /// <summary>Calls the trigger's routine on the player at the given speed; the speed it leaves.</summary>
        private static Vector2 Modify(string attributes, Vector2 speed) {
            // A fresh room on each call, so no speed or trigger from an earlier case carries over.
            Host.PlayRoom("");
            // Built from the attributes rather than placed from a map, at offset zero with an
            // arbitrary ID in room a.
            ConditionalMomentumModifierTrigger trigger = new ConditionalMomentumModifierTrigger(Data(attributes), Vector2.Zero, new EntityID("a", 50));
            Host.Level.Add(trigger);
            // Monocle queues added entities; UpdateLists puts the trigger into the scene before
            // Routine runs.
            Host.Level.Entities.UpdateLists();
            // No frame is stepped between setting the speed and calling Routine, so the routine
            // sees exactly this speed and only it changes the returned value.
            Host.Player.Speed = speed;
            trigger.Routine();
            return Host.Player.Speed;
        }

        /// <summary>
        /// The condition compares speed against (10, 10). Without an only flag a match on either
        /// axis is enough: LessThanOrEqualTo with (10, 50) holds by X, EqualTo with (0, 10) by Y.
        /// With conditionalOnlyX that EqualTo case fails since 0 is not 10; with conditionalOnlyY,
        /// GreaterThan fails on Y 0 though X 11 exceeds 10, and GreaterThanOrEqualTo holds on Y 10.
        /// LessThan with (10, 10) fails on both axes.
        /// </summary>
        [Theory]
        [InlineData(ConditionalOperations.LessThan, 10f, 10f, "", false)]
        [InlineData(ConditionalOperations.LessThanOrEqualTo, 10f, 50f, "", true)]
        [InlineData(ConditionalOperations.EqualTo, 0f, 10f, "", true)]
        [InlineData(ConditionalOperations.EqualTo, 0f, 10f, "conditionalOnlyX=\"true\"", false)]
        [InlineData(ConditionalOperations.GreaterThan, 11f, 0f, "conditionalOnlyY=\"true\"", false)]
        [InlineData(ConditionalOperations.GreaterThanOrEqualTo, 0f, 10f, "conditionalOnlyY=\"true\"", true)]
        public void ConditionChangesTheSpeedOnlyWhenItHolds(ConditionalOperations operation, float x, float y, string only, bool changed) {
            Vector2 speed = Modify($"conditionalOperation=\"{operation}\" conditionalModifierX=\"10\" conditionalModifierY=\"10\" {only} " +
                                   "momentumOperation=\"Set\" momentumModifierX=\"7\" momentumModifierY=\"7\"", new Vector2(x, y));
            // When the condition holds, Set writes 7 to both axes; otherwise the speed must come
            // back exactly as given.
            Assert.Equal(changed ? new Vector2(7f) : new Vector2(x, y), speed);
        }

        /// <summary>
        /// From speed (10, 20) with modifiers (2, 4), under a condition that holds for these
        /// speeds: Addition gives (12, 24), Subtraction on X only (8, 20), Multiplication on Y only
        /// (10, 80), Division (5, 5) and Set (2, 4); an axis left out by an only flag keeps its
        /// speed.
        /// </summary>
        [Theory]
        [InlineData(ArithmeticOperations.Addition, "", 12f, 24f)]
        [InlineData(ArithmeticOperations.Subtraction, "momentumOnlyX=\"true\"", 8f, 20f)]
        [InlineData(ArithmeticOperations.Multiplication, "momentumOnlyY=\"true\"", 10f, 80f)]
        [InlineData(ArithmeticOperations.Division, "", 5f, 5f)]
        [InlineData(ArithmeticOperations.Set, "", 2f, 4f)]
        public void MomentumOperationsApplyTheModifierOnTheirAxes(ArithmeticOperations operation, string only, float x, float y) =>
            Assert.Equal(new Vector2(x, y), Modify($"conditionalOperation=\"GreaterThan\" conditionalModifierX=\"-1000\" momentumOperation=\"{operation}\" " +
                                                   $"momentumModifierX=\"2\" momentumModifierY=\"4\" {only}", new Vector2(10f, 20f)));

        // ---- teleportation ----

        [Fact]
        public void TeleportationTriggerLoadsTheNamedRoomAndPutsThePlayerAtTheTaggedTarget() {
            // Every effect attribute is set so that one teleport shows each of them carried out.
            PlayTeleport("useFlash=\"true\" screenShake=\"0.2\" musicEvent=\"m\" ambienceEvent=\"amb\" endAudioEvent=\"end\"");
            // Captures what is printed while stepping until the session is in room b; the effect
            // checks below read it.
            string output = Host.Output(() => StepUntil(() => Host.Level.Session.Level == "b", 30));
            Host.Step(2);
            // The target at local (200, 140) in room b at x 400 is world (600, 140); the player
            // ends at X 604 and the respawn point at (604, 144).
            Assert.Equal(("b", 604f, new Vector2(604f, 144f)), (Host.Level.Session.Level, Host.Player.X, Host.Level.Session.RespawnPoint.Value));
            // The trigger belonged to room a and is gone after the load, while room b's one target
            // is loaded.
            Assert.Equal((0, 1), (Host.Count<TeleportationTrigger>(), Host.Count<TeleportationTarget>()));
            // A rumble is expected too, though no attribute asks for one.
            foreach (string effect in new[] { "flash:", "shake: 0.2", "music: m", "ambience: amb", "audio: end", "rumble:" }) Assert.Contains(effect, output);

            // A trigger with no target tag goes to the room's spawn, whatever targets stand there.
            Host.Play(Room("a", 0, "", AtSpawn("ContortHelper.TeleportationTrigger", "roomName=\"b\"")) +
                      Room("b", 400, "<ContortHelper.TeleportationTarget id=\"4\" x=\"200\" y=\"140\" targetTag=\"t\"/>"));
            Assert.True(StepUntil(() => Host.Level.Session.Level == "b", 30));
            // Room b sits at x 400, so its spawn at local (40, 160) is world (440, 160).
            Assert.Equal(new Vector2(440f, 160f), Host.Player.Position);
        }

        [Fact]
        public void TeleportToANodeStaysInTheRoomAndAppliesTheMomentumOperation() {
            // With nodes and no room name the player stays in room a; the target tag given matches
            // no target here, and the player lands by the nodes.
            Host.PlayRoom("", "<ContortHelper.TeleportationTrigger id=\"3\" x=\"16\" y=\"120\" width=\"64\" height=\"48\" targetTag=\"t\" " +
                              "momentumOperation=\"Set\" momentumModifierX=\"123\" momentumModifierY=\"-50\"><node x=\"200\" y=\"100\"/><node x=\"250\" y=\"140\"/>" +
                              "</ContortHelper.TeleportationTrigger>");
            Assert.True(StepUntil(() => Host.Player.X == 204f, 30));
            // The first node (200, 100) gives the position (204, 110), the second node (250, 140)
            // the respawn point (254, 144), and Set writes the modifiers (123, -50) straight into
            // the speed.
            Assert.Equal(("a", new Vector2(204f, 110f), new Vector2(123f, -50f), new Vector2(254f, 144f)),
                (Host.Level.Session.Level, Host.Player.Position, Host.Player.Speed, Host.Level.Session.RespawnPoint.Value));

            // With the camera's change off, the camera stays where it was, in a room away from the map's origin too.
            Host.Play(Room("a", 400, "", "<ContortHelper.TeleportationTrigger id=\"3\" x=\"16\" y=\"120\" width=\"64\" height=\"48\" " +
                                         "changeCameraX=\"false\" changeCameraY=\"false\"><node x=\"200\" y=\"100\"/></ContortHelper.TeleportationTrigger>"));
            // Read before stepping, so the check below compares against the camera from before the
            // teleport.
            Vector2 camera = Host.Level.Camera.Position;
            // In this room at x 400 the node at local 200 lands the player at world X 604.
            Assert.True(StepUntil(() => Host.Player.X == 604f, 30));
            Assert.Equal(camera, Host.Level.Camera.Position);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TeleportRemembersDashesAndFacingAcrossTheLoadWhenAsked(bool remember) {
            // The trigger is above the spawn: the player dashes up and left into it and is teleported in the air.
            Host.Play(Room("a", 0, "", "<ContortHelper.TeleportationTrigger id=\"3\" x=\"0\" y=\"100\" width=\"80\" height=\"30\" roomName=\"b\" " +
                                       $"targetTag=\"t\" rememberDashes=\"{remember}\" rememberFacing=\"{remember}\"/>") +
                      Room("b", 400, "<ContortHelper.TeleportationTarget id=\"4\" x=\"200\" y=\"140\" targetTag=\"t\"/>"));
            Host.Step(2);
            Assert.True(StepUntil(() => Host.Level.Session.Level == "b", 30, Keys.Up, Keys.Left, Keys.X));
            // After the dash the player has 0 dashes and faces left, and remembering keeps that;
            // otherwise the load leaves 1 dash and facing right.
            Assert.Equal(remember ? (0, Facings.Left) : (1, Facings.Right), (Host.Player.Dashes, Host.Player.Facing));
        }

        [Fact]
        public void GoldenOnlyTeleportWaitsForTheGoldenThenGoesToTheGoldenRoom() {
            // Room c at x 800 is passed as an extra room, the target of roomNameForGolden.
            PlayTeleport("onlyInvokeWithGolden=\"true\" roomNameForGolden=\"c\"", Room("c", 800));
            Host.Step(20);
            // Twenty frames standing in the trigger without the golden leave the player in room a.
            Assert.Equal("a", Host.Level.Session.Level);
            Host.Level.Session.GrabbedGolden = true;
            // The player is already inside the trigger, so no new enter happens by itself; OnEnter
            // is called by hand once the golden is grabbed.
            Host.Get<TeleportationTrigger>().OnEnter(Host.Player);
            // With the golden the player goes to room c rather than to roomName b.
            Assert.True(StepUntil(() => Host.Level.Session.Level == "c", 30));
        }

        /// <summary>
        /// No flash output appears in either row: with the setting off the flash is left out while
        /// the shake still runs, and noEffects leaves out both even with the setting on.
        /// </summary>
        [Theory]
        [InlineData(false, false, true)]
        [InlineData(true, true, false)]
        public void TeleportEffectsFollowTheirSettingAndNoEffects(bool flashSetting, bool noEffects, bool shake) {
            Host.Start();
            try {
                // Settings is static module state, so the finally block sets FlashEffects back to
                // true for the tests that expect a flash.
                ContortModule.Settings.FlashEffects = flashSetting;
                PlayTeleport($"useFlash=\"true\" screenShake=\"0.2\" noEffects=\"{noEffects}\"");
                string output = Host.Output(() => StepUntil(() => Host.Level.Session.Level == "b", 30));
                Assert.Equal((false, shake), (output.Contains("flash:"), output.Contains("shake:")));
            } finally {
                ContortModule.Settings.FlashEffects = true;
            }
        }

        // ---- hi-res snow ----

        [Fact]
        public void ParticleBackdropShowsSnowInItsRoomAndFadesItOutElsewhere() {
            // The backdrop is limited to room a, with alpha 0.8 and a fade of 0.2 seconds.
            Host.Play(Room("a", 0) + Room("b", 400), "",
                "<Backgrounds><ContortHelper.HighResolutionParticleBackdrop only=\"a\" alpha=\"0.8\" duration=\"0.2\"/></Backgrounds>");
            // Twenty frames are longer than the 0.2 second fade, so the snow has reached full
            // alpha.
            Host.Step(20);
            Assert.IsType<BetterHiresSnow>(Host.Level.HiresSnow);
            Assert.Equal(0.8f, Host.Level.HiresSnow.Alpha);
            // Changing Session.Level directly makes the backdrop act as if the player were in room
            // b, with no room transition.
            Host.Level.Session.Level = "b";
            Host.Step(3);
            // Three frames into the 0.2 second fade the alpha lies between full and zero.
            Assert.InRange(Host.Level.HiresSnow.Alpha, 0.01f, 0.79f);
            Host.Step(20);
            // Once faded out, the snow is taken off the level rather than left at zero alpha.
            Assert.Null(Host.Level.HiresSnow);

            // Without a player (dead, or not back yet) the snow comes at once, and goes only once the player is back.
            Player player = Host.Player;
            // With no player in the level the backdrop skips the fade.
            Host.Level.Remove(player);
            Host.Level.Session.Level = "a";
            Host.Step(3);
            Assert.Equal(0.8f, Host.Level.HiresSnow.Alpha);
            Host.Level.Session.Level = "b";
            Host.Step(20);
            // Still no player, so the snow keeps full alpha even though the session is in room b.
            Assert.Equal(0.8f, Host.Level.HiresSnow.Alpha);
            Host.Level.Add(player);
            Host.Step(20);
            // With the player back the fade out runs and the snow is removed.
            Assert.Null(Host.Level.HiresSnow);
        }

        [Fact]
        public void HiresSnowTriggerFadesSnowInAndRevertsItOnLeave() {
            // revertOnLeave restores what was there before the trigger acted, and here that is no
            // snow at all.
            Host.PlayRoom("", AtSpawn("ContortHelper.HiresSnowTrigger", "alpha=\"0.6\" particleAlpha=\"1\" duration=\"0.2\" move=\"true\" revertOnLeave=\"true\""));
            Host.Step(20);
            Assert.Equal(0.6f, Host.Level.HiresSnow.Alpha);
            // Holding Right walks the player out of the trigger; leaving reverts the snow to none.
            Assert.True(StepUntil(() => Host.Level.HiresSnow == null, 120, Keys.Right));
            // The trigger's right edge is at x 80, so the player really left it.
            Assert.True(Host.Player.X > 80f);
        }

        [Fact]
        public void HiresSnowTriggerRemoveTakesTheSnowAway() {
            Host.PlayRoom("", AtSpawn("ContortHelper.HiresSnowTrigger", "remove=\"true\""));
            // Set after the room starts, so the snow already exists when the trigger around the
            // spawn acts on it.
            Host.Level.HiresSnow = new HiresSnow();
            Host.Step(3);
            Assert.Null(Host.Level.HiresSnow);
        }

        // ---- patched camera triggers ----

        [Theory]
        [InlineData("PatchedCameraOffsetTrigger", "cameraX=\"1\" cameraY=\"-1\"")]
        [InlineData("PatchedCameraTargetTrigger", "lerpStrength=\"1\"")]
        [InlineData("PatchedCameraAdvanceTargetTrigger", "lerpStrengthX=\"1\" lerpStrengthY=\"1\"")]
        [InlineData("PatchedSmoothCameraOffsetTrigger", "offsetXFrom=\"1\" offsetXTo=\"1\"")]
        public void PatchedCameraTriggerActsForALivePlayerAndNotForADeadOne(string name, string attributes) {
            Host.PlayRoom("", AtSpawn("ContortHelper." + name, attributes));
            Host.Step(2);
            // The tuples differ unless both values are zero, so each trigger must change either
            // the level's camera offset or the player's anchor lerp.
            Assert.NotEqual((Vector2.Zero, Vector2.Zero), (Host.Level.CameraOffset, Host.Player.CameraAnchorLerp));
            // Cleared so that any change made for the dead player would show.
            Host.Level.CameraOffset = Vector2.Zero;
            // A player never added to the level, with its lerp set to One as a marker.
            Player dead = new Player(new Vector2(40f, 160f), PlayerSpriteMode.Madeline) { CameraAnchorLerp = Vector2.One };
            dead.Die(Vector2.Zero);
            Trigger trigger = Host.Level.Entities.OfType<Trigger>().Single(t => t.GetType().Name == name);
            trigger.OnEnter(dead);
            trigger.OnStay(dead);
            trigger.OnLeave(dead);
            // Nothing is touched for the dead player: the offset stays zero, the anchor zero and
            // the lerp still One.
            Assert.Equal((Vector2.Zero, Vector2.Zero, Vector2.One), (Host.Level.CameraOffset, dead.CameraAnchor, dead.CameraAnchorLerp));
        }

        // ---- wind ----

        [Fact]
        public void WindTriggerSetsTheLevelsWindAndItsControllersTarget() {
            Host.PlayRoom("", AtSpawn("ContortHelper.WindModifierTrigger", "windX=\"400\" windY=\"-20\""));
            Host.Step(20);
            WindController controller = Host.Level.Entities.OfType<WindController>().Single();
            // targetSpeed is a private instance field of WindController, so it is read through
            // reflection.
            object target = typeof(WindController).GetField("targetSpeed", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
            // Both the level's wind and the controller's target must equal the trigger's (400,
            // -20).
            Assert.Equal((new Vector2(400f, -20f), new Vector2(400f, -20f)), (Host.Level.Wind, (Vector2) target));
        }

        // ---- trigger bases (their subclasses below, placed by their map names) ----

        [Theory]
        [InlineData("Counting")]
        [InlineData("CountingCoroutine")]
        public void TriggerBaseWaitsForItsDelayAndAllNeededFlagsThenAddsItsFlags(string name) {
            // The needed flags are written with a space after the comma and the flags to add
            // without one; both must split into single names. A delay of 0.25 seconds is 15
            // frames.
            string trigger = AtSpawn("ContortTriggersTests." + name, "delay=\"0.25\" neededFlags=\"a, b\" flagsAfterInvoke=\"x,y\"");
            CountingTrigger.Count = 0;
            // Only flag a is set, so nothing runs and no flag is added even after 30 frames, twice
            // the delay.
            Host.PlayRoom("", trigger).Session.Flags.Add("a");
            Host.Step(30);
            Assert.Equal((0, false), (CountingTrigger.Count, Host.Level.Session.Flags.Contains("x")));
            Host.PlayRoom("", trigger).Session.Flags.UnionWith(new[] { "a", "b" });
            Host.Step(5);
            // Five frames are still inside the 15 frame delay.
            Assert.Equal(0, CountingTrigger.Count);
            Host.Step(20);
            // After 25 frames the routine has run once and both flags x and y are in the session.
            Assert.Equal((1, true), (CountingTrigger.Count, Host.Level.Session.Flags.IsSupersetOf(new[] { "x", "y" })));
        }

        [Theory]
        [InlineData("Counting", true)]
        [InlineData("Counting", false)]
        [InlineData("CountingCoroutine", true)]
        [InlineData("CountingCoroutine", false)]
        public void OneUseTriggerGoesAndAPersistentOneIsNotLoadedAgain(string name, bool persistent) {
            CountingTrigger.Count = 0;
            Host.PlayRoom("", AtSpawn("ContortTriggersTests." + name, $"oneUse=\"true\" persistent=\"{persistent}\""));
            Host.Step(5);
            // After one run the one-use trigger has removed itself, leaving no trigger in the
            // room.
            Assert.Equal((1, 0), (CountingTrigger.Count, Host.Level.Entities.Count(e => e is Trigger)));
            Reload();
            // A persistent trigger's ID stays in Session.DoNotLoad, so it is not loaded again; a
            // non-persistent one comes back with the room.
            Assert.Equal(persistent ? 0 : 1, Host.Level.Entities.Count(e => e is Trigger));
        }

        [Theory]
        [InlineData("Counting")]
        [InlineData("CountingCoroutine")]
        public void TriggerBaseNotOccurringOnEnterRunsOnLeave(string name) {
            CountingTrigger.Count = 0;
            // With occurOnEnter off, standing inside from the start runs nothing.
            Host.PlayRoom("", AtSpawn("ContortTriggersTests." + name, "occurOnEnter=\"false\""));
            Host.Step(5);
            Assert.Equal(0, CountingTrigger.Count);
            Assert.True(StepUntil(() => CountingTrigger.Count == 1, 120, Keys.Right));
            // The trigger spans x 16 to 80, so the count rose only once the player's left edge was
            // out of it.
            Assert.True(Host.Player.Left >= 80f);
        }

        [Fact]
        public void StayTriggerRunsEachFrameInsideAndAOneUsePersistentOneGoesForGoodOnLeave() {
            CountingTrigger.Count = 0;
            Host.PlayRoom("", AtSpawn("ContortTriggersTests.Stay", "oneUse=\"true\" persistent=\"true\""));
            Host.Step(5);
            // OnStay counts once per frame from the first, so five frames give five.
            Assert.Equal(5, CountingTrigger.Count);
            Assert.True(StepUntil(() => Host.Count<CountingStayTrigger>() == 0, 120, Keys.Right));
            // The trigger placed with id 3 is recorded in DoNotLoad as 10000003, its ID in the
            // level.
            Assert.Contains(new EntityID("a", 10000003), Host.Level.Session.DoNotLoad);
            Reload();
            // Being in DoNotLoad, the trigger is not loaded again.
            Assert.Equal(0, Host.Count<CountingStayTrigger>());
        }

        [Fact]
        public void StorageTriggerSetsItsIndexAndARemovingOneTakesItOut() {
            // Store is static, so entries from another test are cleared first.
            StringStorageTrigger.Store.Clear();
            // The second trigger, at x 120 to 136, removes key k; walking into it empties the
            // store.
            Host.PlayRoom("", AtSpawn("ContortTriggersTests.Storage", "index=\"k\" state=\"v\"") +
                              "<ContortTriggersTests.Storage id=\"4\" x=\"120\" y=\"120\" width=\"16\" height=\"48\" index=\"k\" removeKey=\"true\"/>");
            Host.Step(3);
            // The first trigger, entered at spawn, stores the state attribute v under index k.
            Assert.Equal("v", StringStorageTrigger.Store["k"]);
            Assert.True(StepUntil(() => StringStorageTrigger.Store.Count == 0, 120, Keys.Right));
        }

        // ---- attribute helpers ----

        [Fact]
        public void AttributeHelpersReadEachTypeAndFallBackToTheirDefaults() {
            Host.Start();
            // Each attribute tests a parsing rule: a hex colour, a colour list with one bad entry,
            // an easer name with a leading space and lower-case first letter, a negative depth, a
            // spaced list, a value no int parser reads, a vector with only X given, an axis letter
            // before the name, and a comma list of texture paths.
            const string attributes = "c=\"#FF8000\" cs=\"ff0000, nope\" e=\" cubeInOut\" d=\"-50\" l=\"a, b\" n=\"1,x\" vX=\"1.5\" Xp=\"2\" t=\"p/a, p/b\"";
            EntityData data = Data(attributes), empty = Data("");
            BinaryPacker.Element element = Element(attributes), none = Element("");
            Color orange = new Color(255, 128, 0);
            // Returns the string's length, so a result of 3 shows the raw text "1,x" was handed to
            // it.
            Func<string, int> length = s => s.Length;

            // #FF8000 is (255, 128, 0); vX gives X 1.5 while Y falls back to 9; with the final
            // true the axis letter comes first, so Xp gives X 2 and Y, having no Yp, falls back to
            // 9.
            Assert.Equal((orange, Ease.CubeInOut, -50, 3, new Vector2(1.5f, 9f), new Vector2(2f, 9f)),
                (data.Color("c"), data.Easer("e"), data.Depth("d"), data.Func("n", 0, length), data.Vector2("v", 0f, 9f), data.Vector2("p", 0f, 9f, "X", "Y", true)));
            // With no attributes every helper returns the default it was given.
            Assert.Equal((Color.Blue, Ease.Linear, 7, -1, new Vector2(0f, 9f)),
                (empty.Color("c", Color.Blue), empty.Easer("e", Ease.Linear), empty.Depth("d", 7), empty.Func("n", -1, length), empty.Vector2("v", 0f, 9f)));
            // The unreadable "nope" becomes White rather than being dropped.
            Assert.Equal(new[] { Color.Red, Color.White }, data.Colors("cs"));
            // Entries are split on commas and trimmed.
            Assert.Equal(new[] { "a", "b" }, data.EnumerableParse("l"));
            // Textures splits the paths and returns one texture for each.
            Assert.Equal(new[] { "p/a", "p/b" }, data.Textures(OVR.Atlas, "t", "d").Select(t => t.AtlasPath));
            // With nothing set, Colors and EnumerableParse give empty sequences while Textures
            // gives one texture at the default path.
            Assert.Equal((0, 0, "d"), (empty.Colors("cs").Count(), empty.EnumerableParse("l").Count(), empty.Textures(OVR.Atlas, "t", "d").Single().AtlasPath));

            // int.Parse throws on "1,x", so the AttrEnumerableOfFunc result of 3 below is the
            // length parser's.
            Func<string, int>[] parsers = { int.Parse, length };
            // The element form reads the same values as EntityData, except that AttrTexture keeps
            // the whole "p/a, p/b" as one path.
            Assert.Equal((orange, Ease.CubeInOut, -50, 3, 3, new Vector2(1.5f, 9f), "p/a, p/b"),
                (element.AttrColor("c"), element.AttrEaser("e"), element.AttrDepth("d"), element.AttrDelegate("n", 0, length),
                 element.AttrEnumerableOfFunc("n", 0, parsers), element.AttrVector2("v", 0f, 9f), element.AttrTexture(OVR.Atlas, "t", "d").AtlasPath));
            Assert.Equal((Color.Blue, Ease.Linear, 7, -1, -1, new Vector2(0f, 9f), "d"),
                (none.AttrColor("c", Color.Blue), none.AttrEaser("e", Ease.Linear), none.AttrDepth("d", 7), none.AttrDelegate("n", -1, length),
                 none.AttrEnumerableOfFunc("n", -1, parsers), none.AttrVector2("v", 0f, 9f), none.AttrTexture(OVR.Atlas, "t", "d").AtlasPath));
            Assert.Equal(new[] { Color.Red, Color.White }, element.AttrColors("cs"));
            // The readable 1 is kept and the unreadable x takes the fallback -1.
            Assert.Equal(new[] { 1, -1 }, element.AttrEnumerableParse("n", null, -1));
            // With nothing set, the given default sequence is returned.
            Assert.Equal(new[] { Color.Blue }, none.AttrColors("cs", new[] { Color.Blue }));
            Assert.Equal(new[] { 5 }, none.AttrEnumerableParse("n", new[] { 5 }, -1));
        }
    }

    /// <summary>
    /// Count is static and shared with the coroutine and stay subclasses, so each test that reads
    /// it resets it first.
    /// </summary>
    [CustomEntity("ContortTriggersTests/Counting")]
    public class CountingTrigger : AbstractTrigger {
        public static int Count;
        public CountingTrigger(EntityData data, Vector2 offset, EntityID id) : base(data, offset, id) { }
        public override void Routine() => Count++;
    }

    [CustomEntity("ContortTriggersTests/CountingCoroutine")]
    public class CountingCoroutineTrigger : AbstractCoroutineTrigger {
        public CountingCoroutineTrigger(EntityData data, Vector2 offset, EntityID id) : base(data, offset, id) { }

        /// <summary>
        /// Increments and ends at once, so the coroutine base is checked against the same counts as
        /// the plain one.
        /// </summary>
        public override IEnumerator Routine() {
            CountingTrigger.Count++;
            yield break;
        }
    }

    [CustomEntity("ContortTriggersTests/Stay")]
    public class CountingStayTrigger : AbstractStayTrigger {
        public CountingStayTrigger(EntityData data, Vector2 offset, EntityID id) : base(data, offset, id) { }
        public override void OnStay(Player player) => CountingTrigger.Count++;
    }

    [CustomEntity("ContortTriggersTests/Storage")]
    public class StringStorageTrigger : AbstractStorageTrigger<string> {
        /// <summary>
        /// Static, so it holds across rooms and tests until cleared.
        /// </summary>
        public static readonly Dictionary<string, string> Store = new Dictionary<string, string>();
        public StringStorageTrigger(EntityData data, Vector2 offset, EntityID id) : base(data, offset, id) { }
        protected override string RetrieveState(EntityData data) => data.Attr("state");
        protected override Dictionary<string, string> Dictionary() => Store;
    }
}
