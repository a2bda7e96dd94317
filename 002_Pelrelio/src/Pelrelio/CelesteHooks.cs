/*
 * Suspends the player's contact with a set of vanilla Celeste entities while
 * TimePlayerSettings.isFrozen() returns true. OnLoad attaches one On-hook per entity handler and
 * OnUnload detaches the same list, so the two lists must change together. Most hooks skip the
 * original handler while frozen and call it otherwise. The boss shot instead calls it with the
 * invincibility assist forced on for the duration of the call. LoadOptionals adds a
 * reflection-built hook for VivHelper's custom spinner when that mod is present, and keeps it in
 * hookVivSpinner so OnUnload can dispose it.
 */
using MonoMod.RuntimeDetour;
using System.Linq;
using System.Reflection;
using Celeste;
using Microsoft.Xna.Framework;
using Celeste.Mod;
using Monocle;
using FMOD.Studio;

namespace Celeste.Mod.Pelrelio
{
    /// <summary>
    /// Holds only static members: the hook handlers and the single detour handle, with no
    /// per-instance state.
    /// </summary>
    class HazardHooks
    {
        /// <summary>
        /// Handle for the manual VivHelper detour. It is null until LoadOptionals creates it, and
        /// the null-conditional call in OnUnload disposes it only when it was set.
        /// </summary>
        private static IDetour hookVivSpinner;

        /// <summary>
        /// Subscribes every vanilla handler. It also resets hookVivSpinner to null, so
        /// LoadOptionals must run after OnLoad or the reference to its hook would be lost.
        /// </summary>
        public static void OnLoad() 
        {
            On.Celeste.AngryOshiro.OnPlayer += CustomOshiroOnPlayer;
            On.Celeste.AngryOshiro.OnPlayerBounce += CustomOshiroOnPlayerBounce;
            On.Celeste.BadelineOldsite.OnPlayer += CustomBadelineOnPlayer;
            On.Celeste.Bumper.OnPlayer += CustomBumperOnPlayer;
            On.Celeste.CrystalStaticSpinner.OnPlayer += CustomCrystalStaticSpinnerOnPlayer;
            On.Celeste.DustStaticSpinner.OnPlayer += CustomDustStaticSpinnerOnPlayer;
            On.Celeste.FinalBossBeam.PlayerCollideCheck += CustomBeamCollideCheck;
            On.Celeste.FinalBossShot.OnPlayer += CustomBossShotOnPlayer;
            On.Celeste.FireBall.OnPlayer += CustomFireBallOnPlayer;
            On.Celeste.FireBall.OnBounce += CustomFireBallOnBounce;
            On.Celeste.Killbox.OnPlayer += CustomKillboxOnPlayer;
            On.Celeste.Lightning.OnPlayer += CustomLightningOnPlayer;
            On.Celeste.RisingLava.OnPlayer += CustomRisingLavaOnPlayer;
            On.Celeste.RotateSpinner.OnPlayer += CustomRotateSpinnerOnPlayer;
            On.Celeste.DustRotateSpinner.OnPlayer += CustomDustRotateSpinnerOnPlayer;
            On.Celeste.SandwichLava.OnPlayer += CustomSandwichLavaOnPlayer;
            On.Celeste.Seeker.OnAttackPlayer += CustomSeekerOnAttackPlayer;
            On.Celeste.Seeker.OnBouncePlayer += CustomSeekerOnBouncePlayer;
            On.Celeste.Slider.OnPlayer += CustomSliderOnPlayer;
            On.Celeste.Snowball.OnPlayer += CustomSnowballOnPlayer;
            On.Celeste.Snowball.OnPlayerBounce += CustomSnowballOnPlayerBounce;
            On.Celeste.Spikes.OnCollide += CustomSpikesOnCollide;
            On.Celeste.TrackSpinner.OnPlayer += CustomTrackSpinnerOnPlayer;
            On.Celeste.DustTrackSpinner.OnPlayer += CustomDustTrackSpinnerOnPlayer;
            On.Celeste.TriggerSpikes.OnCollide += CustomTriggerSpikesOnPlayer;
            On.Celeste.Refill.OnPlayer += CustomRefillOnPlayer;

            hookVivSpinner = null;
        }
        
        /// <summary>
        /// Unsubscribes the same method groups OnLoad added, then disposes the VivHelper hook if
        /// one was made.
        /// </summary>
        public static void OnUnload() 
        {
            On.Celeste.AngryOshiro.OnPlayer -= CustomOshiroOnPlayer;
            On.Celeste.AngryOshiro.OnPlayerBounce -= CustomOshiroOnPlayerBounce;
            On.Celeste.BadelineOldsite.OnPlayer -= CustomBadelineOnPlayer;
            On.Celeste.Bumper.OnPlayer -= CustomBumperOnPlayer;
            On.Celeste.CrystalStaticSpinner.OnPlayer -= CustomCrystalStaticSpinnerOnPlayer;
            On.Celeste.DustStaticSpinner.OnPlayer -= CustomDustStaticSpinnerOnPlayer;
            On.Celeste.FinalBossBeam.PlayerCollideCheck -= CustomBeamCollideCheck;
            On.Celeste.FinalBossShot.OnPlayer -= CustomBossShotOnPlayer;
            On.Celeste.FireBall.OnPlayer -= CustomFireBallOnPlayer;
            On.Celeste.FireBall.OnBounce -= CustomFireBallOnBounce;
            On.Celeste.Killbox.OnPlayer -= CustomKillboxOnPlayer;
            On.Celeste.Lightning.OnPlayer -= CustomLightningOnPlayer;
            On.Celeste.RisingLava.OnPlayer -= CustomRisingLavaOnPlayer;
            On.Celeste.RotateSpinner.OnPlayer -= CustomRotateSpinnerOnPlayer;
            On.Celeste.DustRotateSpinner.OnPlayer -= CustomDustRotateSpinnerOnPlayer;
            On.Celeste.SandwichLava.OnPlayer -= CustomSandwichLavaOnPlayer;
            On.Celeste.Seeker.OnAttackPlayer -= CustomSeekerOnAttackPlayer;
            On.Celeste.Seeker.OnBouncePlayer -= CustomSeekerOnBouncePlayer;
            On.Celeste.Slider.OnPlayer -= CustomSliderOnPlayer;
            On.Celeste.Snowball.OnPlayer -= CustomSnowballOnPlayer;
            On.Celeste.Snowball.OnPlayerBounce -= CustomSnowballOnPlayerBounce;
            On.Celeste.Spikes.OnCollide -= CustomSpikesOnCollide;
            On.Celeste.TrackSpinner.OnPlayer -= CustomTrackSpinnerOnPlayer;
            On.Celeste.DustTrackSpinner.OnPlayer -= CustomDustTrackSpinnerOnPlayer;
            On.Celeste.TriggerSpikes.OnCollide -= CustomTriggerSpikesOnPlayer;
            On.Celeste.Refill.OnPlayer -= CustomRefillOnPlayer;

            hookVivSpinner?.Dispose();
        }

        public static void LoadOptionals() 
        {
            // The hook is built only when Everest reports VivHelper as loaded; otherwise
            // hookVivSpinner stays null.
            if (Everest.Loader.DependencyLoaded(new EverestModuleMetadata { Name = "VivHelper" })) 
            {
                // Finds VivHelper's module by its full type name to reach that mod's assembly.
                // First throws InvalidOperationException if no registered module has that name.
                var VivModule = Everest.Modules.First(module => module.GetType().ToString() == "VivHelper.VivHelperModule").GetType();

                // Detours the non-public instance method CustomSpinner.OnPlayer to the public
                // static CustomVivSpinnerOnPlayer, whose first parameter receives the instance.
                // The target is looked up by name and binding flags, so renaming it or changing
                // its visibility breaks the lookup.
                hookVivSpinner = new Hook(
                    VivModule.Assembly.GetType("VivHelper.Entities.CustomSpinner").GetMethod("OnPlayer", BindingFlags.NonPublic | BindingFlags.Instance),
                    typeof(HazardHooks).GetMethod("CustomVivSpinnerOnPlayer", BindingFlags.Public | BindingFlags.Static)
                );
            }
        }

        // Hooks
        public static void CustomVivSpinnerOnPlayer(VivHelper.Entities.CustomSpinner self, Player player) {
            // The replacement takes no orig delegate, so VivHelper's own handler never runs. When
            // not frozen, it kills the player along the spinner-to-player direction; SafeNormalize
            // yields a zero vector when both positions coincide. The false argument leaves the
            // invincibility assist in effect, and the true argument counts the death in stats.
            if (!TimePlayerSettings.isFrozen()) player.Die((player.Position - self.Position).SafeNormalize(), false, true);
        }

        /// <summary>
        /// Pattern shared by the wrappers below: while frozen, the original handler is skipped
        /// entirely for that contact; otherwise orig runs unchanged with the same arguments.
        /// </summary>
        public static void CustomOshiroOnPlayer(On.Celeste.AngryOshiro.orig_OnPlayer orig, AngryOshiro self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        /// <summary>
        /// Bounce handlers are gated the same way as contact handlers, so neither path of the
        /// entity reacts while frozen.
        /// </summary>
        public static void CustomOshiroOnPlayerBounce(On.Celeste.AngryOshiro.orig_OnPlayerBounce orig, AngryOshiro self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        public static void CustomBadelineOnPlayer(On.Celeste.BadelineOldsite.orig_OnPlayer orig, BadelineOldsite self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        public static void CustomBumperOnPlayer(On.Celeste.Bumper.orig_OnPlayer orig, Bumper self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        public static void CustomCrystalStaticSpinnerOnPlayer(On.Celeste.CrystalStaticSpinner.orig_OnPlayer orig, CrystalStaticSpinner self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        public static void CustomDustStaticSpinnerOnPlayer(On.Celeste.DustStaticSpinner.orig_OnPlayer orig, DustStaticSpinner self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        /// <summary>
        /// This check takes no player argument, so skipping it while frozen skips the beam's whole
        /// player-collision test for that call.
        /// </summary>
        public static void CustomBeamCollideCheck(On.Celeste.FinalBossBeam.orig_PlayerCollideCheck orig, FinalBossBeam self) {
            if (!TimePlayerSettings.isFrozen()) orig(self);
        }
        /// <summary>
        /// Unlike the other wrappers, orig always runs here; while frozen, invincibility is
        /// switched on around the call. The saved value is written back afterward, so a player who
        /// already had invincibility enabled keeps it, and one who did not gets it turned off
        /// again.
        /// </summary>
        public static void CustomBossShotOnPlayer(On.Celeste.FinalBossShot.orig_OnPlayer orig, FinalBossShot self, Player player) {
            bool wasInvincible = SaveData.Instance.Assists.Invincible;
            if (TimePlayerSettings.isFrozen()) SaveData.Instance.Assists.Invincible = true;
            orig(self, player);
            SaveData.Instance.Assists.Invincible = wasInvincible;
        }
        public static void CustomFireBallOnPlayer(On.Celeste.FireBall.orig_OnPlayer orig, FireBall self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        /// <summary>
        /// FireBall has separate contact and bounce handlers, and both are gated.
        /// </summary>
        public static void CustomFireBallOnBounce(On.Celeste.FireBall.orig_OnBounce orig, FireBall self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        public static void CustomKillboxOnPlayer(On.Celeste.Killbox.orig_OnPlayer orig, Killbox self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        public static void CustomLightningOnPlayer(On.Celeste.Lightning.orig_OnPlayer orig, Lightning self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        public static void CustomRisingLavaOnPlayer(On.Celeste.RisingLava.orig_OnPlayer orig, RisingLava self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        public static void CustomRotateSpinnerOnPlayer(On.Celeste.RotateSpinner.orig_OnPlayer orig, RotateSpinner self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        public static void CustomDustRotateSpinnerOnPlayer(On.Celeste.DustRotateSpinner.orig_OnPlayer orig, DustRotateSpinner self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        public static void CustomSandwichLavaOnPlayer(On.Celeste.SandwichLava.orig_OnPlayer orig, SandwichLava self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        /// <summary>
        /// Seeker has separate attack and bounce paths, and both are gated.
        /// </summary>
        public static void CustomSeekerOnAttackPlayer(On.Celeste.Seeker.orig_OnAttackPlayer orig, Seeker self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        public static void CustomSeekerOnBouncePlayer(On.Celeste.Seeker.orig_OnBouncePlayer orig, Seeker self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        public static void CustomSliderOnPlayer(On.Celeste.Slider.orig_OnPlayer orig, Slider self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        public static void CustomSnowballOnPlayer(On.Celeste.Snowball.orig_OnPlayer orig, Snowball self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        public static void CustomSnowballOnPlayerBounce(On.Celeste.Snowball.orig_OnPlayerBounce orig, Snowball self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        /// <summary>
        /// Spikes and TriggerSpikes are hooked on OnCollide rather than OnPlayer, but the gating is
        /// the same.
        /// </summary>
        public static void CustomSpikesOnCollide(On.Celeste.Spikes.orig_OnCollide orig, Spikes self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        public static void CustomTrackSpinnerOnPlayer(On.Celeste.TrackSpinner.orig_OnPlayer orig, TrackSpinner self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        public static void CustomDustTrackSpinnerOnPlayer(On.Celeste.DustTrackSpinner.orig_OnPlayer orig, DustTrackSpinner self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        /// <summary>
        /// Subscribed as TriggerSpikes.OnCollide despite its OnPlayer-style name; renaming it means
        /// updating both the += and -= lines.
        /// </summary>
        public static void CustomTriggerSpikesOnPlayer(On.Celeste.TriggerSpikes.orig_OnCollide orig, TriggerSpikes self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
        /// <summary>
        /// Refill is a pickup rather than a hazard: while frozen, touching one does not run its
        /// pickup handler.
        /// </summary>
        public static void CustomRefillOnPlayer(On.Celeste.Refill.orig_OnPlayer orig, Refill self, Player player) {
            if (!TimePlayerSettings.isFrozen()) orig(self, player);
        }
    }
}
