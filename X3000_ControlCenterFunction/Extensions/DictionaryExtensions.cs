using System.Collections.Generic;

namespace X3000_ControlCenterFunction.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Liefert den Wert zum Schlüssel, oder defaultValue wenn der Schlüssel fehlt
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}
