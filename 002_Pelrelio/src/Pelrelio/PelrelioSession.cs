/*
 * Holds per-session state shared by the triggers and hooks. The boost caps default to the 250/-130
 * limits that ExcessBoost compares against, giving no extra boost, and both fixed-speed axes start
 * Unset.
 */
namespace Celeste.Mod.Pelrelio {
    public class PelrelioSession : EverestModuleSession {
        public bool timeStopActive { get; set; } = false;
        public StopType stopType { get; set; } = StopType.None;
        public float xCap { get; set; } = 250f;
        public float yCap { get; set; } = -130f;
        public float XSpeed { get; set; } = 0f;
        public FixedSpeedTrigger.FixedSpeedSetting CurrentXSetting { get; set; } = FixedSpeedTrigger.FixedSpeedSetting.Unset;
        public float YSpeed { get; set; } = 0f;
        public FixedSpeedTrigger.FixedSpeedSetting CurrentYSetting { get; set; } = FixedSpeedTrigger.FixedSpeedSetting.Unset;
    }
}
