// Stand-in for Photon Fusion ChangeDetector: compares a behaviour's [Networked] property values between DetectChanges calls and yields the changed names.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Fusion
{
    public sealed class ChangeDetector
    {
        public enum Source { SimulationState }

        static readonly Dictionary<Type, PropertyInfo[]> cache = new Dictionary<Type, PropertyInfo[]>();

        PropertyInfo[] properties = new PropertyInfo[0];
        object[] previous = new object[0];

        /// <summary>
        /// Init ignores the source argument in this stub and always reads the current property
        /// values by reflection; Fusion reads the network state buffer that the source names.
        /// </summary>
        public void Init(NetworkBehaviour behaviour, Source source, bool copyInitial = true)
        {
            properties = NetworkedProperties(behaviour.GetType());
            previous = new object[properties.Length];
            for (int i = 0; i < properties.Length; i++)
                previous[i] = copyInitial ? properties[i].GetValue(behaviour) : DefaultOf(properties[i].PropertyType);
        }

        public IEnumerable<string> DetectChanges(NetworkBehaviour behaviour, bool copyChanges = true)
        {
            var changed = new List<string>();
            for (int i = 0; i < properties.Length; i++)
            {
                object now = properties[i].GetValue(behaviour);
                if (!Equals(now, previous[i]))
                {
                    changed.Add(properties[i].Name);
                    if (copyChanges) previous[i] = now;
                }
            }
            return changed;
        }

        static object DefaultOf(Type t) => t.IsValueType ? Activator.CreateInstance(t) : null;

        static PropertyInfo[] NetworkedProperties(Type type)
        {
            lock (cache)
            {
                if (cache.TryGetValue(type, out var found)) return found;
                var list = new List<PropertyInfo>();
                for (var t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
                    foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (p.GetCustomAttribute<NetworkedAttribute>() != null && p.CanRead && p.GetIndexParameters().Length == 0)
                            list.Add(p);
                return cache[type] = list.ToArray();
            }
        }
    }
}
