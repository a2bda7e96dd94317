/*
 * Sets the level's wind to a fixed vector whenever the trigger's routine runs, and logs a warning
 * when built.
 */
using System;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using MonoMod.Utils;


namespace ContortHelper {
    [CustomEntity("ContortHelper/WindModifierTrigger")]
    [Obsolete("A much better trigger can be found in 'Crystalline Helper'")]
    public class WindModifierTrigger : AbstractTrigger {
        private readonly Vector2 wind;

        public WindModifierTrigger(EntityData data, Vector2 offset, EntityID id) : base(data, offset, id) {
            Logger.Log(LogLevel.Warn, "ContortHelper", "Using a deprecated class! WindModifierTrigger");
            wind = EntityDatas.Vector2(data, "wind");
        }

        public override void Routine() {
            Level level = (Level) Scene;
            // Reads the level's private windController field through DynData; its targetSpeed is
            // overwritten as well, so the controller holds the same target as Level.Wind.
            WindController oldWind = (WindController) new DynData<Level>(level)["windController"];
            level.Wind = wind;
            new DynData<WindController>(oldWind)["targetSpeed"] = wind;
        }
    }
}
