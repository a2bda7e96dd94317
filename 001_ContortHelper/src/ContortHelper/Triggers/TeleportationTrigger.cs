using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;
using MathHelper = Microsoft.Xna.Framework.MathHelper;

namespace ContortHelper {
    /// <summary>
    /// All nine entity names map to this class and read the same attributes.
    /// </summary>
    [CustomEntity(
        "ContortHelper/TeleportationTriggerLevel5",
        "ContortHelper/TeleportationTriggerLevel4",
        "ContortHelper/TeleportationTriggerLevel3",
        "ContortHelper/TeleportationTriggerLevel2",
        "ContortHelper/TeleportationTriggerLevel1",
        "ContortHelper/TeleportationTrigger",
        "ContortHelper/TeleportationTriggerMinimal",
        "ContortHelper/TeleportationTriggerSimple",
        "ContortHelper/TeleportationTriggerDetailed"
        )]
    public class TeleportationTrigger : AbstractCoroutineTrigger {
        /// <summary>
        /// The specified room.
        /// Can be set to <c>null</c> or empty if <see cref="TargetTag"/> is used or you intent to change the session's <see cref="LevelData.SpawnInTransition"/> or end the game.
        /// May throw <see cref="NullReferenceException"/> if the map or room don't exist which will forcefully softcrash the game (without the game being in Debug Mode).
        /// </summary>
        private readonly string roomName;

        /// <summary>
        /// The room to use when the player has the golden while going through the trigger.
        /// Can be set to <c>null</c> or empty if not used or you intent to change the session's <see cref="LevelData.SpawnInTransition"/> or end the game.
        /// </summary>
        private readonly string roomNameForGolden;
        
        /// <summary>
        /// The specified target tag for use with this trigger.
        /// Is <c>null</c> or empty if the trigger is to not use it.
        /// </summary>
        private readonly string targetTag;
        
        /// <summary>
        /// The music FMOD event path to use when emerging and assigned.
        /// </summary>
        private readonly string musicEvent;
        
        /// <summary>
        /// The "ambience" FMOD event path to use when emerging and assigned.
        /// </summary>
        private readonly string ambienceEvent;
        
        /// <summary>
        /// The "jinglexistential" FMOD event path to use when this trigger has been entered and going through this trigger (man im running out of puns here).
        /// </summary>
        private readonly string startAudioEvent;
        
        /// <summary>
        /// The "glitch" FMOD event path to use within this trigger.
        /// </summary>
        private readonly string transitionAudioEvent;
        
        /// <summary>
        /// The "completefabric" FMOD event path to use when this trigger has emerged from it.
        /// </summary>
        private readonly string endAudioEvent;

        /// <summary>
        /// The duration that the player takes to get warped in and out.
        /// </summary>
        private readonly float startDuration;
        
        /// <summary>
        /// The multiplier to use for the glitch (e.g. going from 0.05f to 0.25f).
        /// </summary>
        private readonly float glitchMultiplier;
        
        /// <summary>
        /// The amount of time to let the glitch take to go from 0 to <see cref="glitchMultiplier"/>.
        /// </summary>
        private readonly float startGlitchDuration;

        /// <summary>
        /// The amount of time to let the glitch take to go from <see cref="glitchMultiplier"/> to 0.
        /// </summary>
        private readonly float endGlitchDuration;

        /// <summary>
        /// The amount of time the glitch activity takes to activate once on <see cref="Routine"/>.
        /// </summary>
        private readonly float glitchDelay;
        
        /// <summary>
        /// The easer to go from 0 to <see cref="glitchMultiplier"/>.
        /// </summary>
        private readonly Ease.Easer startGlitchEaser;
        
        /// <summary>
        /// The easer to go from <see cref="glitchMultiplier"/> to 0.
        /// </summary>
        private readonly Ease.Easer endGlitchEaser;
        
        /// <summary>
        /// The multiplier to use for the distorted visuals (e.g. going from 0.05f to 0.25f).
        /// </summary>
        private readonly float anxietyMultiplier;
        
        /// <summary>
        /// The amount of time to let the distorted visuals take to go from 0 to <see cref="anxietyMultiplier"/>.
        /// </summary>
        private readonly float startAnxietyDuration;

        /// <summary>
        /// The amount of time to let the distorted visuals take to go from <see cref="anxietyMultiplier"/> to 0.
        /// </summary>
        private readonly float endAnxietyDuration;

        /// <summary>
        /// The amount of time the distorted visuals take to activate once on <see cref="Routine"/>.
        /// </summary>
        private readonly float anxietyDelay;
        
        /// <summary>
        /// The easer to go from 0 to <see cref="anxietyMultiplier"/>.
        /// </summary>
        private readonly Ease.Easer startAnxietyEaser;
        
        /// <summary>
        /// The easer to go from <see cref="anxietyMultiplier"/> to 0.
        /// </summary>
        private readonly Ease.Easer endAnxietyEaser;
        
        /// <summary>
        /// The rumble strength to apply; This will be ignored if <see cref="useRumble"/> is <c>false</c> and will be redirected to <see cref="specificRumbleStrength"/> if that value isn't 0.0f
        /// </summary>
        private readonly RumbleStrength rumbleStrength;
        
        /// <summary>
        /// The rumble length to apply; This will be ignored if <see cref="useRumble"/> is <c>false</c> and will be redirected to <see cref="specificRumbleLength"/> if that value isn't 0.0f
        /// </summary>
        private readonly RumbleLength rumbleLength;
        
        /// <summary>
        /// If <see cref="useRumble"/> is <c>false</c> or the <c>rumbleStrength</c> of this TeleportationTrigger is set to <c>"none"</c>, then this will always be the chosen rumble strength.
        /// Does not work with <see cref="RumbleStrength"/>, however if set to 0.0f, then <see cref="rumbleStrength"/> will be used.
        /// </summary>
        private readonly float specificRumbleStrength;
        
        /// <summary>
        /// If <see cref="useRumble"/> is <c>false</c> or the <c>rumbleLength</c> of this TeleportationTrigger is set to <c>"none"</c>, then this will always be the chosen rumble length.
        /// Does not work with <see cref="RumbleLength"/>, however if set to 0.0f, then <see cref="rumbleLength"/> will be used.
        /// </summary>
        private readonly float specificRumbleLength;
        
        /// <summary>
        /// The amount of screen shake.
        /// </summary>
        private readonly float screenShake;

        /// <summary>
        /// The direction at which the screen shake should go.
        /// </summary>
        private readonly Vector2 screenShakeDirection;

        /// <summary>
        /// Whether to use <see cref="Level.DirectionalShake(Vector2, float)"/> over <see cref="Level.Shake(float)"/>.
        /// </summary>
        private readonly bool useDirectionalShake;
        
        /// <summary>
        /// The frozen state amount.
        /// </summary>
        private readonly float screenFreeze;
        
        /// <summary>
        /// Whether to invoke spawning 2 <see cref="LightningStrike"/>.
        /// </summary>
        private readonly bool useLightningStrike;
        
        /// <summary>
        /// The color for the flash effect, must be a <see cref="Color"/> or it'll throw exceptions.
        /// </summary>
        private readonly Color flashColor;

        /// <summary>
        /// The opacity to use when flashing.
        /// </summary>
        private readonly float flashColorAlpha;

        /// <summary>
        /// Whether to flash over the player or behind the player.
        /// </summary>
        private readonly bool flashOverPlayer;
        
        /// <summary>
        /// Whether to use <see cref="Level.Flash(Color, bool)"/>.
        /// </summary>
        private readonly bool useFlash;
        
        /// <summary>
        /// Whether to use <see cref="Level.DoScreenWipe(bool, Action, bool)"/> with the value being <c>true</c>.
        /// </summary>
        private readonly bool useStartScreenWipe;
        
        /// <summary>
        /// Whether to use <see cref="Level.DoScreenWipe(bool, Action, bool)"/> with the value being set to <c>false</c>.
        /// </summary>
        private readonly bool useEndScreenWipe;

        /// <summary>
        /// Whether to change the player's X position.
        /// </summary>
        /// <remarks>This will still allow for smooth room transitions to get the player walking to the next room if <see cref="roomName"/> is provided.</remarks>
        private readonly bool changePlayerX;

        /// <summary>
        /// Whether to change the player's Y position.
        /// </summary>
        /// <remarks>This will still allow for smooth room transitions to get the player walking to the next room if <see cref="roomName"/> is provided.</remarks>
        private readonly bool changePlayerY;

        /// <summary>
        /// Toggle whether to change the camera's X position.
        /// Useful if you want to position the camera afterwards with other entities.
        /// </summary>
        private readonly bool changeCameraX;

        /// <summary>
        /// Toggle whether to change the camera's Y position.
        /// Useful if you want to position the camera afterwards with other entities.
        /// </summary>
        private readonly bool changeCameraY;
        
        /// <summary>
        /// Allow the trigger to remember the dashes before going through <see cref="TeleportationTarget"/>.
        /// </summary>
        private readonly bool rememberDashes;
        
        /// <summary>
        /// Allow the trigger to remember the facing direction of the player before going through <see cref="TeleportationTarget"/>.
        /// </summary>
        private readonly bool rememberFacing;
        
        /// <summary>
        /// The modifier to use to change <see cref="Player.Speed"/> or <see cref="Speed"/> after going through <see cref="TeleportationTarget"/>.
        /// </summary>
        /// <remarks>The value is also applied to <see cref="ArithmeticOperations.Addition"/> - this type of modifier can be used to stop certain movement actions but not alter them completely.</remarks>
        private readonly Vector2 momentumModifier;

        /// <summary>
        /// The <see cref="ArithmeticOperations"/> to use with <see cref="momentumModifier"/>.
        /// </summary>
        private readonly ArithmeticOperations momentumOperation;
        
        /// <summary>
        /// Whether to use the momentum modifier in the X field of <see cref="Player.Speed"/> or <see cref="Speed"/>.
        /// </summary>
        private readonly bool momentumOnlyX;
        
        /// <summary>
        /// Whether to use the momentum modifier in the Y field of <see cref="Player.Speed"/> or <see cref="Speed"/>.
        /// </summary>
        private readonly bool momentumOnlyY;
        
        /// <summary>
        /// Whether to set the spawn point to the closest spawn position instead of using <see cref="targetPosition"/>.
        /// This only applies when <see cref="targetPosition"/> is specified.
        /// </summary>
        private readonly bool spawnPointIsNearestSpawn;
        
        /// <summary>
        /// Whether the player must have the gold stolen before invoking this.
        /// </summary>
        private readonly bool onlyInvokeWithGolden;
        
        /// <summary>
        /// Whether to set the camera to the old position instead of using <see cref="Level.Camera"/> to allow the camera to smoothly pan to the player when needed.
        /// </summary>
        private readonly bool useLegacyCamera;
        
        /// <summary>
        /// Whether to reload the room when using this trigger.
        /// </summary>
        /// <remarks>Cannot be used with <see cref="TeleportationTriggerMinimal"/>.</remarks>
        private readonly bool reloadRoom;
        
        /// <summary>
        /// Whether to use any effects at all (e.,g. <see cref="ScreenBehaviours"/> or <see cref="Player"/> properties or <see cref="Player.Speed"/> modifications).
        /// </summary>
        private readonly bool noEffects;
        
        /// <summary>
        /// The position for the player and/or camera to go to after going through <see cref="TeleportationTarget"/>.
        /// </summary>
        /// <remarks>this may cause exceptions if <see cref="roomName"/> isn't specified and <see cref="targetTag"/> exists instead.</remarks>
        private readonly Vector2? toTeleportTo;

        /// <summary>
        /// The position for the player to respawn to when dying after going through <see cref="TeleportationTarget"/>.
        /// </summary>
        /// <remarks>this may cause exceptions if <see cref="roomName"/> isn't specified and <see cref="targetTag"/> exists instead.</remarks>
        private readonly Vector2? toSpawnTo;
        
        /// <summary>
        /// Starts true and is cleared by the constructor when either rumble attribute is "none".
        /// </summary>
        private readonly bool useRumble = true;
        
        /// <summary>
        /// Set while Routine is in progress so that a second run exits at once; LockRoom also loops
        /// while it is set.
        /// </summary>
        private bool active;

        public TeleportationTrigger(EntityData data, Vector2 offset, EntityID id) : base(data, offset, id) {
            // Overrides any "delay" read by the base constructor, so the only wait before
            // teleporting is startDuration.
            this.Delay = 0.0f;
            this.roomName = data.Attr("roomName", null);
            this.roomNameForGolden = data.Attr("roomNameForGolden", null);
            this.targetTag = data.Attr("targetTag", null);
            this.musicEvent = data.Attr("musicEvent", null);
            this.ambienceEvent = data.Attr("ambienceEvent", null);
            this.startAudioEvent = data.Attr("startAudioEvent", null);
            this.transitionAudioEvent = data.Attr("transitionAudioEvent", @"event:/new_content/game/10_farewell/glitch_short");
            this.endAudioEvent = data.Attr("endAudioEvent", null);
            this.startDuration = data.Float("startDuration", 0.1f);
            // Kept local because it only serves as the default for the end glitch and end
            // distortion durations.
            float endDuration = data.Float("endDuration", 0.3f);
            this.glitchMultiplier = data.Float("glitchMultiplier", 0.5f);
            // Start durations default to startDuration, so by default the fade-in lasts as long as
            // the wait before teleporting.
            this.startGlitchDuration = data.Float("startGlitchDuration", this.startDuration);
            this.endGlitchDuration = data.Float("endGlitchDuration", endDuration);
            this.glitchDelay = data.Float("glitchDelay", 0.0f);
            this.startGlitchEaser = EntityDatas.Easer(data, "startGlitchEaser", Ease.Linear);
            this.endGlitchEaser = EntityDatas.Easer(data, "endGlitchEaser", Ease.Linear);
            this.anxietyMultiplier = data.Float("anxietyMultiplier", 0.25f);
            this.startAnxietyDuration = data.Float("startAnxietyDuration", this.startDuration);
            this.endAnxietyDuration = data.Float("endAnxietyDuration", endDuration);
            this.anxietyDelay = data.Float("anxietyDelay", 0.0f);
            this.startAnxietyEaser = EntityDatas.Easer(data, "startAnxietyEaser", Ease.Linear);
            this.endAnxietyEaser = EntityDatas.Easer(data, "endAnxietyEaser", Ease.Linear);
            // Rumble is on only if neither attribute equals "none" in any case. A missing
            // attribute reads as an empty string and counts as not "none". When rumble is off, the
            // two enum fields keep their default values.
            switch (!data.Attr("rumbleStrength", "").Equals("none", StringComparison.OrdinalIgnoreCase) &&
                    !data.Attr("rumbleLength", "").Equals("none", StringComparison.OrdinalIgnoreCase)) {
                case true:
                    this.rumbleStrength = data.Enum("rumbleStrength", RumbleStrength.Light);
                    this.rumbleLength = data.Enum("rumbleLength", RumbleLength.Short);
                    break;
                default:
                    this.useRumble = false;
                    break;
            }
            // Any nonzero specific value switches the end-of-frame rumble to Input.RumbleSpecific.
            this.specificRumbleStrength = data.Float("specificRumbleStrength", 0.0f);
            this.specificRumbleLength = data.Float("specificRumbleLength", 0.0f);
            this.screenShake = data.Float("screenShake", 0.0f);
            this.screenShakeDirection = EntityDatas.Vector2(data,"screenShakeDirection", 1.0f, 1.0f, "X", "Y", false);
            this.useDirectionalShake = data.Bool("useDirectionalShake");
            this.screenFreeze = data.Float("screenFreeze", 0.0f);
            this.useLightningStrike = data.Bool("useLightningStrike");
            this.flashColor = EntityDatas.Color(data, "flashColor", Color.White);
            this.flashColorAlpha = data.Float("flashColorAlpha", 1.0f);
            this.flashOverPlayer = data.Bool("flashOverPlayer");
            this.useFlash = data.Bool("useFlash");
            this.useStartScreenWipe = data.Bool("useStartScreenWipe");
            this.useEndScreenWipe = data.Bool("useEndScreenWipe");
            this.changePlayerX = data.Bool("changePlayerX", true);
            this.changePlayerY = data.Bool("changePlayerY", true);
            this.changeCameraX = data.Bool("changeCameraX", true);
            this.changeCameraY = data.Bool("changeCameraY", true);
            this.rememberDashes = data.Bool("rememberDashes", true);
            this.rememberFacing = data.Bool("rememberFacing", true);
            this.momentumModifier = EntityDatas.Vector2(data, "momentumModifier", 0.0f, 0.0f, "X", "Y", false);
            this.momentumOperation = data.Enum("momentumOperation", ArithmeticOperations.Addition);
            this.momentumOnlyX = data.Bool("momentumOnlyX");
            this.momentumOnlyY = data.Bool("momentumOnlyY");
            this.spawnPointIsNearestSpawn = data.Bool("spawnPointIsNearestSpawn");
            this.onlyInvokeWithGolden = data.Bool("onlyInvokeWithGolden");
            this.useLegacyCamera = data.Bool("useLegacyCamera");
            this.reloadRoom = data.Bool("reloadRoom", true);
            this.noEffects = data.Bool("noEffects");
            // The first node, shifted by (4, 4), is the teleport target; e.g. a node at (100, 60)
            // gives (104, 64). With no such node the exception is swallowed and the field stays
            // null, which selects the tag or spawn path in Routine.
            try { this.toTeleportTo = data.NodesOffset(offset)[0] + new Vector2(4.0f, 4.0f); } catch { /* ignored */ }
            // The second node is the respawn point. Without it, toSpawnTo stays null and Routine
            // picks the respawn another way.
            try { this.toSpawnTo = data.NodesOffset(offset)[1] + new Vector2(4.0f, 4.0f); } catch { /* ignored */ }
        }

        /// <summary>
        /// The method that's invoked after <see cref="Routine"/> as separate action while the room data is changing.
        /// </summary>
        /// <param name="player">The player to use.</param>
        protected virtual void AfterTeleporting(Player player) { }

        /// <summary>
        /// The main method for handling past the change of lvels in <see cref="Routine"/>.
        /// </summary>
        /// <param name="player">The player to hold onto.</param>
        /// <param name="bounds">The bounds to hold the player within.</param>
        /// <returns>An <see cref="T:System.Collections.IEnumerator" /> in order to yield within the task.</returns>
        private IEnumerator LockRoom(Player player, Rectangle bounds) {
            // A missing or dead player is not held at all.
            if (player == null || player.Dead)
                yield break;
            // Checks once per frame while active. The switch corrects at most one edge per frame,
            // in the order left, right, top, bottom.
            while (this.active) {
                switch (player) {
                    case var _ when player.Left < bounds.Left:
                        player.Left = bounds.Left;
                        player.OnBoundsH();
                        break;
                    case var _ when player.Right > bounds.Right:
                        player.Right = bounds.Right;
                        player.OnBoundsH();
                        break;
                    case var _ when player.Top < bounds.Top:
                        player.Top = bounds.Top;
                        player.OnBoundsV();
                        break;
                    case var _ when player.Bottom > bounds.Bottom:
                        // Below the bottom edge, the Invincible assist bounces the player back;
                        // otherwise the player dies.
                        switch (SaveData.Instance.Assists.Invincible) {
                            case true:
                                player.Play("event:/game/general/assist_screenbottom");
                                player.Bounce(bounds.Bottom);
                                break;
                            default: {
                                if (player != null && !player.Dead && player.Bottom > bounds.Bottom)
                                    player.Die(Vector2.Zero);
                                break;
                            }
                        }
                        break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// A coroutine that handles the whole teleporting bit and the effects that go along it for the effect.
        /// </summary>
        public override IEnumerator Routine() {
            // If a run is already in progress, this one ends at once.
            if (this.active) yield break;
            this.active = true;
            // The camera reference is kept for the distortion origin, which is read again after
            // the room change.
            Level level = (Level) this.Scene;
            Camera camera = level.Camera;
            // This is the old room's data. Its position turns player and camera coordinates into
            // room-relative ones before the swap, and it is replaced with the new room's data
            // afterwards.
            LevelData data = level.Session.LevelData;
            Player player = this.Scene.Tracker.GetEntity<Player>();
            // Without GrabbedGolden, the run ends and active is reset. The base Invoke still goes
            // on to add flags and remove a one-use trigger.
            switch (this.onlyInvokeWithGolden && !level.Session.GrabbedGolden) {
                case true:
                    this.active = false;
                    yield break;
            }
            // Holds the player inside the current room's bounds during the startDuration wait.
            this.Add(new Coroutine(this.LockRoom(player, level.Bounds)));
            level.EndCutscene();
            if (!String.IsNullOrWhiteSpace(this.startAudioEvent))
                Audio.Play(this.startAudioEvent); // sfx
            switch (ContortSettings.CanContinue(ContortModule.Settings.WipeEffects) && !this.noEffects) {
                case true when this.useStartScreenWipe:
                    // The opening wipe passes false; the closing wipe near the end passes true.
                    level.DoScreenWipe(false);
                    break;
            }
            switch (ContortSettings.CanContinue(ContortModule.Settings.GlitchEffects) && !this.noEffects) {
                case true:
                    this.Add(new Coroutine(GlitchEffect(player)));
                    break;
            }
            switch (ContortSettings.CanContinue(ContortModule.Settings.AnxietyEffects) && !this.noEffects) {
                case true:
                    this.Add(new Coroutine(AnxietyEffect(player, camera)));
                    break;
            }
            // Yielding a float waits startDuration seconds before the swap.
            yield return this.startDuration;
            if (!String.IsNullOrWhiteSpace(this.transitionAudioEvent))
                Audio.Play(this.transitionAudioEvent); // sfx
            // The swap runs at the end of the frame, after the scene has updated its entities, so
            // the level is unloaded and reloaded outside that update. Everything in this lambda
            // runs once, with the locals captured here.
            this.Scene.OnEndOfFrame += () => {
                switch (ContortSettings.CanContinue(ContortModule.Settings.RumbleEffects) && !this.noEffects) {
                    // The preset rumble is used only when it is enabled and both specific values
                    // are 0. Every other case, including rumble turned off, calls RumbleSpecific
                    // with the specific values.
                    case true when this.useRumble && this.specificRumbleStrength == 0.0f &&
                                   this.specificRumbleLength == 0.0f:
                        Input.Rumble(this.rumbleStrength, this.rumbleLength);
                        break;
                    case true:
                        Input.RumbleSpecific(this.specificRumbleStrength, this.specificRumbleLength);
                        break;
                }
                switch (ContortSettings.CanContinue(ContortModule.Settings.ShakeEffects) && !this.noEffects) {
                    case true: {
                        switch (this.useDirectionalShake) {
                            case true:
                                level.DirectionalShake(this.screenShakeDirection, this.screenShake);
                                break;
                            default:
                                level.Shake(this.screenShake);
                                break;
                        }
                        break;
                    }
                }
                switch (ContortSettings.CanContinue(ContortModule.Settings.FreezeEffects) && !this.noEffects) {
                    case true:
                        Celeste.Celeste.Freeze(this.screenFreeze);
                        break;
                }
                // Recorded before any shift, so the total move can be applied to followers
                // afterwards.
                Vector2 oldPlayerPosition = player.Position;
                switch (this.changePlayerX) {
                    case true:
                        // Subtracting the old room's origin here and adding the new one after the
                        // reload keeps the player's offset within the room. E.g. with the old room
                        // at (1000, 0), a player at (1040, 50) becomes (40, 50); with the new room
                        // at (2000, -200), the player ends at (2040, -150).
                        player.Position.X -= data.Position.X;
                        break;
                }
                switch (this.changePlayerY) {
                    case true:
                        player.Position.Y -= data.Position.Y;
                        break;
                }
                switch (this.changeCameraX) {
                    case true:
                        level.Camera.Position -= new Vector2(data.Position.X, 0.0f);
                        break;
                }
                switch (this.changeCameraY) {
                    case true:
                        level.Camera.Position -= new Vector2(0.0f, data.Position.Y);
                        break;
                }
                // With a node target, the room name stays the current room. Otherwise
                // roomNameForGolden is used when it is set and the golden is held, and roomName in
                // every other case.
                level.Session.Level = !String.IsNullOrWhiteSpace(this.roomNameForGolden) && level.Session.GrabbedGolden
                    ? this.toTeleportTo.HasValue
                        ? level.Session.LevelData.Name
                        : this.roomNameForGolden
                    : this.toTeleportTo.HasValue
                        ? level.Session.LevelData.Name
                        : this.roomName;
                // Clears the player's trigger state before the level is unloaded.
                player.CleanUpTriggers();
                // Dashes, facing and leader are captured before the reload. Dashes and facing are
                // restored below only when their remember flags are set.
                int dashes = player.Dashes;
                Facings facing = player.Facing;
                Leader leader = player.Leader;
                // Followers are tagged Global so that unloading keeps them, and their parent IDs
                // go into DoNotLoad so that loading does not spawn copies. Both steps are undone
                // after the move.
                foreach (Follower follower in leader.Followers.Where(f => f.Entity != null)) {
                    follower.Entity.AddTag(Tags.Global);
                    level.Session.DoNotLoad.Add(follower.ParentEntityID);
                }
                switch (this.reloadRoom) {
                    case true:
                        try {
                            // The player is taken out before unloading and put back before
                            // loading, so the unload does not take the player with it.
                            level.Remove(player);
                            level.UnloadLevel();
                            level.Add(player);
                            level.LoadLevel(Player.IntroTypes.Transition);
                        } catch (Exception ex) {
                            // Any failure while unloading or loading is rethrown as a
                            // NullReferenceException, with the original as its inner exception.
                            throw new NullReferenceException(
                                String.IsNullOrWhiteSpace(this.roomName)
                                    ? "The room destination is empty (possible whitespace)"
                                    : "The room destination couldn't be found (" + this.roomName + ")", ex);
                        }
                        break;
                }
                // From here on, data is the destination room's data.
                data = level.Session.LevelData;
                switch (this.changePlayerX) {
                    case true:
                        player.Position.X += data.Position.X;
                        break;
                }
                switch (this.changePlayerY) {
                    case true:
                        player.Position.Y += data.Position.Y;
                        break;
                }
                switch (this.rememberFacing) {
                    case true:
                        player.Facing = facing;
                        break;
                }
                switch (this.rememberDashes) {
                    case true:
                        player.Dashes = dashes;
                        break;
                }
                // Adds the new room's origin back to the camera on the axes that were shifted.
                level.Camera.Position += new Vector2(this.changeCameraX ? data.Position.X : 0.0f, this.changeCameraY ? data.Position.Y : 0.0f);
                // The target is the first TeleportationTarget whose tag equals targetTag, ignoring
                // case. It is used only when there is no node target.
                List<Entity> entities = level.Tracker.GetEntities<TeleportationTarget>();
                TeleportationTarget teleportationTarget = entities.OfType<TeleportationTarget>()
                    .FirstOrDefault(t =>
                        String.Equals(this.targetTag, t.TargetTag, StringComparison.OrdinalIgnoreCase));
                switch (this.toTeleportTo) {
                    case not null:
                        // Respawn priority: the second node, then the nearest spawn if
                        // spawnPointIsNearestSpawn is set, then the node target itself.
                        level.Session.RespawnPoint = this.toSpawnTo ?? (this.spawnPointIsNearestSpawn ? level.Session.LevelData.Spawns.ClosestTo(player.Position) : this.toTeleportTo);
                        switch (this.changePlayerX) {
                            case true:
                                player.Position.X = this.toTeleportTo.Value.X;
                                break;
                        }
                        switch (this.changePlayerY) {
                            case true:
                                // Y gets a further 6 on top of the 4 added in the constructor.
                                player.Position.Y = this.toTeleportTo.Value.Y + 6.0f;
                                break;
                        }
                        break;
                    default:
                        switch (teleportationTarget) {
                            case null:
                                try {
                                    // ClosestTo throws on an empty spawn list, so a room without
                                    // spawns falls back to LevelOffset.
                                    level.Session.RespawnPoint = data.Spawns.ClosestTo(player.Position);
                                } catch (ArgumentOutOfRangeException) {
                                    level.Session.RespawnPoint = level.LevelOffset;
                                }
                                switch (this.changePlayerX) {
                                    case true:
                                        // With neither a node nor a matching target, the player is
                                        // placed at the respawn point just chosen.
                                        player.Position.X = level.Session.RespawnPoint.Value.X;
                                        break;
                                }
                                switch (this.changePlayerY) {
                                    case true:
                                        player.Position.Y = level.Session.RespawnPoint.Value.Y;
                                        break;
                                }
                                break;
                            default:
                                // With a matching target, the respawn is its center, or the
                                // nearest spawn when spawnPointIsNearestSpawn is set.
                                level.Session.RespawnPoint = this.spawnPointIsNearestSpawn
                                    ? level.Session.LevelData.Spawns.ClosestTo(player.Position)
                                    : teleportationTarget.Center;
                                switch (this.changePlayerX) {
                                    case true:
                                        player.Position.X = teleportationTarget.Center.X;
                                        break;
                                }
                                switch (this.changePlayerY) {
                                    case true:
                                        player.Position.Y = teleportationTarget.Center.Y;
                                        break;
                                }
                                break;
                        }
                        break;
                }

                // This is the total displacement from the old position. E.g. a move from (1040,
                // 50) to (2104, -130) shifts followers by (1064, -180).
                Vector2 moved = player.Position - oldPlayerPosition;
                foreach (Follower follower in leader.Followers.Where(f => f.Entity != null)) {
                    follower.Entity.Position += moved;
                    follower.Entity.RemoveTag(Tags.Global);
                    level.Session.DoNotLoad.Remove(follower.ParentEntityID);
                }

                // Past points are shifted by the same amount, so the trail keeps its offset from
                // the player.
                for (int i = 0; i < leader.PastPoints.Count; i++)
                    leader.PastPoints[i] += moved;

                leader.TransferFollowers();
                // Subclasses run here, after the followers have moved and before the camera,
                // momentum and audio are set.
                this.AfterTeleporting(player);
                switch (this.useLegacyCamera) {
                    case false: {
                        // Centers the camera on the player within a 320 by 180 view, clamped to
                        // the room bounds. E.g. with bounds from 0 to 1000 across, player X 500
                        // gives 340, and player X 100 gives -60, clamped to 0.
                        Vector2 playerModified = player.Position;
                        Vector2 camDifference = new(player.X - 160f, player.Y - 90f);
                        switch (this.changeCameraX) {
                            case true:
                                playerModified.X = MathHelper.Clamp(camDifference.X, level.Bounds.Left, level.Bounds.Right - 320f);
                                break;
                        }
                        switch (this.changeCameraY) {
                            case true:
                                playerModified.Y = MathHelper.Clamp(camDifference.Y, level.Bounds.Top, level.Bounds.Bottom - 180f);
                                break;
                        }
                        // Axes whose change flag is off keep the camera's current value;
                        // CameraOffset is added on both axes.
                        level.Camera.Position = new Vector2(this.changeCameraX ? playerModified.X : level.Camera.Position.X, this.changeCameraY ? playerModified.Y : level.Camera.Position.Y) + level.CameraOffset;
                        break;
                    }
                }

                // Applied after placement, so the modifier acts on the speed the player carries
                // out of the teleport.
                MomentumModifierTrigger.ModifyMomentum(player, this.momentumModifier, this.momentumOperation, this.momentumOnlyX, this.momentumOnlyY);
                switch (!String.IsNullOrWhiteSpace(this.musicEvent)) {
                    case true:
                        Audio.SetMusic(this.musicEvent);
                        break;
                }
                switch (!String.IsNullOrWhiteSpace(this.ambienceEvent)) {
                    case true:
                        Audio.SetAmbience(this.ambienceEvent);
                        break;
                }
                switch (!String.IsNullOrWhiteSpace(this.endAudioEvent)) {
                    case true:
                        Audio.Play(this.endAudioEvent);
                        break;
                }
                switch (ContortSettings.CanContinue(ContortModule.Settings.WipeEffects) && !this.noEffects) {
                    case true when this.useEndScreenWipe:
                        level.DoScreenWipe(true);
                        break;
                }
                switch (ContortSettings.CanContinue(ContortModule.Settings.FlashEffects) && !this.noEffects) {
                    case true when this.useFlash:
                        // The color is scaled by flashColorAlpha, e.g. 0.5 halves every channel.
                        // The second argument is the negation of flashOverPlayer.
                        level.Flash(this.flashColor * this.flashColorAlpha, !this.flashOverPlayer);
                        break;
                }
                switch (ContortSettings.CanContinue(ContortModule.Settings.LightningEffects) && !this.noEffects) {
                    case true when this.useLightningStrike: {
                        // Each strike starts 80 pixels above the view, at a random X at least 50
                        // pixels in from either side edge.
                        LightningStrike first = new(
                            new Vector2(
                                Calc.Range(Calc.Random, level.Camera.Left + 50f, level.Camera.Right - 50f),
                                level.Camera.Top - 80f),
                            10,
                            level.Camera.Bottom
                        );
                        LightningStrike second = new LightningStrike(
                            new Vector2(
                                Calc.Range(Calc.Random, level.Camera.Left + 50f, level.Camera.Right - 50f),
                                level.Camera.Top - 80f),
                            40,
                            level.Camera.Bottom, 0.25f
                        );
                        level.Add(first);
                        level.Add(second);
                        break;
                    }
                }
                switch (ContortSettings.CanContinue(ContortModule.Settings.GlitchEffects) && !this.noEffects) {
                    // The fade-out runs only when its duration and the multiplier are both
                    // nonzero. It eases the value from glitchMultiplier down to 0.
                    case true when this.endGlitchDuration != 0.0f && this.glitchMultiplier != 0.0f: {
                        Tween tweenOut =
                            Tween.Create(Tween.TweenMode.Oneshot, this.endGlitchEaser, this.endGlitchDuration, true);
                        tweenOut.OnUpdate = t => Glitch.Value = this.glitchMultiplier * (1f - t.Eased);
                        player.Add(tweenOut);
                        break;
                    }
                }
                switch (ContortSettings.CanContinue(ContortModule.Settings.AnxietyEffects) && !this.noEffects) {
                    case true when this.endAnxietyDuration != 0.0f && this.anxietyMultiplier != 0.0f: {
                        Tween tweenOut = Tween.Create(Tween.TweenMode.Oneshot, this.endAnxietyEaser,
                            this.endAnxietyDuration, true);
                        tweenOut.OnUpdate = t => {
                            // The origin is the player's center as a fraction of the 320 by 180
                            // view; e.g. 160 pixels right of the camera gives 0.5 across.
                            Distort.AnxietyOrigin = new Vector2((player.Center.X - camera.X) / 320f,
                                (player.Center.Y - camera.Y) / 180f);
                            Distort.Anxiety = this.anxietyMultiplier * (1f - t.Eased);
                        };
                        player.Add(tweenOut);
                        break;
                    }
                }
            };
            // Cleared as soon as the callback is registered, before the callback runs; LockRoom
            // leaves its loop at its next check.
            this.active = false;
        }

        /// <summary>
        /// Set the distorted visuals by using a tween.
        /// </summary>
        /// <param name="player">The player to use.</param>
        /// <param name="camera">The camera used to place the distortion's origin.</param>
        /// <returns>An <see cref="T:System.Collections.IEnumerator"/> in order to yield within the task.</returns>
        private IEnumerator AnxietyEffect(Entity player, Camera camera) {
            switch (this.anxietyDelay) {
                case > 0.0f:
                    yield return this.anxietyDelay;
                    break;
            }

            // Nothing runs if the duration or the multiplier is zero or negative. The end-of-frame
            // fade-out checks for nonzero instead.
            switch (this.startAnxietyDuration, this.anxietyMultiplier) {
                case (<= 0.0f, _):
                case (_, <= 0.0f):
                    yield break;
            }

            // Eases from 0 to anxietyMultiplier over startAnxietyDuration, starting after
            // anxietyDelay.
            Tween tweenIn = Tween.Create(Tween.TweenMode.Oneshot, this.startAnxietyEaser, this.startAnxietyDuration, true);
            tweenIn.OnUpdate = t => {
                Distort.AnxietyOrigin = new(
                    (player.Center.X - camera.X) / 320.0f,
                    (player.Center.Y - camera.Y) / 180.0f);
                Distort.Anxiety = this.anxietyMultiplier * t.Eased;
            };
            player.Add(tweenIn);
        }

        /// <summary>
        /// Set the glitch duration by using a tween.
        /// </summary>
        /// <param name="player">The player to use.</param>
        /// <returns>An <see cref="T:System.Collections.IEnumerator" /> in order to yield within the task.</returns>
        private IEnumerator GlitchEffect(Entity player) {
            // A positive glitchDelay waits before the fade-in starts.
            switch (this.glitchDelay) {
                case > 0.0f:
                    yield return this.glitchDelay;
                    break;
            }
            switch (this.startGlitchDuration, this.glitchMultiplier) {
                case (<= 0.0f, _):
                case (_, <= 0.0f):
                    yield break;
            }
            Tween tweenIn = Tween.Create(Tween.TweenMode.Oneshot, this.startGlitchEaser, this.startGlitchDuration, true);
            // Eases Glitch.Value from 0 up to glitchMultiplier.
            tweenIn.OnUpdate = t => Glitch.Value = this.glitchMultiplier * t.Eased;
            player.Add(tweenIn);
        }

        /// <inheritdoc/>
        public override void DebugRender(Camera camera) {
            // Orange when collidable, dark orange otherwise.
            this.Collider?.Render(camera, this.Collidable ? Color.Orange : Color.DarkOrange);
            if (this.toTeleportTo.HasValue) {
                switch (this.Collider) {
                    case not null:
                        Draw.Line(this.Collider.AbsolutePosition + new Vector2(this.Collider.Width, this.Collider.Height) / 2f, this.toTeleportTo.Value, Color.Yellow);
                        break;
                }
                // The radius pulses between 2 and 6: sin plus 2 lies between 1 and 3, and that is
                // doubled.
                Draw.Circle(this.toTeleportTo.Value, (float) (Math.Abs(
                    Math.Sin(this.Scene.TimeActive * 5f) + 2.0) * 2.0), Color.Yellow, 10);
            }
            if (!this.toSpawnTo.HasValue) return;
            switch (this.Collider) {
                case not null:
                    Draw.Line(this.Collider.AbsolutePosition + new Vector2(this.Collider.Width, this.Collider.Height) / 2f, this.toSpawnTo.Value, Color.YellowGreen);
                    break;
            }
            // The phase is shifted by pi, so this circle is largest when the target circle is
            // smallest.
            Draw.Circle(this.toSpawnTo.Value,
                (float) (Math.Abs(
                    Math.Sin(this.Scene.TimeActive * 5f + Math.PI) + 2.0) * 2.0),
                Color.YellowGreen, 10);
        }
    }
}
