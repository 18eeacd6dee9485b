using System.Collections.Generic;

namespace Flier.Toolbox.Text
{
    static class DictionaryExtensions
    {
        /// <summary>
        /// Returns the value stored for key, or defaultValue when the key is absent.
        /// </summary>
        internal static TValue getOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            return dictionary.TryGetValue(key, out var value) ? value : defaultValue;
        }
    }
}
