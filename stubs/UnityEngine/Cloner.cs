// Stand-in for the engine's Instantiate copy (engine internals, no Unity public API): deep copy of a
// hierarchy's components and their serialized fields, with references into the copied hierarchy remapped.
// Serialized: public or [SerializeField] non-static non-readonly fields not [NonSerialized] in game types;
// every such field in the engine stand-in's own types (their state is what the engine would serialize).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const BindingFlags kFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>
        /// Unity's serializer stops nesting serialized classes at 10 levels, so this copy follows
        /// deeper graphs than the engine does.
        /// </summary>
        private const int kMaxDepth = 16;
        private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, bool> s_plain = new Dictionary<Type, bool>();
        private static readonly Assembly s_engineAssembly = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            if (source == null && original is Component)
            {
                source = ((Component)original).gameObject;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (source == null && original is Material)
            {
                Material material = new Material((Material)original);
                material.name = original.name + "(Clone)";
                return material;
            }
            if (source == null)
            {
                Object asset = CreateInstance(original.GetType());
                map[original] = asset;
                CopyFields(original, asset, map);
                asset.name = original.name + "(Clone)";
                return asset;
            }

            GameObject copy = CopyTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            copy.name = source.name + "(Clone)";

            Transform src = source.transform;
            Transform t = copy.transform;
            if (position.HasValue)
            {
                t.SetParent(parent, false);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent != null && !worldSpace)
            {
                t.SetParent(parent, false);
            }
            else
            {
                Vector3 worldPos = src.position;
                Quaternion worldRot = src.rotation;
                t.SetParent(parent, false);
                t.position = worldPos;
                t.rotation = worldRot;
            }
            if (copy.IsRunning)
            {
                Lifecycle.Activate(copy);
            }
            return map[original];
        }

        /// <summary>Creates the GameObjects and components of the copy (no messages, fields not yet copied).</summary>
        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name);
            go.m_activeSelf = source.m_activeSelf;
            go.layer = source.layer;
            go.tag = source.tag;
            go.isStatic = source.isStatic;
            map[source] = go;
            foreach (Component c in source.m_components)
            {
                if (c.m_destroyed)
                {
                    continue;
                }
                Component d;
                if (c is Transform)
                {
                    d = c is RectTransform ? go.UseRectTransform() : go.transform;
                }
                else
                {
                    d = go.CreateComponent(c.GetType());
                }
                map[c] = d;
            }
            foreach (Transform child in source.transform.m_children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.m_parent = go.transform;
                go.transform.m_children.Add(childCopy.transform);
            }
            return go;
        }

        private static Object CreateInstance(Type type)
        {
            return (Object)Activator.CreateInstance(type, true);
        }

        private static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] result;
            lock (s_fields)
            {
                if (s_fields.TryGetValue(type, out result))
                {
                    return result;
                }
            }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(kFlags))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    bool engineType = t.Assembly == s_engineAssembly;
                    if (engineType || f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                    {
                        list.Add(f);
                    }
                }
            }
            result = list.ToArray();
            lock (s_fields)
            {
                s_fields[type] = result;
            }
            return result;
        }

        /// <summary>Value type holding only primitives and plain value types: copied as is.</summary>
        private static bool IsPlainValue(Type type)
        {
            bool plain;
            lock (s_plain)
            {
                if (s_plain.TryGetValue(type, out plain))
                {
                    return plain;
                }
            }
            plain = true;
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Type ft = f.FieldType;
                if (!(ft.IsPrimitive || ft.IsEnum || (ft.IsValueType && ft != type && IsPlainValue(ft))))
                {
                    plain = false;
                    break;
                }
            }
            lock (s_plain)
            {
                s_plain[type] = plain;
            }
            return plain;
        }

        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
            {
                object value;
                if (TryCopy(f.GetValue(src), f.FieldType, map, 0, out value))
                {
                    f.SetValue(dst, value);
                }
            }
        }

        /// <summary>Copies a serialized value; false when the type is not serialized (the field keeps its initializer).</summary>
        private static bool TryCopy(object value, Type type, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = null;
            if (typeof(Object).IsAssignableFrom(type))
            {
                Object o = value as Object;
                Object mapped;
                result = !ReferenceEquals(o, null) && map.TryGetValue(o, out mapped) ? mapped : o;
                return true;
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal))
            {
                result = value;
                return true;
            }
            if (depth > kMaxDepth)
            {
                return false;
            }
            if (type.IsArray)
            {
                Array array = value as Array;
                if (array == null)
                {
                    result = null;
                    return true;
                }
                // Unity does not serialize multidimensional arrays, so the copy keeps its own
                // value there; here the array is cloned shallowly and its reference elements are
                // shared with the source.
                if (type.GetArrayRank() != 1)
                {
                    result = array.Clone();
                    return true;
                }
                Type element = type.GetElementType();
                Array copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item;
                    if (!TryCopy(array.GetValue(i), element, map, depth + 1, out item))
                    {
                        return false;
                    }
                    copy.SetValue(item, i);
                }
                result = copy;
                return true;
            }
            // Unity does not serialize lists of lists or arrays of arrays, but here each level is
            // copied element by element through this recursion.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = value as IList;
                if (list == null)
                {
                    result = null;
                    return true;
                }
                Type element = type.GetGenericArguments()[0];
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object entry in list)
                {
                    object item;
                    if (!TryCopy(entry, element, map, depth + 1, out item))
                    {
                        return false;
                    }
                    copy.Add(item);
                }
                result = copy;
                return true;
            }
            bool serializable = type.Assembly == s_engineAssembly || (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly);
            if (!serializable || type.IsAbstract || type.IsInterface || type == typeof(object) || typeof(Delegate).IsAssignableFrom(type))
            {
                return false;
            }
            // A null custom serializable object stays null here; Unity's serializer keeps no null
            // in such a field, so the copy gets a new default instance.
            if (value == null)
            {
                result = null;
                return true;
            }
            // The runtime type of the value is copied, whereas Unity serializes a plain field by
            // its declared type, so a derived instance would come back as the base type with only
            // the base type's fields.
            Type actual = value.GetType();
            if (type.IsValueType && IsPlainValue(actual))
            {
                result = value;
                return true;
            }
            object target;
            if (type.IsValueType)
            {
                target = RuntimeHelpers.GetUninitializedObject(actual);
            }
            else
            {
                try
                {
                    target = Activator.CreateInstance(actual, true);
                }
                catch (MissingMethodException)
                {
                    target = RuntimeHelpers.GetUninitializedObject(actual);
                }
            }
            foreach (FieldInfo f in SerializedFields(actual))
            {
                object item;
                if (TryCopy(f.GetValue(value), f.FieldType, map, depth + 1, out item))
                {
                    f.SetValue(target, item);
                }
                else if (type.IsValueType)
                {
                    f.SetValue(target, f.GetValue(value));
                }
            }
            result = target;
            return true;
        }
    }
}
