// Stand-in for the Unity engine: prefabs. A prefab is a view file, Resources/<path>.json, in the
// plainest working form (see the README): a tree of objects with their components and fields.
// A loaded view is an asset: outside the scene, no lifecycle, copied into the scene by Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Views
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>The view at a Resources path, or null when there is none (or the file is not a view).</summary>
        public static GameObject Load(string path)
        {
            var file = Resources.FindFile(path, ".json");
            if (file == null)
            {
                return null;
            }
            var json = JToken.Parse(File.ReadAllText(file)) as JObject;
            if (json == null || json["components"] == null && json["children"] == null)
            {
                return null;
            }
            return Build(json, true);
        }

        /// <summary>Builds a tree from a view node; as an asset, or straight into the scene.</summary>
        public static GameObject Build(JObject json, bool asset)
        {
            var nodes = new List<(JObject, GameObject)>();
            var root = create(json, null, asset, nodes);
            foreach (var (node, go) in nodes)
            {
                var components = (node["components"] as JArray ?? new JArray()).Cast<JObject>().ToList();
                for (var i = 0; i < components.Count; i++)
                {
                    setFields(componentAt(go, components, i), components[i], root);
                }
            }
            if (!asset)
            {
                PlayerLoop.Refresh(root);
            }
            return root;
        }

        private static GameObject create(JObject node, Transform parent, bool asset, List<(JObject, GameObject)> nodes)
        {
            var go = new GameObject((string)node["name"] ?? "GameObject", asset || parent != null);
            go.isAsset = asset;
            if (node["tag"] != null)
            {
                go.tag = (string)node["tag"];
            }
            if (node["layer"] != null)
            {
                go.layer = (int)node["layer"];
            }
            if (node["active"] != null && !(bool)node["active"])
            {
                go.SetActiveSilently(false);
            }
            foreach (JObject c in node["components"] as JArray ?? new JArray())
            {
                var type = FindType((string)c["type"]);
                if (typeof(Transform).IsAssignableFrom(type))
                {
                    go.ReplaceTransform((Transform)Activator.CreateInstance(type, true));
                }
                else
                {
                    var component = (Component)Activator.CreateInstance(type, true);
                    component.gameObjectRef = go;
                    go.components.Add(component);
                }
            }
            if (parent != null)
            {
                go.transform.parentRef = parent;
                parent.children.Add(go.transform);
            }
            if (node["position"] != null)
            {
                go.transform.localPosition = (Vector3)Convert(node["position"], typeof(Vector3), null);
            }
            nodes.Add((node, go));
            foreach (JObject child in node["children"] as JArray ?? new JArray())
            {
                create(child, go.transform, asset, nodes);
            }
            return go;
        }

        private static Component componentAt(GameObject go, List<JObject> components, int index)
        {
            var type = FindType((string)components[index]["type"]);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return go.transform;
            }
            var sameType = components.Take(index).Count(c => FindType((string)c["type"]) == type);
            return go.components.Where(c => c.GetType() == type).ElementAt(sameType);
        }

        public static Type FindType(string fullName)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null)
                       ?? Type.GetType(fullName + ", Assembly-CSharp");
            if (type == null)
            {
                throw new InvalidOperationException("View names an unknown type: " + fullName);
            }
            return type;
        }

        private static void setFields(object target, JObject values, GameObject root)
        {
            foreach (var property in values.Properties().Where(p => p.Name != "type"))
            {
                var type = target.GetType();
                var field = type.GetField(property.Name, Members) ?? findBaseField(type, property.Name);
                if (field != null)
                {
                    field.SetValue(target, Convert(property.Value, field.FieldType, root));
                    continue;
                }
                // A writable property can be set from a view file here, which Unity's serializer,
                // working on fields only, never does; and a name that matches no field or property
                // throws here, whereas Unity skips serialized data for fields a script no longer
                // has.
                var member = type.GetProperty(property.Name, Members);
                if (member == null || !member.CanWrite)
                {
                    throw new InvalidOperationException("View sets an unknown member " + type.FullName + "." + property.Name);
                }
                member.SetValue(target, Convert(property.Value, member.PropertyType, root));
            }
        }

        private static FieldInfo findBaseField(Type type, string name)
        {
            for (var t = type.BaseType; t != null; t = t.BaseType)
            {
                var field = t.GetField(name, Members | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>A JSON value as the member's type: literals, vectors, colours, refs, assets, lists.</summary>
        internal static object Convert(JToken token, Type type, GameObject root)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }
            var obj = token as JObject;
            if (obj != null && obj["ref"] != null)
            {
                return resolve(root, (string)obj["ref"], type);
            }
            if (obj != null && obj["asset"] != null)
            {
                return Resources.Load((string)obj["asset"], typeof(Object).IsAssignableFrom(type) ? type : typeof(Object));
            }
            if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector2Int))
            {
                var coordinates = token.Select(t => (float)t).ToArray();
                if (type == typeof(Vector2Int))
                {
                    return new Vector2Int((int)coordinates[0], (int)coordinates[1]);
                }
                var vector = new Vector3(coordinates[0], coordinates[1], coordinates.Length > 2 ? coordinates[2] : 0);
                return type == typeof(Vector2) ? (object)(Vector2)vector : vector;
            }
            if (type == typeof(Color) || type == typeof(Color32))
            {
                var hex = ((string)token).TrimStart('#');
                Func<int, byte> channel = i => i * 2 < hex.Length ? System.Convert.ToByte(hex.Substring(i * 2, 2), 16) : (byte)255;
                var color = new Color32(channel(0), channel(1), channel(2), channel(3));
                return type == typeof(Color32) ? (object)color : (Color)color;
            }
            if (typeof(Events.UnityEvent).IsAssignableFrom(type))
            {
                var unityEvent = (Events.UnityEvent)Activator.CreateInstance(type);
                unityEvent.persistent = (List<Events.PersistentCall>)Convert(token, typeof(List<Events.PersistentCall>), root);
                return unityEvent;
            }
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = token.Select(t => Convert(t, element, root)).ToList();
                if (type.IsArray)
                {
                    var array = Array.CreateInstance(element, items.Count);
                    for (var i = 0; i < items.Count; i++)
                    {
                        array.SetValue(items[i], i);
                    }
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                items.ForEach(i => list.Add(i));
                return list;
            }
            if (obj != null && !type.IsPrimitive && type != typeof(string))
            {
                var instance = Activator.CreateInstance(type, true);
                setFields(instance, obj, root);
                return instance;
            }
            return token.ToObject(type);
        }

        private static object resolve(GameObject root, string path, Type type)
        {
            var t = path == "." ? root.transform : root.transform.Find(path);
            if (t == null)
            {
                throw new InvalidOperationException("View refers to a missing object: " + path);
            }
            if (type == typeof(GameObject) || type == typeof(Object) || type == typeof(object))
            {
                return t.gameObject;
            }
            var found = t.gameObject.components.FirstOrDefault(type.IsInstanceOfType);
            if (found == null)
            {
                throw new InvalidOperationException("View refers to " + path + " as " + type.Name + ", which it does not hold");
            }
            return found;
        }
    }
}
