// Stand-in for the hook events that MonoMod generates for the game (On.Celeste.*): a method runs its own body
// through the chain of added handlers, the last added outermost.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace On {
    public sealed class HookList<TOrig, THook> where TOrig : Delegate where THook : Delegate {
        private readonly List<THook> hooks = new List<THook>();
        private readonly TOrig body;

        public HookList(TOrig body) {
            this.body = body;
            Invoke = body;
        }

        /// <summary>The whole chain: call it with the method's own arguments.</summary>
        public TOrig Invoke { get; private set; }

        public int Count => hooks.Count;

        public void Add(THook hook) {
            hooks.Add(hook);
            Rebuild();
        }

        public void Remove(THook hook) {
            int index = hooks.LastIndexOf(hook);
            if (index < 0) return;
            hooks.RemoveAt(index);
            Rebuild();
        }

        private void Rebuild() {
            TOrig chain = body;
            foreach (THook hook in hooks) chain = Wrap(hook, chain);
            Invoke = chain;
        }

        private static TOrig Wrap(THook hook, TOrig inner) {
            ParameterExpression[] parameters = typeof(TOrig).GetMethod("Invoke")!.GetParameters()
                .Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Expression call = Expression.Invoke(Expression.Constant(hook), parameters.Prepend<Expression>(Expression.Constant(inner)));
            return Expression.Lambda<TOrig>(call, parameters).Compile();
        }
    }
}
