/*
 * Hooks the player's update routines and solid movement so the player runs at a per-player time
 * multiplier chosen from two steps, and adds glow trails while time is modified. Each wrapped hook
 * saves Engine.DeltaTime, the MInput disabled flag and the MoveX/MoveY inputs. It then passes the
 * scaled step to TimeController.SetDeltaTime, and when that step is zero it also blocks input and
 * replays the inputs stored in stoppedX/stoppedY. After the vanilla method runs, every saved value
 * is put back. The single instance holds the two steps, the glow color and the trail countdown;
 * the static hooks read it and TimeGrabTrigger.changeSettings rewrites it. OnLoad must run for any
 * of this to apply, and OnUnload removes each hook OnLoad adds.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Pelrelio
{
    /// <summary>
    /// TimePlayerSettings handles: 
    /// - control stop/unstop the level in PLAYER possession
    /// - enable/disable trail-creation
    /// </summary>
    

    class TimePlayerSettings
    {
        /// <summary>
        /// Set by the constructor, so the most recently constructed object is the one every static
        /// hook reads; while it is null, getCurrentDeltaMult returns 1 and the hooks act like
        /// vanilla.
        /// </summary>
        public static TimePlayerSettings instance;

        public Color color = Color.Transparent;
        /// <summary>
        /// Multiplier used when TimeController is not both active and time-modified; 1 runs at
        /// normal speed and 0 freezes the player.
        /// </summary>
        public float timeStep1 = 1f;
        /// <summary>
        /// Multiplier used while TimeController is active and time-modified; the default 0 freezes
        /// the player in that phase, and trails are only added while it is nonzero.
        /// </summary>
        public float timeStep2 = 0f;
        /// <summary>
        /// Tint for trails added in CustomUpdate; changeSettings sets it for each stop type.
        /// </summary>
        public Color glowColor = Color.White;

        /// <summary>
        /// Movement inputs captured by changeSettings when the player becomes stopped; the frozen
        /// branches write them into Input.MoveX/MoveY, so the game keeps seeing the direction that
        /// was held when the stop began.
        /// </summary>
        public static int stoppedX = 0;
        public static int stoppedY = 0;

        /// <summary>
        /// Reflection handles on Player's onGround and dashRefillCooldownTimer; GetValue returns
        /// object, so each read is cast to bool or float.
        /// </summary>
        private static readonly FieldInfo onGround = typeof(Player).GetField("onGround", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly FieldInfo dashRefillTimer = typeof(Player).GetField("dashRefillCooldownTimer", BindingFlags.NonPublic | BindingFlags.Instance);
        /// <summary>
        /// Used in CustomUpdate to overwrite the sprite's current animation ID directly rather than
        /// through Play.
        /// </summary>
        private static readonly PropertyInfo animationID = typeof(Sprite).GetProperty("CurrentAnimationID");
        /// <summary>
        /// Lookout's non-public interacting flag, checked before a trail is added.
        /// </summary>
        private static readonly FieldInfo binoInteract = typeof(Lookout).GetField("interacting", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Seconds left until the next custom trail; it counts down with the real step and is reset
        /// to 0.1 after each trail, whether vanilla or custom.
        /// </summary>
        public float trailTimer = 0;
        public TimePlayerSettings()
        {
            instance = this;
        }


        /// <summary>
        /// Registers nineteen On hooks; OnUnload removes the same nineteen, and the two must stay
        /// paired so no delegate is left attached.
        /// </summary>
        public static void OnLoad()
        {
            #region Move With Time Stop Hooks

            On.Celeste.Solid.MoveHExact += CustomMoveHExact;
            On.Celeste.Solid.MoveVExact += CustomMoveVExact;
            On.Celeste.Player.Jump += customJump;

           
            #endregion

            #region Player Hooks

            // Each state-update hook below wraps its vanilla routine in the same save, scale and
            // restore sequence, so any further Player state routine needs its own hook here before
            // it obeys the multiplier.
            On.Celeste.Player.UpdateHair += CustomUpdateHair;
            On.Celeste.Player.NormalUpdate += CustomNormalUpdate;
            On.Celeste.Player.ClimbUpdate += CustomClimbUpdate;
            On.Celeste.Player.DashUpdate += CustomDashUpdate;
            On.Celeste.Player.SwimUpdate += CustomSwimUpdate;
            On.Celeste.Player.BoostUpdate += CustomBoostUpdate;
            On.Celeste.Player.HitSquashUpdate += CustomHitSquashUpdate;
            On.Celeste.Player.LaunchUpdate += CustomLaunchUpdate;
            On.Celeste.Player.SummitLaunchUpdate += CustomSummitLaunchUpdate;
            On.Celeste.Player.DreamDashUpdate += CustomDreamDashUpdate;
            On.Celeste.Player.StarFlyUpdate += CustomStarFlyUpdate;
            On.Celeste.Player.DummyUpdate += CustomDummyUpdate;

            On.Celeste.Player.OnCollideV += CustomCollideV;

            On.Celeste.Player.Update += CustomUpdate;
            On.Celeste.Player.UpdateSprite += CustomUpdateSprite;

            #endregion

            // Lets vanilla trail creation restart the custom trail countdown.
            On.Celeste.Player.CreateTrail +=CustomCreateTrail;
        }

        public static void OnUnload()
        {
            On.Celeste.Solid.MoveHExact -= CustomMoveHExact;
            On.Celeste.Solid.MoveVExact -= CustomMoveVExact;

            On.Celeste.Player.Jump -= customJump;
            
            On.Celeste.Player.UpdateHair -= CustomUpdateHair;
            On.Celeste.Player.NormalUpdate -= CustomNormalUpdate;
            On.Celeste.Player.ClimbUpdate -= CustomClimbUpdate;
            On.Celeste.Player.DashUpdate -= CustomDashUpdate;
            On.Celeste.Player.SwimUpdate -= CustomSwimUpdate;
            On.Celeste.Player.BoostUpdate -= CustomBoostUpdate;
            On.Celeste.Player.HitSquashUpdate -= CustomHitSquashUpdate;
            On.Celeste.Player.LaunchUpdate -= CustomLaunchUpdate;
            On.Celeste.Player.SummitLaunchUpdate -= CustomSummitLaunchUpdate;
            On.Celeste.Player.DreamDashUpdate -= CustomDreamDashUpdate;
            On.Celeste.Player.StarFlyUpdate -= CustomStarFlyUpdate;
            On.Celeste.Player.DummyUpdate -= CustomDummyUpdate;

            On.Celeste.Player.OnCollideV -= CustomCollideV;

            On.Celeste.Player.Update -= CustomUpdate;
            On.Celeste.Player.UpdateSprite -= CustomUpdateSprite;

            On.Celeste.Player.CreateTrail -= CustomCreateTrail;
        }

        #region Move with Time Stop Hooks

        /// <summary>
        /// Scales the step for the solid's own move using the multiplier without a player, so the
        /// state 14 exemption does not apply here; when frozen, MoveX is forced to 0 rather than
        /// stoppedX, and MoveY is not touched.
        /// </summary>
        private static void CustomMoveHExact(On.Celeste.Solid.orig_MoveHExact orig, Solid solid, int move)
        {
            // Snapshot of every global this wrapper changes; all of them are restored after orig,
            // so code that runs later in the frame sees the real values.
            float deltaTime = Engine.DeltaTime;
            bool isMInputDisabled = MInput.Disabled;
            int moveX = Input.MoveX.Value;
            float multiplier = getCurrentDeltaMult() * deltaTime;
            // Example: at 60 fps the step is about 0.0167; a multiplier of 1 keeps it, while 0
            // turns it into 0 and takes the frozen branch below.
            TimeController.SetDeltaTime(multiplier);
            if (multiplier == 0)
            {
                // Input stays enabled on a frame where pause is pressed and the level allows
                // pausing, so the pause menu still opens while the player is frozen.
                if (!Input.Pause.Pressed || !solid.SceneAs<Level>().CanPause)
                    MInput.Disabled = true;
                Input.MoveX.Value = 0;

            }
            orig(solid, move);
            TimeController.SetDeltaTime(deltaTime);
            MInput.Disabled = isMInputDisabled;
            Input.MoveX.Value = moveX;
        }

        /// <summary>
        /// Runs the vanilla vertical move first; then, only while frozen and only for an upward
        /// move (negative move), it adjusts the player riding on top.
        /// </summary>
        private static void CustomMoveVExact(On.Celeste.Solid.orig_MoveVExact orig, Solid solid, int move)
        {
            orig(solid, move);
            if (getCurrentDeltaMult() == 0 && move < 0)
            {
                Player playerOnTop = solid.GetPlayerOnTop();
                if (playerOnTop != null && playerOnTop.Speed.Y < 0)
                {
                    // An upward-moving rider gets jump grace time, plus a dash refill once the
                    // refill cooldown has run out and a Solid sits one pixel below it.
                    playerOnTop.StartJumpGraceTime();
                    if ((float)dashRefillTimer.GetValue(playerOnTop) <= 0f && playerOnTop.CollideFirst<Solid>(playerOnTop.Position+Vector2.UnitY) != null)
                    {
                        playerOnTop.RefillDash();
                    }
                }

                // A rider falling during a down-diagonal dash is turned into a ducking horizontal
                // dash: the direction becomes sign(X) with Y set to 0, vertical speed becomes 0,
                // and horizontal speed is multiplied by 1.2, so 240 becomes 288.
                if (playerOnTop != null && playerOnTop.Speed.Y > 0 && playerOnTop.DashDir.X != 0 && playerOnTop.DashDir.Y > 0)
                {
                    playerOnTop.DashDir.X = Math.Sign(playerOnTop.DashDir.X);
                    playerOnTop.DashDir.Y = 0;
                    playerOnTop.Speed.Y = 0;
                    playerOnTop.Speed.X *= 1.20f;
                    playerOnTop.Ducking = true;
                }
            }
        }

        /// <summary>
        /// Refills the dash before the jump only when all of these hold: the controller is active
        /// and modified, the player is not frozen, the particles and sound flags are both set,
        /// vertical speed is zero or downward, the player is airborne, the refill cooldown is over,
        /// and Water lies two pixels below. The vanilla jump then runs either way.
        /// </summary>
        private static void customJump(On.Celeste.Player.orig_Jump orig, Player self, bool particles, bool playSfx)
        {
            if (TimeController.instance != null && TimeController.instance.active && TimeController.instance.timeModified && getCurrentDeltaMult(self) != 0 && particles && playSfx && self.Speed.Y >= 0 && !(bool)onGround.GetValue(self) && (float)dashRefillTimer.GetValue(self) <= 0f && self.CollideFirst<Water>(self.Position+Vector2.UnitY*2f) != null)
            {
                self.RefillDash();
            }
            orig(self, particles, playSfx);
        }

        #endregion

        /// <summary>
        /// Same wrapper as the state hooks; when frozen it also passes applyGravity as false, so
        /// the vanilla hair update runs without gravity.
        /// </summary>
        private static void CustomUpdateHair(On.Celeste.Player.orig_UpdateHair orig, Player player, bool applyGravity)
        {
            float deltaTime = Engine.DeltaTime;
            bool isMInputDisabled = MInput.Disabled;
            int moveX = Input.MoveX.Value;
            int moveY = Input.MoveY.Value;
            float multiplier = getCurrentDeltaMult(player) * deltaTime;
            TimeController.SetDeltaTime(multiplier);
            if (multiplier==0)
            {
                if (!Input.Pause.Pressed || !player.SceneAs<Level>().CanPause)
                    MInput.Disabled = true;
                Input.MoveX.Value = stoppedX;
                Input.MoveY.Value = stoppedY;
                applyGravity = false;
            }
            orig(player, applyGravity);
            TimeController.SetDeltaTime(deltaTime);
            MInput.Disabled = isMInputDisabled;
            Input.MoveX.Value = moveX;
            Input.MoveY.Value = moveY;
        }


        /// <summary>
        /// Normal-state wrapper with two extras while frozen: a ducking player on the ground gets
        /// MoveY 1 instead of stoppedY, and AutoJump is forced true for the vanilla call.
        /// </summary>
        private static int CustomNormalUpdate(On.Celeste.Player.orig_NormalUpdate orig, Player player)
        {
            float deltaTime = Engine.DeltaTime;
            bool isMInputDisabled = MInput.Disabled;
            int moveX = Input.MoveX.Value;
            int moveY = Input.MoveY.Value;
            bool autojump = player.AutoJump;
            float multiplier = getCurrentDeltaMult(player) * deltaTime;
            TimeController.SetDeltaTime(multiplier);
            if (multiplier == 0)
            {
                if (!Input.Pause.Pressed || !player.SceneAs<Level>().CanPause)
                    MInput.Disabled = true;
                Input.MoveX.Value = stoppedX;
                // MoveY 1 is the down value, so the ducking state sees down held during the stop.
                if ((bool)onGround.GetValue(player) && player.Ducking) Input.MoveY.Value = 1;
                else Input.MoveY.Value = stoppedY;
                player.AutoJump = true;
            }
            int res = orig(player);
            TimeController.SetDeltaTime(deltaTime);
            MInput.Disabled = isMInputDisabled;
            Input.MoveX.Value = moveX;
            Input.MoveY.Value = moveY;
            // Clears the forced AutoJump only if it was false before this frame, so the override
            // does not outlast the frozen update; a value that was already true is left alone.
            if (!autojump && player.AutoJump && multiplier == 0) player.AutoJump = false;
            return res;
        }

        /// <summary>
        /// Plain wrapper: when frozen, input is blocked and stoppedX/stoppedY are replayed;
        /// afterwards all saved values are restored and the vanilla state result is passed through.
        /// </summary>
        private static int CustomClimbUpdate(On.Celeste.Player.orig_ClimbUpdate orig, Player player)
        {
            float deltaTime = Engine.DeltaTime;
            bool isMInputDisabled = MInput.Disabled;
            int moveX = Input.MoveX.Value;
            int moveY = Input.MoveY.Value;
            float multiplier = getCurrentDeltaMult(player) * deltaTime;
            TimeController.SetDeltaTime(multiplier);
            if (multiplier == 0)
            {
                if (!Input.Pause.Pressed || !player.SceneAs<Level>().CanPause)
                    MInput.Disabled = true;
                Input.MoveX.Value = stoppedX;
                Input.MoveY.Value = stoppedY;
            }
            int res = orig(player);
            TimeController.SetDeltaTime(deltaTime);
            MInput.Disabled = isMInputDisabled;
            Input.MoveX.Value = moveX;
            Input.MoveY.Value = moveY;
            return res;
        }

        /// <summary>
        /// Same wrapper for the dash state routine.
        /// </summary>
        private static int CustomDashUpdate(On.Celeste.Player.orig_DashUpdate orig, Player player)
        {
            float deltaTime = Engine.DeltaTime;
            bool isMInputDisabled = MInput.Disabled;
            int moveX = Input.MoveX.Value;
            int moveY = Input.MoveY.Value;
            float multiplier = getCurrentDeltaMult(player) * deltaTime;
            TimeController.SetDeltaTime(multiplier);
            if (multiplier == 0)
            {
                if (!Input.Pause.Pressed || !player.SceneAs<Level>().CanPause)
                    MInput.Disabled = true;
                Input.MoveX.Value = stoppedX;
                Input.MoveY.Value = stoppedY;
            }
            int res = orig(player);
            TimeController.SetDeltaTime(deltaTime);
            MInput.Disabled = isMInputDisabled;
            Input.MoveX.Value = moveX;
            Input.MoveY.Value = moveY;
            return res;
        }

        /// <summary>
        /// Same wrapper for the swim state routine.
        /// </summary>
        private static int CustomSwimUpdate(On.Celeste.Player.orig_SwimUpdate orig, Player player)
        {
            float deltaTime = Engine.DeltaTime;
            bool isMInputDisabled = MInput.Disabled;
            int moveX = Input.MoveX.Value;
            int moveY = Input.MoveY.Value;
            float multiplier = getCurrentDeltaMult(player) * deltaTime;
            TimeController.SetDeltaTime(multiplier);
            if (multiplier == 0)
            {
                if (!Input.Pause.Pressed || !player.SceneAs<Level>().CanPause)
                    MInput.Disabled = true;
                Input.MoveX.Value = stoppedX;
                Input.MoveY.Value = stoppedY; 
            }
            int res = orig(player);
            TimeController.SetDeltaTime(deltaTime);
            MInput.Disabled = isMInputDisabled;
            Input.MoveX.Value = moveX;
            Input.MoveY.Value = moveY;
            return res;
        }

        /// <summary>
        /// Same wrapper for the boost state routine.
        /// </summary>
        private static int CustomBoostUpdate(On.Celeste.Player.orig_BoostUpdate orig, Player player)
        {
            float deltaTime = Engine.DeltaTime;
            bool isMInputDisabled = MInput.Disabled;
            int moveX = Input.MoveX.Value;
            int moveY = Input.MoveY.Value;
            float multiplier = getCurrentDeltaMult(player) * deltaTime;
            TimeController.SetDeltaTime(multiplier);
            if (multiplier == 0)
            {
                if (!Input.Pause.Pressed || !player.SceneAs<Level>().CanPause)
                    MInput.Disabled = true;
                Input.MoveX.Value = stoppedX;
                Input.MoveY.Value = stoppedY;
            }
            int res = orig(player);
            TimeController.SetDeltaTime(deltaTime);
            MInput.Disabled = isMInputDisabled;
            Input.MoveX.Value = moveX;
            Input.MoveY.Value = moveY;
            return res;
        }

        /// <summary>
        /// Same wrapper for the hit-squash state routine.
        /// </summary>
        private static int CustomHitSquashUpdate(On.Celeste.Player.orig_HitSquashUpdate orig, Player player)
        {
            float deltaTime = Engine.DeltaTime;
            bool isMInputDisabled = MInput.Disabled;
            int moveX = Input.MoveX.Value;
            int moveY = Input.MoveY.Value;
            float multiplier = getCurrentDeltaMult(player) * deltaTime;
            TimeController.SetDeltaTime(multiplier);
            if (multiplier == 0)
            {
                if (!Input.Pause.Pressed || !player.SceneAs<Level>().CanPause)
                    MInput.Disabled = true;
                Input.MoveX.Value = stoppedX;
                Input.MoveY.Value = stoppedY;
            }
            int res = orig(player);
            TimeController.SetDeltaTime(deltaTime);
            MInput.Disabled = isMInputDisabled;
            Input.MoveX.Value = moveX;
            Input.MoveY.Value = moveY;
            return res;
        }

        /// <summary>
        /// Same wrapper for the launch state routine.
        /// </summary>
        private static int CustomLaunchUpdate(On.Celeste.Player.orig_LaunchUpdate orig, Player player)
        {
            float deltaTime = Engine.DeltaTime;
            bool isMInputDisabled = MInput.Disabled;
            int moveX = Input.MoveX.Value;
            int moveY = Input.MoveY.Value;
            float multiplier = getCurrentDeltaMult(player) * deltaTime;
            TimeController.SetDeltaTime(multiplier);
            if (multiplier == 0)
            {
                if (!Input.Pause.Pressed || !player.SceneAs<Level>().CanPause)
                    MInput.Disabled = true;
                Input.MoveX.Value = stoppedX;
                Input.MoveY.Value = stoppedY;
            }
            int res = orig(player);
            TimeController.SetDeltaTime(deltaTime);
            MInput.Disabled = isMInputDisabled;
            Input.MoveX.Value = moveX;
            Input.MoveY.Value = moveY;
            return res;
        }

        /// <summary>
        /// Same wrapper for the summit launch state routine.
        /// </summary>
        private static int CustomSummitLaunchUpdate(On.Celeste.Player.orig_SummitLaunchUpdate orig, Player player)
        {
            float deltaTime = Engine.DeltaTime;
            bool isMInputDisabled = MInput.Disabled;
            int moveX = Input.MoveX.Value;
            int moveY = Input.MoveY.Value;
            float multiplier = getCurrentDeltaMult(player) * deltaTime;
            TimeController.SetDeltaTime(multiplier);
            if (multiplier == 0)
            {
                if (!Input.Pause.Pressed || !player.SceneAs<Level>().CanPause)
                    MInput.Disabled = true;
                Input.MoveX.Value = stoppedX;
                Input.MoveY.Value = stoppedY;
            }
            int res = orig(player);
            TimeController.SetDeltaTime(deltaTime);
            MInput.Disabled = isMInputDisabled;
            Input.MoveX.Value = moveX;
            Input.MoveY.Value = moveY;
            return res;
        }

        /// <summary>
        /// Same wrapper for the dream dash state routine.
        /// </summary>
        private static int CustomDreamDashUpdate(On.Celeste.Player.orig_DreamDashUpdate orig, Player player)
        {
            float deltaTime = Engine.DeltaTime;
            bool isMInputDisabled = MInput.Disabled;
            int moveX = Input.MoveX.Value;
            int moveY = Input.MoveY.Value;
            float multiplier = getCurrentDeltaMult(player) * deltaTime;
            TimeController.SetDeltaTime(multiplier);
            if (multiplier == 0)
            {
                if (!Input.Pause.Pressed || !player.SceneAs<Level>().CanPause)
                    MInput.Disabled = true;
                Input.MoveX.Value = stoppedX;
                Input.MoveY.Value = stoppedY;
            }
            int res = orig(player);
            TimeController.SetDeltaTime(deltaTime);
            MInput.Disabled = isMInputDisabled;
            Input.MoveX.Value = moveX;
            Input.MoveY.Value = moveY;
            return res;
        }

        /// <summary>
        /// Same wrapper for the star fly state routine.
        /// </summary>
        private static int CustomStarFlyUpdate(On.Celeste.Player.orig_StarFlyUpdate orig, Player player)
        {
            float deltaTime = Engine.DeltaTime;
            bool isMInputDisabled = MInput.Disabled;
            int moveX = Input.MoveX.Value;
            int moveY = Input.MoveY.Value;
            float multiplier = getCurrentDeltaMult(player) * deltaTime;
            TimeController.SetDeltaTime(multiplier);
            if (multiplier == 0)
            {
                if (!Input.Pause.Pressed || !player.SceneAs<Level>().CanPause)
                    MInput.Disabled = true;
                Input.MoveX.Value = stoppedX;
                Input.MoveY.Value = stoppedY;
            }
            int res = orig(player);
            TimeController.SetDeltaTime(deltaTime);
            MInput.Disabled = isMInputDisabled;
            Input.MoveX.Value = moveX;
            Input.MoveY.Value = moveY;
            return res;
        }

        /// <summary>
        /// Same wrapper for the dummy state routine.
        /// </summary>
        private static int CustomDummyUpdate(On.Celeste.Player.orig_DummyUpdate orig, Player player)
        {
            float deltaTime = Engine.DeltaTime;
            bool isMInputDisabled = MInput.Disabled;
            int moveX = Input.MoveX.Value;
            int moveY = Input.MoveY.Value;
            float multiplier = getCurrentDeltaMult(player) * deltaTime;
            TimeController.SetDeltaTime(multiplier);
            if (multiplier == 0)
            {
                if (!Input.Pause.Pressed || !player.SceneAs<Level>().CanPause)
                    MInput.Disabled = true;
                Input.MoveX.Value = stoppedX;
                Input.MoveY.Value = stoppedY;
            }
            int res = orig(player);
            TimeController.SetDeltaTime(deltaTime);
            MInput.Disabled = isMInputDisabled;
            Input.MoveX.Value = moveX;
            Input.MoveY.Value = moveY;
            return res;
        }

        /// <summary>
        /// If the player was moving up before the vanilla collision handler, has zero vertical
        /// speed after it, and its position lies inside a DejankWallbounce, the earlier upward
        /// speed is written back.
        /// </summary>
        private static void CustomCollideV(On.Celeste.Player.orig_OnCollideV orig, Player player, CollisionData data)
        {
            float vSpeed = player.Speed.Y;
            orig(player, data);
            if (vSpeed < 0 && player.Speed.Y == 0 && player.Scene.CollideCheck<DejankWallbounce>(player.Position))
                player.Speed.Y = vSpeed;
        }

        /// <summary>
        /// Main update wrapper; vanilla runs unwrapped when either instance is missing, or when
        /// boostCoefficient is nonzero and the player is in state 21, 22, 16 or 3.
        /// </summary>
        private static void CustomUpdate(On.Celeste.Player.orig_Update orig, Player player)
        {
            bool vanillaRemix = player.StateMachine.State == 21 || player.StateMachine.State == 22 || player.StateMachine.State == 16 || player.StateMachine.State == 3;
            if (instance == null || TimeController.instance == null || (TimeController.instance.boostCoefficient!=0 && vanillaRemix) )
            {
                orig(player);
            }
            else
            {
                float deltaTime = Engine.DeltaTime;
                bool isMInputDisabled = MInput.Disabled;
                int moveX = Input.MoveX.Value;
                int moveY = Input.MoveY.Value;
                // Read before orig so a blanked wallslide ID can be written back afterwards.
                string animation = player.Sprite.CurrentAnimationID;
                float multiplier = getCurrentDeltaMult(player) * deltaTime;
                TimeController.SetDeltaTime(multiplier);
                if (multiplier == 0)
                {
                    if (!Input.Pause.Pressed || !player.SceneAs<Level>().CanPause)
                        MInput.Disabled = true;

                    Input.MoveX.Value = stoppedX;
                    Input.MoveY.Value = stoppedY;
                    // During the frozen update a wallslide animation ID is replaced by an empty
                    // string and restored after orig; this SetValue overload takes binding flags,
                    // with no binder, index or culture.
                    if (animation == "wallslide") animationID.SetValue(player.Sprite, "", BindingFlags.Static|BindingFlags.NonPublic|BindingFlags.Instance, null, null, null);
                    // The step is now zero, so the camera is moved here using the saved real
                    // deltaTime, but only when the player is in control or forces camera updates.
                    if (player.InControl || player.ForceCameraUpdate)
                    {
                        // State 18 snaps the camera straight to its target.
                        if (player.StateMachine.State == 18)
                        {
                            player.SceneAs<Level>().Camera.Position = player.CameraTarget;
                        }
                        else
                        {
                            Vector2 position = player.SceneAs<Level>().Camera.Position;
                            Vector2 cameraTarget = player.CameraTarget;
                            // The share of the gap closed each frame is 1 - (0.01 /
                            // lerp)^deltaTime: at 60 fps that is about 7.4% with lerp 1, and about
                            // 10.5% in state 20, where lerp is 8.
                            float lerp = ((player.StateMachine.State == 20) ? 8f : 1f);
                            player.SceneAs<Level>().Camera.Position = position + (cameraTarget - position) * (1f - (float)Math.Pow(0.01f / lerp, deltaTime));
                        }
                    }
                }
                orig(player);

                if (multiplier == 0 && animation == "wallslide") animationID.SetValue(player.Sprite, "wallslide", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Instance, null, null, null);


                // Restored only after the wallslide fix-up and before the trail code, which relies
                // on the real deltaTime.
                TimeController.SetDeltaTime(deltaTime);
                MInput.Disabled = isMInputDisabled;
                Input.MoveX.Value = moveX;
                Input.MoveY.Value = moveY;


                //TRAILS START

                if (TimeController.instance.active && TimeController.instance.timeModified && instance.timeStep2 != 0)
                {
                    // Trails are added only while the controller is active and modified and
                    // timeStep2 is nonzero; with a 0.1 s interval at 60 fps, one appears about
                    // every six frames.
                    instance.trailTimer -= deltaTime;
                    if (instance.trailTimer <= 0)
                    {
                        // If any Lookout is in use, the hook returns without adding a trail or
                        // resetting the timer, so the check runs again next frame.
                        foreach (Lookout lookout in player.Scene.Tracker.GetEntities<Lookout>())
                        {
                                bool interacting = (bool)binoInteract.GetValue(lookout);
                                if (interacting) return;
                            
                        }
                        instance.trailTimer = 0.1f;
                        // Uses the PlayerSprite component when there is one, otherwise any Sprite;
                        // the X scale takes its sign from Facing, and the trail depth is one more
                        // than the player's, which draws it behind.
                        Image entToTrail = player.Get<PlayerSprite>() ?? player.Get<Sprite>();
                        TrailManager.Add(player.Position, entToTrail, player.Get<PlayerHair>(), new Vector2(Math.Abs(player.Sprite.Scale.X) * (int)player.Facing, player.Sprite.Scale.Y), instance.glowColor, player.Depth + 1, 0.75f, ignoreskips: false, usespritedepth: true);
                    }
                }
            }
           
        }

        /// <summary>
        /// Sprite update wrapper with the same frozen input handling, but no result to return.
        /// </summary>
        private static void CustomUpdateSprite(On.Celeste.Player.orig_UpdateSprite orig, Player player)
        {
            float deltaTime = Engine.DeltaTime;
            bool isMInputDisabled = MInput.Disabled;
            int moveX = Input.MoveX.Value;
            int moveY = Input.MoveY.Value;
            float multiplier = getCurrentDeltaMult(player) * deltaTime;
            TimeController.SetDeltaTime(multiplier);
            if (multiplier == 0)
            {
                if (!Input.Pause.Pressed || !player.SceneAs<Level>().CanPause)
                    MInput.Disabled = true;
                Input.MoveX.Value = stoppedX;
                Input.MoveY.Value = stoppedY;
            }
            orig(player);
            TimeController.SetDeltaTime(deltaTime);
            MInput.Disabled = isMInputDisabled;
            Input.MoveX.Value = moveX;
            Input.MoveY.Value = moveY;
        }

        /// <summary>
        /// After any vanilla trail, the custom countdown restarts at 0.1 s, so the two trail
        /// sources do not fire at the same moment.
        /// </summary>
        private static void CustomCreateTrail(On.Celeste.Player.orig_CreateTrail orig, Player self)
        {
            orig(self);
            if (instance != null) instance.trailTimer = 0.1f;
        }

        /// <summary>
        /// Return a multiplier corresponding to the time step player is currently in
        /// </summary>
        private static float getCurrentDeltaMult(Player player = null)
        {
            // State 14 always runs at full speed, whatever the steps are.
            if (player != null && player.StateMachine.State == 14) return 1f;


            // Without either instance the multiplier is 1, so every hook acts like vanilla.
            if (TimeController.instance == null || instance == null) return 1f;
            // Example: Green settings (timeStep1 0, timeStep2 1) freeze the player while time is
            // not modified and free them once it is; None (1, 0) does the opposite; Blue (1, 1)
            // never freezes.
            return TimeController.instance.active && TimeController.instance.timeModified ? instance.timeStep2 : instance.timeStep1;

        }

        /// <summary>
        /// Returns if time is currently stopped for player
        /// </summary>
        public static bool isFrozen()
        {
            // Unlike getCurrentDeltaMult, this returns false whenever the controller is inactive,
            // chooses the step by timeModified alone, and has no state 14 exemption.
            if (TimeController.instance == null || instance == null || !TimeController.instance.active) return false;
            float multi = TimeController.instance.timeModified ? instance.timeStep2 : instance.timeStep1;
            return multi == 0;
        }
    }
}
