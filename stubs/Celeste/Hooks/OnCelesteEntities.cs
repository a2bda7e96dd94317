// Stand-in for the hook events MonoMod generates for the game's entities (On.Celeste.<Type>.<Method>).
// Each method of the stand-in runs its own body (orig_<Method>) through its HookList.
namespace On.Celeste {
    public static class AngryOshiro {
        public delegate void orig_OnPlayer(global::Celeste.AngryOshiro self, global::Celeste.Player player);
        public delegate void hook_OnPlayer(orig_OnPlayer orig, global::Celeste.AngryOshiro self, global::Celeste.Player player);
        /// <summary>
        /// MonoMod's generated On classes hold only the delegate types and the events, and adding
        /// or removing a handler there installs or undoes a runtime detour of the game's method.
        /// This stub also exposes a public hook list for each method, and its events only add
        /// handlers to that list and remove them from it.
        /// </summary>
        public static readonly HookList<orig_OnPlayer, hook_OnPlayer> OnPlayerHooks = new HookList<orig_OnPlayer, hook_OnPlayer>((self, player) => self.orig_OnPlayer(player));
        public static event hook_OnPlayer OnPlayer { add => OnPlayerHooks.Add(value); remove => OnPlayerHooks.Remove(value); }
        public delegate void orig_OnPlayerBounce(global::Celeste.AngryOshiro self, global::Celeste.Player player);
        public delegate void hook_OnPlayerBounce(orig_OnPlayerBounce orig, global::Celeste.AngryOshiro self, global::Celeste.Player player);
        public static readonly HookList<orig_OnPlayerBounce, hook_OnPlayerBounce> OnPlayerBounceHooks = new HookList<orig_OnPlayerBounce, hook_OnPlayerBounce>((self, player) => self.orig_OnPlayerBounce(player));
        public static event hook_OnPlayerBounce OnPlayerBounce { add => OnPlayerBounceHooks.Add(value); remove => OnPlayerBounceHooks.Remove(value); }
    }
    public static class BadelineOldsite {
        public delegate void orig_OnPlayer(global::Celeste.BadelineOldsite self, global::Celeste.Player player);
        public delegate void hook_OnPlayer(orig_OnPlayer orig, global::Celeste.BadelineOldsite self, global::Celeste.Player player);
        public static readonly HookList<orig_OnPlayer, hook_OnPlayer> OnPlayerHooks = new HookList<orig_OnPlayer, hook_OnPlayer>((self, player) => self.orig_OnPlayer(player));
        public static event hook_OnPlayer OnPlayer { add => OnPlayerHooks.Add(value); remove => OnPlayerHooks.Remove(value); }
    }
    public static class Bumper {
        public delegate void orig_OnPlayer(global::Celeste.Bumper self, global::Celeste.Player player);
        public delegate void hook_OnPlayer(orig_OnPlayer orig, global::Celeste.Bumper self, global::Celeste.Player player);
        public static readonly HookList<orig_OnPlayer, hook_OnPlayer> OnPlayerHooks = new HookList<orig_OnPlayer, hook_OnPlayer>((self, player) => self.orig_OnPlayer(player));
        public static event hook_OnPlayer OnPlayer { add => OnPlayerHooks.Add(value); remove => OnPlayerHooks.Remove(value); }
    }
    public static class CrystalStaticSpinner {
        public delegate void orig_OnPlayer(global::Celeste.CrystalStaticSpinner self, global::Celeste.Player player);
        public delegate void hook_OnPlayer(orig_OnPlayer orig, global::Celeste.CrystalStaticSpinner self, global::Celeste.Player player);
        public static readonly HookList<orig_OnPlayer, hook_OnPlayer> OnPlayerHooks = new HookList<orig_OnPlayer, hook_OnPlayer>((self, player) => self.orig_OnPlayer(player));
        public static event hook_OnPlayer OnPlayer { add => OnPlayerHooks.Add(value); remove => OnPlayerHooks.Remove(value); }
    }
    public static class DustStaticSpinner {
        public delegate void orig_OnPlayer(global::Celeste.DustStaticSpinner self, global::Celeste.Player player);
        public delegate void hook_OnPlayer(orig_OnPlayer orig, global::Celeste.DustStaticSpinner self, global::Celeste.Player player);
        public static readonly HookList<orig_OnPlayer, hook_OnPlayer> OnPlayerHooks = new HookList<orig_OnPlayer, hook_OnPlayer>((self, player) => self.orig_OnPlayer(player));
        public static event hook_OnPlayer OnPlayer { add => OnPlayerHooks.Add(value); remove => OnPlayerHooks.Remove(value); }
    }
    public static class FinalBossBeam {
        public delegate void orig_PlayerCollideCheck(global::Celeste.FinalBossBeam self);
        public delegate void hook_PlayerCollideCheck(orig_PlayerCollideCheck orig, global::Celeste.FinalBossBeam self);
        public static readonly HookList<orig_PlayerCollideCheck, hook_PlayerCollideCheck> PlayerCollideCheckHooks = new HookList<orig_PlayerCollideCheck, hook_PlayerCollideCheck>((self) => self.orig_PlayerCollideCheck());
        public static event hook_PlayerCollideCheck PlayerCollideCheck { add => PlayerCollideCheckHooks.Add(value); remove => PlayerCollideCheckHooks.Remove(value); }
    }
    public static class FinalBossShot {
        public delegate void orig_OnPlayer(global::Celeste.FinalBossShot self, global::Celeste.Player player);
        public delegate void hook_OnPlayer(orig_OnPlayer orig, global::Celeste.FinalBossShot self, global::Celeste.Player player);
        public static readonly HookList<orig_OnPlayer, hook_OnPlayer> OnPlayerHooks = new HookList<orig_OnPlayer, hook_OnPlayer>((self, player) => self.orig_OnPlayer(player));
        public static event hook_OnPlayer OnPlayer { add => OnPlayerHooks.Add(value); remove => OnPlayerHooks.Remove(value); }
    }
    public static class FireBall {
        public delegate void orig_OnPlayer(global::Celeste.FireBall self, global::Celeste.Player player);
        public delegate void hook_OnPlayer(orig_OnPlayer orig, global::Celeste.FireBall self, global::Celeste.Player player);
        public static readonly HookList<orig_OnPlayer, hook_OnPlayer> OnPlayerHooks = new HookList<orig_OnPlayer, hook_OnPlayer>((self, player) => self.orig_OnPlayer(player));
        public static event hook_OnPlayer OnPlayer { add => OnPlayerHooks.Add(value); remove => OnPlayerHooks.Remove(value); }
        public delegate void orig_OnBounce(global::Celeste.FireBall self, global::Celeste.Player player);
        public delegate void hook_OnBounce(orig_OnBounce orig, global::Celeste.FireBall self, global::Celeste.Player player);
        public static readonly HookList<orig_OnBounce, hook_OnBounce> OnBounceHooks = new HookList<orig_OnBounce, hook_OnBounce>((self, player) => self.orig_OnBounce(player));
        public static event hook_OnBounce OnBounce { add => OnBounceHooks.Add(value); remove => OnBounceHooks.Remove(value); }
    }
    public static class Killbox {
        public delegate void orig_OnPlayer(global::Celeste.Killbox self, global::Celeste.Player player);
        public delegate void hook_OnPlayer(orig_OnPlayer orig, global::Celeste.Killbox self, global::Celeste.Player player);
        public static readonly HookList<orig_OnPlayer, hook_OnPlayer> OnPlayerHooks = new HookList<orig_OnPlayer, hook_OnPlayer>((self, player) => self.orig_OnPlayer(player));
        public static event hook_OnPlayer OnPlayer { add => OnPlayerHooks.Add(value); remove => OnPlayerHooks.Remove(value); }
    }
    public static class Lightning {
        public delegate void orig_OnPlayer(global::Celeste.Lightning self, global::Celeste.Player player);
        public delegate void hook_OnPlayer(orig_OnPlayer orig, global::Celeste.Lightning self, global::Celeste.Player player);
        public static readonly HookList<orig_OnPlayer, hook_OnPlayer> OnPlayerHooks = new HookList<orig_OnPlayer, hook_OnPlayer>((self, player) => self.orig_OnPlayer(player));
        public static event hook_OnPlayer OnPlayer { add => OnPlayerHooks.Add(value); remove => OnPlayerHooks.Remove(value); }
    }
    public static class RisingLava {
        public delegate void orig_OnPlayer(global::Celeste.RisingLava self, global::Celeste.Player player);
        public delegate void hook_OnPlayer(orig_OnPlayer orig, global::Celeste.RisingLava self, global::Celeste.Player player);
        public static readonly HookList<orig_OnPlayer, hook_OnPlayer> OnPlayerHooks = new HookList<orig_OnPlayer, hook_OnPlayer>((self, player) => self.orig_OnPlayer(player));
        public static event hook_OnPlayer OnPlayer { add => OnPlayerHooks.Add(value); remove => OnPlayerHooks.Remove(value); }
    }
    public static class RotateSpinner {
        public delegate void orig_OnPlayer(global::Celeste.RotateSpinner self, global::Celeste.Player player);
        public delegate void hook_OnPlayer(orig_OnPlayer orig, global::Celeste.RotateSpinner self, global::Celeste.Player player);
        public static readonly HookList<orig_OnPlayer, hook_OnPlayer> OnPlayerHooks = new HookList<orig_OnPlayer, hook_OnPlayer>((self, player) => self.orig_OnPlayer(player));
        public static event hook_OnPlayer OnPlayer { add => OnPlayerHooks.Add(value); remove => OnPlayerHooks.Remove(value); }
    }
    public static class DustRotateSpinner {
        public delegate void orig_OnPlayer(global::Celeste.DustRotateSpinner self, global::Celeste.Player player);
        public delegate void hook_OnPlayer(orig_OnPlayer orig, global::Celeste.DustRotateSpinner self, global::Celeste.Player player);
        public static readonly HookList<orig_OnPlayer, hook_OnPlayer> OnPlayerHooks = new HookList<orig_OnPlayer, hook_OnPlayer>((self, player) => self.orig_OnPlayer(player));
        public static event hook_OnPlayer OnPlayer { add => OnPlayerHooks.Add(value); remove => OnPlayerHooks.Remove(value); }
    }
    public static class SandwichLava {
        public delegate void orig_OnPlayer(global::Celeste.SandwichLava self, global::Celeste.Player player);
        public delegate void hook_OnPlayer(orig_OnPlayer orig, global::Celeste.SandwichLava self, global::Celeste.Player player);
        public static readonly HookList<orig_OnPlayer, hook_OnPlayer> OnPlayerHooks = new HookList<orig_OnPlayer, hook_OnPlayer>((self, player) => self.orig_OnPlayer(player));
        public static event hook_OnPlayer OnPlayer { add => OnPlayerHooks.Add(value); remove => OnPlayerHooks.Remove(value); }
    }
    public static class Seeker {
        public delegate void orig_OnAttackPlayer(global::Celeste.Seeker self, global::Celeste.Player player);
        public delegate void hook_OnAttackPlayer(orig_OnAttackPlayer orig, global::Celeste.Seeker self, global::Celeste.Player player);
        public static readonly HookList<orig_OnAttackPlayer, hook_OnAttackPlayer> OnAttackPlayerHooks = new HookList<orig_OnAttackPlayer, hook_OnAttackPlayer>((self, player) => self.orig_OnAttackPlayer(player));
        public static event hook_OnAttackPlayer OnAttackPlayer { add => OnAttackPlayerHooks.Add(value); remove => OnAttackPlayerHooks.Remove(value); }
        public delegate void orig_OnBouncePlayer(global::Celeste.Seeker self, global::Celeste.Player player);
        public delegate void hook_OnBouncePlayer(orig_OnBouncePlayer orig, global::Celeste.Seeker self, global::Celeste.Player player);
        public static readonly HookList<orig_OnBouncePlayer, hook_OnBouncePlayer> OnBouncePlayerHooks = new HookList<orig_OnBouncePlayer, hook_OnBouncePlayer>((self, player) => self.orig_OnBouncePlayer(player));
        public static event hook_OnBouncePlayer OnBouncePlayer { add => OnBouncePlayerHooks.Add(value); remove => OnBouncePlayerHooks.Remove(value); }
    }
    public static class Slider {
        public delegate void orig_OnPlayer(global::Celeste.Slider self, global::Celeste.Player player);
        public delegate void hook_OnPlayer(orig_OnPlayer orig, global::Celeste.Slider self, global::Celeste.Player player);
        public static readonly HookList<orig_OnPlayer, hook_OnPlayer> OnPlayerHooks = new HookList<orig_OnPlayer, hook_OnPlayer>((self, player) => self.orig_OnPlayer(player));
        public static event hook_OnPlayer OnPlayer { add => OnPlayerHooks.Add(value); remove => OnPlayerHooks.Remove(value); }
    }
    public static class Snowball {
        public delegate void orig_OnPlayer(global::Celeste.Snowball self, global::Celeste.Player player);
        public delegate void hook_OnPlayer(orig_OnPlayer orig, global::Celeste.Snowball self, global::Celeste.Player player);
        public static readonly HookList<orig_OnPlayer, hook_OnPlayer> OnPlayerHooks = new HookList<orig_OnPlayer, hook_OnPlayer>((self, player) => self.orig_OnPlayer(player));
        public static event hook_OnPlayer OnPlayer { add => OnPlayerHooks.Add(value); remove => OnPlayerHooks.Remove(value); }
        public delegate void orig_OnPlayerBounce(global::Celeste.Snowball self, global::Celeste.Player player);
        public delegate void hook_OnPlayerBounce(orig_OnPlayerBounce orig, global::Celeste.Snowball self, global::Celeste.Player player);
        public static readonly HookList<orig_OnPlayerBounce, hook_OnPlayerBounce> OnPlayerBounceHooks = new HookList<orig_OnPlayerBounce, hook_OnPlayerBounce>((self, player) => self.orig_OnPlayerBounce(player));
        public static event hook_OnPlayerBounce OnPlayerBounce { add => OnPlayerBounceHooks.Add(value); remove => OnPlayerBounceHooks.Remove(value); }
    }
    public static class Spikes {
        public delegate void orig_OnCollide(global::Celeste.Spikes self, global::Celeste.Player player);
        public delegate void hook_OnCollide(orig_OnCollide orig, global::Celeste.Spikes self, global::Celeste.Player player);
        public static readonly HookList<orig_OnCollide, hook_OnCollide> OnCollideHooks = new HookList<orig_OnCollide, hook_OnCollide>((self, player) => self.orig_OnCollide(player));
        public static event hook_OnCollide OnCollide { add => OnCollideHooks.Add(value); remove => OnCollideHooks.Remove(value); }
    }
    public static class TrackSpinner {
        public delegate void orig_OnPlayer(global::Celeste.TrackSpinner self, global::Celeste.Player player);
        public delegate void hook_OnPlayer(orig_OnPlayer orig, global::Celeste.TrackSpinner self, global::Celeste.Player player);
        public static readonly HookList<orig_OnPlayer, hook_OnPlayer> OnPlayerHooks = new HookList<orig_OnPlayer, hook_OnPlayer>((self, player) => self.orig_OnPlayer(player));
        public static event hook_OnPlayer OnPlayer { add => OnPlayerHooks.Add(value); remove => OnPlayerHooks.Remove(value); }
    }
    public static class DustTrackSpinner {
        public delegate void orig_OnPlayer(global::Celeste.DustTrackSpinner self, global::Celeste.Player player);
        public delegate void hook_OnPlayer(orig_OnPlayer orig, global::Celeste.DustTrackSpinner self, global::Celeste.Player player);
        public static readonly HookList<orig_OnPlayer, hook_OnPlayer> OnPlayerHooks = new HookList<orig_OnPlayer, hook_OnPlayer>((self, player) => self.orig_OnPlayer(player));
        public static event hook_OnPlayer OnPlayer { add => OnPlayerHooks.Add(value); remove => OnPlayerHooks.Remove(value); }
    }
    public static class TriggerSpikes {
        public delegate void orig_OnCollide(global::Celeste.TriggerSpikes self, global::Celeste.Player player);
        public delegate void hook_OnCollide(orig_OnCollide orig, global::Celeste.TriggerSpikes self, global::Celeste.Player player);
        public static readonly HookList<orig_OnCollide, hook_OnCollide> OnCollideHooks = new HookList<orig_OnCollide, hook_OnCollide>((self, player) => self.orig_OnCollide(player));
        public static event hook_OnCollide OnCollide { add => OnCollideHooks.Add(value); remove => OnCollideHooks.Remove(value); }
    }
    public static class Refill {
        public delegate void orig_OnPlayer(global::Celeste.Refill self, global::Celeste.Player player);
        public delegate void hook_OnPlayer(orig_OnPlayer orig, global::Celeste.Refill self, global::Celeste.Player player);
        public static readonly HookList<orig_OnPlayer, hook_OnPlayer> OnPlayerHooks = new HookList<orig_OnPlayer, hook_OnPlayer>((self, player) => self.orig_OnPlayer(player));
        public static event hook_OnPlayer OnPlayer { add => OnPlayerHooks.Add(value); remove => OnPlayerHooks.Remove(value); }
    }
}
