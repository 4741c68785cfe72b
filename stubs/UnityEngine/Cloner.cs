// Stand-in for the Unity engine: Instantiate. It copies a whole hierarchy with every component's
// serialized fields (public or [SerializeField], of serializable types), and points references
// inside the copied hierarchy at the copies; references outside it stay.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position)
        {
            var sourceObject = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceObject == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null or not a GameObject or Component.");
            }

            var map = new Dictionary<Object, Object>();
            var copy = copyObjects(sourceObject.transform, map);
            copy.name = sourceObject.name + "(Clone)";
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component)
                {
                    copyFields(pair.Key, pair.Value, map);
                }
            }

            if (parent != null)
            {
                copy.transform.parentRef = parent;
                parent.children.Add(copy.transform);
                if (worldPositionStays)
                {
                    copy.transform.position = sourceObject.transform.position;
                }
            }
            else
            {
                PlayerLoop.AddRoot(copy);
            }
            if (position.HasValue)
            {
                copy.transform.position = position.Value;
            }
            PlayerLoop.Refresh(copy);
            return map[original];
        }

        /// <summary>Makes the objects and components (without their fields yet), outside the scene.</summary>
        private static GameObject copyObjects(Transform source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.gameObject.name, true);
            go.isAsset = false;
            go.tag = source.gameObject.tag;
            go.layer = source.gameObject.layer;
            if (!source.gameObject.activeSelf)
            {
                go.SetActiveSilently(false);
            }
            map[source.gameObject] = go;
            if (source.GetType() != typeof(Transform))
            {
                go.ReplaceTransform((Transform)Activator.CreateInstance(source.GetType(), true));
            }
            map[source] = go.transform;
            foreach (var c in source.gameObject.components.Skip(1).Where(c => !c.destroyed))
            {
                var component = (Component)Activator.CreateInstance(c.GetType(), true);
                component.gameObjectRef = go;
                go.components.Add(component);
                map[c] = component;
            }
            foreach (var child in source.children)
            {
                var childCopy = copyObjects(child, map);
                childCopy.transform.parentRef = go.transform;
                go.transform.children.Add(childCopy.transform);
            }
            return go;
        }

        private static void copyFields(object source, object target, Dictionary<Object, Object> map)
        {
            if (source is Behaviour)
            {
                ((Behaviour)target).enabledState = ((Behaviour)source).enabledState;
            }
            for (var type = source.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                var engineType = type.Assembly == typeof(Object).Assembly;
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || (field.Attributes & FieldAttributes.NotSerialized) != 0 || typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    if (!engineType && !field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                    {
                        continue;
                    }
                    object value;
                    if (copyValue(field.GetValue(source), field.FieldType, map, out value))
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        /// <summary>False for what the engine does not serialize; the copy keeps its own default then.</summary>
        internal static bool copyValue(object value, Type declared, Dictionary<Object, Object> map, out object result)
        {
            result = value;
            // A null field stays null on the copy; Unity's serializer instead gives a clone an
            // empty array or list, or a new instance of a [Serializable] class, where the original
            // held null.
            if (value == null)
            {
                return !declared.IsInterface && declared != typeof(object);
            }
            if (value is Object)
            {
                Object mapped;
                if (map.TryGetValue((Object)value, out mapped))
                {
                    result = mapped;
                }
                return true;
            }
            var type = value.GetType();
            // Structs are copied whole here, without Unity's [Serializable] check and without
            // walking their fields, so a reference inside a struct to an object in the copied
            // hierarchy still points at the original.
            if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType)
            {
                return true;
            }
            if (declared.IsInterface || declared == typeof(object) || declared.IsAbstract)
            {
                return false;
            }
            if (type.IsArray)
            {
                var source = (Array)value;
                var element = type.GetElementType();
                var array = Array.CreateInstance(element, source.Length);
                for (var i = 0; i < source.Length; i++)
                {
                    object item;
                    if (copyValue(source.GetValue(i), element, map, out item))
                    {
                        array.SetValue(item, i);
                    }
                }
                result = array;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var element = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                foreach (var entry in (IList)value)
                {
                    object item;
                    list.Add(copyValue(entry, element, map, out item) ? item : null);
                }
                result = list;
                return true;
            }
            if (type.GetCustomAttribute<SerializableAttribute>() == null || typeof(IDictionary).IsAssignableFrom(type))
            {
                return false;
            }
            var copy = Activator.CreateInstance(type, true);
            copyFields(value, copy, map);
            result = copy;
            return true;
        }
    }
}
