// Stand-in for MonoMod's MonoMod.RuntimeDetour.Hook: redirects an instance method to a static one, carried out by Lib.Harmony.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour
{
    /// <summary>
    /// From construction until Dispose, calls to the instance method <c>from</c> run the static
    /// method <c>to(self, args...)</c> instead. Only <c>void</c> methods are redirected: the
    /// prefix that does it has no way back for a result.
    /// </summary>
    public class Hook : IDetour
    {
        private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.Hook");
        private static readonly MethodInfo prefix =
            typeof(Hook).GetMethod(nameof(Prefix), BindingFlags.NonPublic | BindingFlags.Static);

        // For each hooked method, its live hooks in the order added; the last added runs.
        // Keyed by method handle, so the same method reached through another reflected type still matches.
        private static readonly Dictionary<RuntimeMethodHandle, List<Hook>> active = new();
        private static readonly object gate = new();

        private readonly MethodBase from;
        private readonly MethodInfo to;
        private bool disposed;

        public Hook(MethodBase from, MethodInfo to)
        {
            if (from == null) throw new ArgumentNullException(nameof(from));
            if (to == null) throw new ArgumentNullException(nameof(to));
            if (from.IsStatic || from is not MethodInfo fromMethod)
                throw new NotSupportedException($"Hook: {from} is not an instance method");
            if (fromMethod.ReturnType != typeof(void))
                throw new NotSupportedException($"Hook: {from} returns a value; only void methods are redirected here");
            if (!to.IsStatic)
                throw new ArgumentException($"Hook: {to} must be static", nameof(to));
            ParameterInfo[] fromParams = from.GetParameters();
            ParameterInfo[] toParams = to.GetParameters();
            if (toParams.Length != fromParams.Length + 1)
                throw new ArgumentException(
                    $"Hook: {to} must take (self, {string.Join(", ", fromParams.Select(p => p.ParameterType.Name))})", nameof(to));

            this.from = from;
            this.to = to;

            lock (gate)
            {
                if (!active.TryGetValue(from.MethodHandle, out List<Hook> hooks))
                {
                    hooks = new List<Hook>();
                    active[from.MethodHandle] = hooks;
                }
                hooks.Add(this);
                if (hooks.Count == 1)
                {
                    try
                    {
                        harmony.Patch(from, prefix: new HarmonyMethod(prefix));
                    }
                    catch
                    {
                        active.Remove(from.MethodHandle);
                        throw;
                    }
                }
            }
        }

        public void Dispose()
        {
            lock (gate)
            {
                if (disposed)
                    return;
                disposed = true;
                if (!active.TryGetValue(from.MethodHandle, out List<Hook> hooks))
                    return;
                hooks.Remove(this);
                if (hooks.Count == 0)
                {
                    active.Remove(from.MethodHandle);
                    harmony.Unpatch(from, prefix);
                }
            }
        }

        // Harmony prefix put on every hooked method: runs the hook's target instead and skips the original.
        private static bool Prefix(object __instance, object[] __args, MethodBase __originalMethod)
        {
            MethodInfo target;
            lock (gate)
            {
                if (!active.TryGetValue(__originalMethod.MethodHandle, out List<Hook> hooks) || hooks.Count == 0)
                    return true;
                target = hooks[hooks.Count - 1].to;
            }

            object[] args = new object[__args.Length + 1];
            args[0] = __instance;
            Array.Copy(__args, 0, args, 1, __args.Length);
            target.Invoke(null, BindingFlags.DoNotWrapExceptions, null, args, null);
            return false;
        }
    }
}
