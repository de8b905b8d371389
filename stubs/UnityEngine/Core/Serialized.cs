// Stand-in for Unity's scene deserializer: sets a component's serialized (often private) field by
// name, as a scene file would. The host's scene builders and the tests use it.
using System;
using System.Reflection;

namespace UnityEngine
{
    public static class Serialized
    {
        public static FieldInfo Field(Type type, string field)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            return null;
        }

        public static T Set<T>(T target, string field, object value)
        {
            var f = Field(target.GetType(), field) ?? throw new MissingFieldException(target.GetType().Name, field);
            f.SetValue(target, value);
            return target;
        }

        public static object Get(object target, string field) =>
            (Field(target.GetType(), field) ?? throw new MissingFieldException(target.GetType().Name, field)).GetValue(target);
    }
}
