// Stand-in for MonoMod's MonoMod.Utils.DynData<T>: reads and writes an object's fields and properties by name through reflection.
using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace MonoMod.Utils
{
    public class DynData<T> where T : class
    {
        private const BindingFlags Flags =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // One lookup per member name; the class is generic over T, so this cache is per type + name.
        // A null entry means T and its base types have no such field or property.
        private static readonly ConcurrentDictionary<string, MemberInfo> members = new();

        private readonly T target;

        public DynData(T obj)
        {
            target = obj ?? throw new ArgumentNullException(nameof(obj));
        }

        public object this[string name]
        {
            get
            {
                switch (Find(name))
                {
                    case FieldInfo field:
                        return field.GetValue(target);
                    case PropertyInfo property:
                        return property.GetValue(target);
                    default:
                        throw new MissingMemberException(typeof(T).FullName, name);
                }
            }
            set
            {
                switch (Find(name))
                {
                    case FieldInfo field:
                        field.SetValue(target, value);
                        break;
                    case PropertyInfo property:
                        property.SetValue(target, value);
                        break;
                    default:
                        throw new MissingMemberException(typeof(T).FullName, name);
                }
            }
        }

        public TValue Get<TValue>(string name) => (TValue) this[name];

        private static MemberInfo Find(string name) => members.GetOrAdd(name, Lookup);

        // Walks from T up through its base types; on one type a field wins over a property of the same name.
        private static MemberInfo Lookup(string name)
        {
            for (Type t = typeof(T); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, Flags);
                if (field != null)
                    return field;
                PropertyInfo property = t.GetProperty(name, Flags);
                if (property != null && property.GetIndexParameters().Length == 0)
                    return property;
            }
            return null;
        }
    }
}
