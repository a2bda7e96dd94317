/*
 * Map trigger that, on entry and on every frame the player stays inside, pushes its activation
 * flag and stop type into the shared time settings through changeSettings. changeSettings turns
 * the TimeController on and sets the two steps and the glow color for the stop type, recording the
 * current movement inputs when the change newly stops the player. When activate is false, it
 * restores the defaults and flags deactivation instead. A level-exit handler attached by Load
 * performs that reset on save-and-quit while the player overlaps such a trigger.
 */
using System;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Pelrelio {
    /// <summary>
    /// TimeGrabTrigger handles: 
    /// - level exit
    /// - eventually loading/unload of hooks
    /// </summary>
    [CustomEntity("pelrelio/timegrabtrigger")]
    [Tracked(inherited: false)]
    class TimeGrabTrigger : Trigger
    {

        private bool activate = true;
        private StopType stopType = StopType.Blue;

        public TimeGrabTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
            // Map attributes: activate defaults to true and playerStopType to blue.
            activate = data.Bool("activate", defaultValue: true);
            string stop = data.Attr("playerStopType", "blue").ToLower();
            
            stopType = getStopType(stop);
        }
        
        /// <summary>
        /// Case-insensitive parse; an unknown name is logged and treated as Unchanged.
        /// </summary>
        public static StopType getStopType(string color)
        {
            color = color.ToLower();
            if (color == "none") return StopType.None;
            else if (color == "blue") return StopType.Blue;
            else if (color == "green") return StopType.Green;
            else if (color == "unchanged") return StopType.Unchanged; 
            Logger.Log("Pelrelio", "StopType error");
            return StopType.Unchanged;
        }

        /// <summary>
        /// Must be paired with Unload so the exit handler is detached again.
        /// </summary>
        public static void Load()
        {

            Everest.Events.Level.OnExit += onLevelExit;
        }
        public static void Unload()
        {

            Everest.Events.Level.OnExit -= onLevelExit;
        }

        public override void OnEnter(Player player)
        {
            base.OnEnter(player);
            // Applied on entry and again on every OnStay frame, so the settings are reasserted for
            // as long as the player stays inside.
            changeSettings(activate, stopType);

            
        }

        public override void OnLeave(Player player)
        {
            base.OnLeave(player);
            
        }

        public override void OnStay(Player player)
        {
            base.OnStay(player);
            changeSettings(activate, stopType);
        }

        private static void onLevelExit(Level level, LevelExit exit, LevelExit.Mode mode, Session session, HiresSnow snow)
        {

            // Only save-and-quit triggers the reset, and only when a player exists and overlaps a
            // TimeGrabTrigger.
            if (mode == LevelExit.Mode.SaveAndQuit)
            {
                Player player = level.Tracker.GetEntity<Player>();
                if (player != null && player.CollideCheck<TimeGrabTrigger>())
                    changeSettings(false, StopType.Unchanged);
            }
        }

        public static void changeSettings(bool activate = true, StopType stop = StopType.Unchanged)
        {

            // Does nothing until both singletons exist.
            if (TimePlayerSettings.instance == null || TimeController.instance == null) return;

            if (activate)
            {

                TimeController.instance.active = true;

                bool wasStopped = TimeController.instance.timeModified
                    ? TimePlayerSettings.instance.timeStep2 == 0
                    : TimePlayerSettings.instance.timeStep1 == 0;

                // Unchanged matches none of these branches, so the steps and color stay as they
                // were while the controller is still switched on.
                if (stop == StopType.None)
                {
                    TimePlayerSettings.instance.timeStep1 = 1f;
                    TimePlayerSettings.instance.timeStep2 = 0f;
                    TimePlayerSettings.instance.glowColor = Color.White;
                }
                else if (stop == StopType.Blue)
                {
                    TimePlayerSettings.instance.timeStep1 = 1;
                    TimePlayerSettings.instance.timeStep2 = 1;
                    TimePlayerSettings.instance.glowColor = GlowColors.getColor("blue");
                }
                else if (stop == StopType.Green)
                {
                    TimePlayerSettings.instance.timeStep1 = 0;
                    TimePlayerSettings.instance.timeStep2 = 1;
                    TimePlayerSettings.instance.glowColor = GlowColors.getColor("green");
                }

                bool isStopped = TimeController.instance.timeModified
                    ? TimePlayerSettings.instance.timeStep2 == 0
                    : TimePlayerSettings.instance.timeStep1 == 0;

                // Inputs are captured only on the transition into a stop, so repeated OnStay calls
                // do not overwrite them.
                if (!wasStopped && isStopped)
                {

                    TimePlayerSettings.stoppedX = Input.MoveX.Value;
                    TimePlayerSettings.stoppedY = Input.MoveY.Value;
                }
            }
            else
            {
                // Deactivation restores the defaults: timeStep1 1, timeStep2 0 and a white glow.
                TimePlayerSettings.instance.timeStep1 = 1f;
                TimePlayerSettings.instance.timeStep2 = 0f;
                TimePlayerSettings.instance.glowColor = Color.White;
                TimeController.instance.deactivate = true;
            }
        }
    }
}
