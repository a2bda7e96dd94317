// Stand-in for the mod VivHelper's module VivHelper.VivHelperModule: it only has to be loaded; it hooks nothing.
using Celeste.Mod;

namespace VivHelper
{
    public class VivHelperModule : EverestModule
    {
        public override void Load()
        {
        }

        public override void Unload()
        {
        }
    }
}
