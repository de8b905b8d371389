// Stand-in for Photon Fusion NetworkDictionary<K,V>: a fixed-capacity dictionary (a real Dictionary underneath, shared by copies).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Fusion
{
    public struct NetworkDictionary<K, V> : IEnumerable<KeyValuePair<K, V>>
    {
        readonly Dictionary<K, V> map;
        readonly int capacity;

        /// <summary>
        /// Fusion backs a NetworkDictionary with a NetworkBehaviour's networked state, declared as
        /// a [Networked, Capacity] property; here copies of the struct share one heap Dictionary.
        /// </summary>
        public NetworkDictionary(int capacity)
        {
            if (capacity <= 0) throw new ArgumentOutOfRangeException(nameof(capacity));
            this.capacity = capacity;
            map = new Dictionary<K, V>(capacity);
        }

        Dictionary<K, V> Map => map ?? throw new InvalidOperationException("NetworkDictionary was not created with a capacity");

        public int Count => map?.Count ?? 0;

        public V Get(K key) => Map.TryGetValue(key, out var v) ? v : throw new KeyNotFoundException($"Key {key} not in NetworkDictionary");

        public bool TryGet(K key, out V value)
        {
            if (map == null) { value = default; return false; }
            return map.TryGetValue(key, out value);
        }

        public V Set(K key, V value)
        {
            if (!Map.ContainsKey(key) && map.Count >= capacity) throw new InvalidOperationException("NetworkDictionary is full");
            map[key] = value;
            return value;
        }

        public bool Add(K key, V value)
        {
            if (Map.ContainsKey(key) || map.Count >= capacity) return false;
            map.Add(key, value);
            return true;
        }

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator() =>
            (map ?? new Dictionary<K, V>()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => $"NetworkDictionary({Count}/{capacity})";
    }
}
