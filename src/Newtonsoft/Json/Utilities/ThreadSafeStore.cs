/*
 * Caches values made by a creator function per key: reads use the current dictionary without
 * taking the lock, and a miss builds the value and publishes a new copy of the dictionary holding
 * it.
 */
using System;
using System.Collections.Generic;

namespace Newtonsoft.Json.Utilities
{
    internal class ThreadSafeStore<TKey, TValue>
    {
        private readonly object _lock = new object();
        private Dictionary<TKey, TValue> _store;
        private readonly Func<TKey, TValue> _creator;

        public ThreadSafeStore(Func<TKey, TValue> creator)
        {
            if (creator == null)
            {
                throw new ArgumentNullException("creator");
            }
            this._creator = creator;
        }

        public TValue Get(TKey key)
        {
            if (this._store == null)
            {
                return this.AddValue(key);
            }
            TValue local;
            return !this._store.TryGetValue(key, out local) ? this.AddValue(key) : local;
        }

        private TValue AddValue(TKey key)
        {
            // The creator runs before the lock, so two callers missing the same key can both run
            // it; whichever value is stored first is returned to both.
            TValue local = this._creator(key);
            lock (this._lock)
            {
                if (this._store == null)
                {
                    this._store = new Dictionary<TKey, TValue>();
                    this._store[key] = local;
                    return local;
                }
                TValue local2;
                if (this._store.TryGetValue(key, out local2))
                {
                    return local2;
                }
                // Copying instead of adding in place means a dictionary already handed to readers
                // in Get is not modified afterwards.
                Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>(this._store);
                dictionary[key] = local;
                this._store = dictionary;
            }
            return local;
        }
    }
}
