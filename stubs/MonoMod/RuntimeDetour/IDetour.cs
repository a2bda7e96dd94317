// Stand-in for MonoMod's MonoMod.RuntimeDetour.IDetour: a detour that Dispose undoes.
using System;

namespace MonoMod.RuntimeDetour
{
    public interface IDetour : IDisposable
    {
    }
}
