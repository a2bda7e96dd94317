/*
 * Empty entity classes that add nothing to Entity, so any instance acts as a plain entity.
 */
using Monocle;

namespace Celeste.Mod.Pelrelio
{
    // Named by TimeGameplayRenderer's render layers only.
    class TimeKevin : Entity {}
    class TimeSwapBlock : Entity {}
    class TimeMoveBlock : Entity {}
    class TimeZipMover : Entity {}
    class TimeFallingBlock : Entity {}
    class TimeMovingPlatform : Entity {}
    class Stopwatch : Entity {}
    class RectangleGlow : Entity {}
    class StopBurst : Entity {}
    class WaterFloatingObject : Entity {}
}
