// Stand-in for the hook events MonoMod generates for the game's methods (On.Celeste.<Type>.<Method>).
// Each method of the stand-in runs its own body (orig_<Method>) through its HookList.
namespace On.Celeste {
    /// <summary>
    /// The orig_ and hook_ delegate pairs and the events match MonoMod's generated hooks, but the
    /// HookList fields such as UpdateHooks exist only in this stub; MonoMod's class has just the
    /// delegates and events.
    /// </summary>
    public static class Player {
        public delegate void orig_Update(global::Celeste.Player self);
        public delegate void hook_Update(orig_Update orig, global::Celeste.Player self);
        /// <summary>
        /// In this stub, the innermost call of the chain is self.orig_Update on the stubbed Player,
        /// where MonoMod's orig runs the game's own undetoured Player.Update.
        /// </summary>
        public static readonly HookList<orig_Update, hook_Update> UpdateHooks = new HookList<orig_Update, hook_Update>((self) => self.orig_Update());
        /// <summary>
        /// Here adding a handler only rebuilds the HookList chain; with MonoMod, adding it detours
        /// the game method through HookEndpointManager, so every call of that method runs the
        /// handler.
        /// </summary>
        public static event hook_Update Update { add => UpdateHooks.Add(value); remove => UpdateHooks.Remove(value); }
        public delegate int orig_NormalUpdate(global::Celeste.Player self);
        public delegate int hook_NormalUpdate(orig_NormalUpdate orig, global::Celeste.Player self);
        public static readonly HookList<orig_NormalUpdate, hook_NormalUpdate> NormalUpdateHooks = new HookList<orig_NormalUpdate, hook_NormalUpdate>((self) => self.orig_NormalUpdate());
        public static event hook_NormalUpdate NormalUpdate { add => NormalUpdateHooks.Add(value); remove => NormalUpdateHooks.Remove(value); }
        public delegate int orig_ClimbUpdate(global::Celeste.Player self);
        public delegate int hook_ClimbUpdate(orig_ClimbUpdate orig, global::Celeste.Player self);
        public static readonly HookList<orig_ClimbUpdate, hook_ClimbUpdate> ClimbUpdateHooks = new HookList<orig_ClimbUpdate, hook_ClimbUpdate>((self) => self.orig_ClimbUpdate());
        public static event hook_ClimbUpdate ClimbUpdate { add => ClimbUpdateHooks.Add(value); remove => ClimbUpdateHooks.Remove(value); }
        public delegate int orig_DashUpdate(global::Celeste.Player self);
        public delegate int hook_DashUpdate(orig_DashUpdate orig, global::Celeste.Player self);
        public static readonly HookList<orig_DashUpdate, hook_DashUpdate> DashUpdateHooks = new HookList<orig_DashUpdate, hook_DashUpdate>((self) => self.orig_DashUpdate());
        public static event hook_DashUpdate DashUpdate { add => DashUpdateHooks.Add(value); remove => DashUpdateHooks.Remove(value); }
        public delegate int orig_SwimUpdate(global::Celeste.Player self);
        public delegate int hook_SwimUpdate(orig_SwimUpdate orig, global::Celeste.Player self);
        public static readonly HookList<orig_SwimUpdate, hook_SwimUpdate> SwimUpdateHooks = new HookList<orig_SwimUpdate, hook_SwimUpdate>((self) => self.orig_SwimUpdate());
        public static event hook_SwimUpdate SwimUpdate { add => SwimUpdateHooks.Add(value); remove => SwimUpdateHooks.Remove(value); }
        public delegate int orig_BoostUpdate(global::Celeste.Player self);
        public delegate int hook_BoostUpdate(orig_BoostUpdate orig, global::Celeste.Player self);
        public static readonly HookList<orig_BoostUpdate, hook_BoostUpdate> BoostUpdateHooks = new HookList<orig_BoostUpdate, hook_BoostUpdate>((self) => self.orig_BoostUpdate());
        public static event hook_BoostUpdate BoostUpdate { add => BoostUpdateHooks.Add(value); remove => BoostUpdateHooks.Remove(value); }
        public delegate int orig_HitSquashUpdate(global::Celeste.Player self);
        public delegate int hook_HitSquashUpdate(orig_HitSquashUpdate orig, global::Celeste.Player self);
        public static readonly HookList<orig_HitSquashUpdate, hook_HitSquashUpdate> HitSquashUpdateHooks = new HookList<orig_HitSquashUpdate, hook_HitSquashUpdate>((self) => self.orig_HitSquashUpdate());
        public static event hook_HitSquashUpdate HitSquashUpdate { add => HitSquashUpdateHooks.Add(value); remove => HitSquashUpdateHooks.Remove(value); }
        public delegate int orig_LaunchUpdate(global::Celeste.Player self);
        public delegate int hook_LaunchUpdate(orig_LaunchUpdate orig, global::Celeste.Player self);
        public static readonly HookList<orig_LaunchUpdate, hook_LaunchUpdate> LaunchUpdateHooks = new HookList<orig_LaunchUpdate, hook_LaunchUpdate>((self) => self.orig_LaunchUpdate());
        public static event hook_LaunchUpdate LaunchUpdate { add => LaunchUpdateHooks.Add(value); remove => LaunchUpdateHooks.Remove(value); }
        public delegate int orig_SummitLaunchUpdate(global::Celeste.Player self);
        public delegate int hook_SummitLaunchUpdate(orig_SummitLaunchUpdate orig, global::Celeste.Player self);
        public static readonly HookList<orig_SummitLaunchUpdate, hook_SummitLaunchUpdate> SummitLaunchUpdateHooks = new HookList<orig_SummitLaunchUpdate, hook_SummitLaunchUpdate>((self) => self.orig_SummitLaunchUpdate());
        public static event hook_SummitLaunchUpdate SummitLaunchUpdate { add => SummitLaunchUpdateHooks.Add(value); remove => SummitLaunchUpdateHooks.Remove(value); }
        public delegate int orig_DreamDashUpdate(global::Celeste.Player self);
        public delegate int hook_DreamDashUpdate(orig_DreamDashUpdate orig, global::Celeste.Player self);
        public static readonly HookList<orig_DreamDashUpdate, hook_DreamDashUpdate> DreamDashUpdateHooks = new HookList<orig_DreamDashUpdate, hook_DreamDashUpdate>((self) => self.orig_DreamDashUpdate());
        public static event hook_DreamDashUpdate DreamDashUpdate { add => DreamDashUpdateHooks.Add(value); remove => DreamDashUpdateHooks.Remove(value); }
        public delegate int orig_StarFlyUpdate(global::Celeste.Player self);
        public delegate int hook_StarFlyUpdate(orig_StarFlyUpdate orig, global::Celeste.Player self);
        public static readonly HookList<orig_StarFlyUpdate, hook_StarFlyUpdate> StarFlyUpdateHooks = new HookList<orig_StarFlyUpdate, hook_StarFlyUpdate>((self) => self.orig_StarFlyUpdate());
        public static event hook_StarFlyUpdate StarFlyUpdate { add => StarFlyUpdateHooks.Add(value); remove => StarFlyUpdateHooks.Remove(value); }
        public delegate int orig_DummyUpdate(global::Celeste.Player self);
        public delegate int hook_DummyUpdate(orig_DummyUpdate orig, global::Celeste.Player self);
        public static readonly HookList<orig_DummyUpdate, hook_DummyUpdate> DummyUpdateHooks = new HookList<orig_DummyUpdate, hook_DummyUpdate>((self) => self.orig_DummyUpdate());
        public static event hook_DummyUpdate DummyUpdate { add => DummyUpdateHooks.Add(value); remove => DummyUpdateHooks.Remove(value); }
        public delegate void orig_UpdateHair(global::Celeste.Player self, bool applyGravity);
        public delegate void hook_UpdateHair(orig_UpdateHair orig, global::Celeste.Player self, bool applyGravity);
        public static readonly HookList<orig_UpdateHair, hook_UpdateHair> UpdateHairHooks = new HookList<orig_UpdateHair, hook_UpdateHair>((self, applyGravity) => self.orig_UpdateHair(applyGravity));
        public static event hook_UpdateHair UpdateHair { add => UpdateHairHooks.Add(value); remove => UpdateHairHooks.Remove(value); }
        public delegate void orig_UpdateSprite(global::Celeste.Player self);
        public delegate void hook_UpdateSprite(orig_UpdateSprite orig, global::Celeste.Player self);
        public static readonly HookList<orig_UpdateSprite, hook_UpdateSprite> UpdateSpriteHooks = new HookList<orig_UpdateSprite, hook_UpdateSprite>((self) => self.orig_UpdateSprite());
        public static event hook_UpdateSprite UpdateSprite { add => UpdateSpriteHooks.Add(value); remove => UpdateSpriteHooks.Remove(value); }
        public delegate void orig_CreateTrail(global::Celeste.Player self);
        public delegate void hook_CreateTrail(orig_CreateTrail orig, global::Celeste.Player self);
        public static readonly HookList<orig_CreateTrail, hook_CreateTrail> CreateTrailHooks = new HookList<orig_CreateTrail, hook_CreateTrail>((self) => self.orig_CreateTrail());
        public static event hook_CreateTrail CreateTrail { add => CreateTrailHooks.Add(value); remove => CreateTrailHooks.Remove(value); }
        public delegate void orig_Jump(global::Celeste.Player self, bool particles, bool playSfx);
        public delegate void hook_Jump(orig_Jump orig, global::Celeste.Player self, bool particles, bool playSfx);
        public static readonly HookList<orig_Jump, hook_Jump> JumpHooks = new HookList<orig_Jump, hook_Jump>((self, particles, playSfx) => self.orig_Jump(particles, playSfx));
        public static event hook_Jump Jump { add => JumpHooks.Add(value); remove => JumpHooks.Remove(value); }
        public delegate void orig_SuperJump(global::Celeste.Player self);
        public delegate void hook_SuperJump(orig_SuperJump orig, global::Celeste.Player self);
        public static readonly HookList<orig_SuperJump, hook_SuperJump> SuperJumpHooks = new HookList<orig_SuperJump, hook_SuperJump>((self) => self.orig_SuperJump());
        public static event hook_SuperJump SuperJump { add => SuperJumpHooks.Add(value); remove => SuperJumpHooks.Remove(value); }
        public delegate void orig_WallJump(global::Celeste.Player self, int dir);
        public delegate void hook_WallJump(orig_WallJump orig, global::Celeste.Player self, int dir);
        public static readonly HookList<orig_WallJump, hook_WallJump> WallJumpHooks = new HookList<orig_WallJump, hook_WallJump>((self, dir) => self.orig_WallJump(dir));
        public static event hook_WallJump WallJump { add => WallJumpHooks.Add(value); remove => WallJumpHooks.Remove(value); }
        public delegate void orig_SuperWallJump(global::Celeste.Player self, int dir);
        public delegate void hook_SuperWallJump(orig_SuperWallJump orig, global::Celeste.Player self, int dir);
        public static readonly HookList<orig_SuperWallJump, hook_SuperWallJump> SuperWallJumpHooks = new HookList<orig_SuperWallJump, hook_SuperWallJump>((self, dir) => self.orig_SuperWallJump(dir));
        public static event hook_SuperWallJump SuperWallJump { add => SuperWallJumpHooks.Add(value); remove => SuperWallJumpHooks.Remove(value); }
        public delegate void orig_OnCollideV(global::Celeste.Player self, global::Celeste.CollisionData data);
        public delegate void hook_OnCollideV(orig_OnCollideV orig, global::Celeste.Player self, global::Celeste.CollisionData data);
        public static readonly HookList<orig_OnCollideV, hook_OnCollideV> OnCollideVHooks = new HookList<orig_OnCollideV, hook_OnCollideV>((self, data) => self.orig_OnCollideV(data));
        public static event hook_OnCollideV OnCollideV { add => OnCollideVHooks.Add(value); remove => OnCollideVHooks.Remove(value); }
    }
    public static class Solid {
        public delegate void orig_MoveHExact(global::Celeste.Solid self, int move);
        public delegate void hook_MoveHExact(orig_MoveHExact orig, global::Celeste.Solid self, int move);
        public static readonly HookList<orig_MoveHExact, hook_MoveHExact> MoveHExactHooks = new HookList<orig_MoveHExact, hook_MoveHExact>((self, move) => self.orig_MoveHExact(move));
        public static event hook_MoveHExact MoveHExact { add => MoveHExactHooks.Add(value); remove => MoveHExactHooks.Remove(value); }
        public delegate void orig_MoveVExact(global::Celeste.Solid self, int move);
        public delegate void hook_MoveVExact(orig_MoveVExact orig, global::Celeste.Solid self, int move);
        public static readonly HookList<orig_MoveVExact, hook_MoveVExact> MoveVExactHooks = new HookList<orig_MoveVExact, hook_MoveVExact>((self, move) => self.orig_MoveVExact(move));
        public static event hook_MoveVExact MoveVExact { add => MoveVExactHooks.Add(value); remove => MoveVExactHooks.Remove(value); }
    }
    public static class GameplayRenderer {
        public delegate void orig_Render(global::Celeste.GameplayRenderer self, global::Monocle.Scene scene);
        public delegate void hook_Render(orig_Render orig, global::Celeste.GameplayRenderer self, global::Monocle.Scene scene);
        /// <summary>
        /// As with the Player hooks, the chain here ends in self.orig_Render(scene) on the stubbed
        /// renderer, not in the game's Render method.
        /// </summary>
        public static readonly HookList<orig_Render, hook_Render> RenderHooks = new HookList<orig_Render, hook_Render>((self, scene) => self.orig_Render(scene));
        public static event hook_Render Render { add => RenderHooks.Add(value); remove => RenderHooks.Remove(value); }
    }
}
