// Stand-in for Wintellect Power Collections: only the MultiDictionary<TKey, TValue> members this
// project calls. Each key maps to a collection of values; without duplicates a value is held once
// per key.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Wintellect.PowerCollections
{
    public class MultiDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, ICollection<TValue>>>
    {
        private readonly bool _AllowDuplicateValues;
        private readonly Dictionary<TKey, List<TValue>> _Entries = new Dictionary<TKey, List<TValue>>();
        private readonly IEqualityComparer<TValue> _ValueComparer = EqualityComparer<TValue>.Default;

        public MultiDictionary(bool allowDuplicateValues)
        {
            _AllowDuplicateValues = allowDuplicateValues;
        }

        /// <summary>Adds the value under the key; without duplicates an equal value already there is replaced.</summary>
        public void Add(TKey key, TValue value)
        {
            List<TValue> values;
            if (!_Entries.TryGetValue(key, out values))
            {
                values = new List<TValue>();
                _Entries.Add(key, values);
            }
            if (!_AllowDuplicateValues)
            {
                int index = values.FindIndex(v => _ValueComparer.Equals(v, value));
                if (index >= 0)
                {
                    values[index] = value;
                    return;
                }
            }
            values.Add(value);
        }

        /// <summary>Removes one occurrence of the value under the key; a key left without values goes.</summary>
        public bool Remove(TKey key, TValue value)
        {
            List<TValue> values;
            if (!_Entries.TryGetValue(key, out values))
                return false;
            int index = values.FindIndex(v => _ValueComparer.Equals(v, value));
            if (index < 0)
                return false;
            values.RemoveAt(index);
            if (values.Count == 0)
                _Entries.Remove(key);
            return true;
        }

        public bool Contains(TKey key, TValue value)
        {
            List<TValue> values;
            return _Entries.TryGetValue(key, out values) && values.Any(v => _ValueComparer.Equals(v, value));
        }

        public bool ContainsKey(TKey key)
        {
            return _Entries.ContainsKey(key);
        }

        /// <summary>All values of all keys (a snapshot).</summary>
        public ICollection<TValue> Values
        {
            get { return _Entries.Values.SelectMany(v => v).ToList().AsReadOnly(); }
        }

        /// <summary>The values under the key (a snapshot); empty for a key not present.</summary>
        public ICollection<TValue> this[TKey key]
        {
            get
            {
                List<TValue> values;
                if (!_Entries.TryGetValue(key, out values))
                    return new TValue[0];
                return values.ToList().AsReadOnly();
            }
        }

        public void Clear()
        {
            _Entries.Clear();
        }

        public IEnumerator<KeyValuePair<TKey, ICollection<TValue>>> GetEnumerator()
        {
            foreach (KeyValuePair<TKey, List<TValue>> entry in _Entries)
                yield return new KeyValuePair<TKey, ICollection<TValue>>(entry.Key, entry.Value.AsReadOnly());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
