/*
 * Plays a map with one ConfettiSpawner and checks that the module's effect settings are on, the
 * spawner loads once with a confetti renderer, and the level remains the engine's scene.
 */
using Celeste;
using ContortHelper;
using Xunit;

namespace Tests {
    public class ContortModuleTests {
        [Fact]
        public void LoadedModuleRunsItsEntitiesFromAMap() {
            Level level = Host.PlayRoom("<ContortHelper.ConfettiSpawner id=\"1\" x=\"100\" y=\"100\"/>");
            Assert.True(ContortModule.Settings.CustomEffects && ContortModule.Settings.LightningEffects);
            Host.Step(3);
            Assert.Equal(1, Host.Count<ConfettiSpawner>());
            Assert.True(Host.Count<BetterConfettiRenderer>() >= 1);
            Assert.Same(level, Monocle.Engine.Scene);
        }
    }
}
