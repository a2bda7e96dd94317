using System.Collections.Generic;
using Celeste;
using Celeste.Mod;
using Microsoft.Xna.Framework;

namespace ContortHelper
{
    /// <summary>
    /// Base for triggers that store one value of type T under a string key, in a dictionary the
    /// subclass supplies.
    /// </summary>
    public abstract class AbstractStorageTrigger<T> : AbstractTrigger
    {
        protected AbstractStorageTrigger(EntityData data, Vector2 offset, EntityID id) : base(data, offset, id)
        {
            index = data.Attr("index");
            // The stored value is read once from the map data at construction. Every firing writes
            // that same value.
            state = RetrieveState(data);
            removeKey = data.Bool("removeKey");
        }

        /// <summary>
        /// This method is responsible for setting the <see cref="index"/> and the <see cref="state"/> in the <see cref="Dictionary"/>.
        /// </summary>
        public override void Routine()
        {
            // With removeKey set, the key is deleted instead, and a missing key leaves the
            // dictionary unchanged. Otherwise the indexer adds or overwrites the entry.
            if (removeKey) Dictionary().Remove(index);
            else Dictionary()[index] = state; // This is where everything happens
            // The log line runs in both branches, including removals.
            Logger.Log("ContortHelper", $"Index ${index} is being set to ${state}");
        }

        /// <summary>
        /// This retrieves the state of the specified type from the <see cref="EntityData"/>.
        /// </summary>
        /// <param name="data">The <see cref="EntityData"/> to use during the retrieval.</param>
        /// <returns>Returns the state of the specified type.</returns>
        protected abstract T RetrieveState(EntityData data);
        
        /// <summary>
        /// This method returns the <see cref="Dictionary{TKey,TValue}"/> to save the storage in.
        /// </summary>
        /// <returns>Returns the <see cref="Dictionary{TKey,TValue}"/> to save the storage in.</returns>
        protected abstract Dictionary<string, T> Dictionary();
        
        // These are the properties that are being used
        private readonly string index;
        private readonly T state;
        private readonly bool removeKey;
    }
}
