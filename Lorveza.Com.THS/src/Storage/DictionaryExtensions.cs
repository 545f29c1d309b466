/*
 * Gets a dictionary value or creates and adds it once, using double-checked locking so the
 * initializer runs only under a caller-supplied lock.
 */
using System.Collections.Generic;

namespace Lorveza.Com.THS.Storage
{
    public static class DictionaryExtensions
    {
        public static TValue GetValue<TKey, TValue>(
            this IDictionary<TKey, TValue> dict, TKey key, object dictLock, System.Func<TValue> valueInitializer)
        {
            TValue existingValue;
            if (dict.TryGetValue(key, out existingValue))
            {
                // first (fast) check; just return it from the dictionary
                return existingValue;
            }

            // Every caller adding to this dictionary must pass the same lock object, or two
            // threads could both miss the key and the second Add would throw.
            lock (dictLock)
            {
                // second (thread-safe) check
                if (dict.TryGetValue(key, out existingValue))
                {
                    return existingValue;
                }
                // not found; add it
                existingValue = valueInitializer();
                dict.Add(key, existingValue);
            }
            return existingValue;
        }
    }


}
