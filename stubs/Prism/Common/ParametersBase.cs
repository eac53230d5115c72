// Stand-in for Prism (Prism.Common), written for this project from its callers; not the maker's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Common
{
    /// <summary>Named values passed between pages or to dialogs, in the order added; keys are unique.</summary>
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public void Add(string key, object value)
        {
            if (ContainsKey(key)) throw new ArgumentException($"The key '{key}' is already present.", nameof(key));
            _entries.Add(new KeyValuePair<string, object>(key, value));
        }

        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        /// <returns>The value converted to <typeparamref name="T"/>, or default when the key is missing.</returns>
        public T GetValue<T>(string key)
        {
            return TryGetValue<T>(key, out var value) ? value : default;
        }

        /// <returns>True when the key is present, even with a null value (then <paramref name="value"/> is default).</returns>
        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var entry in _entries)
            {
                if (entry.Key != key) continue;
                value = Convert<T>(entry.Value);
                return true;
            }
            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private static T Convert<T>(object value)
        {
            switch (value)
            {
                case null:
                    return default;
                case T typed:
                    return typed;
            }
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsEnum)
                return (T)(value is string text ? Enum.Parse(target, text) : Enum.ToObject(target, value));
            return (T)System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
