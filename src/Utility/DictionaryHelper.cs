using System.Collections.Generic;

namespace com.Daldezo.Utility
{
    public static class DictionaryHelper
    {
        /// <summary>
        /// The value of the key, or the type's default when the key is absent.
        /// </summary>
        public static TValue ValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }
    }
}
