// Stand-in for UnityEngine (Unity engine): Resources, TextAsset, and the prefab files (the stand-in's own JSON form,
// see design.md) with Instantiate's cloning of components, their field values and children.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type type)
        {
            if (cache.TryGetValue(type.Name + ":" + path, out Object found)) return found;
            Object result;
            if (type == typeof(TextAsset)) {
                string file = Prefabs.FindFile(path);
                result = file == null ? null : new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
            } else if (type == typeof(GameObject)) {
                result = Prefabs.FindFile(path) == null ? null : Prefabs.Build(Prefabs.Read(path));
            } else {
                // For any type other than TextAsset and GameObject no file is looked up: a new
                // empty object named after the path is made and cached, so the result is never
                // null here, unlike Unity, which returns null when no asset exists at the path.
                result = (Object)Activator.CreateInstance(type, true);
                result.name = Path.GetFileName(path);
            }
            if (result != null) cache[type.Name + ":" + path] = result;
            return result;
        }
    }

    /// <summary>Reads the prefab and scene files and clones objects.</summary>
    public static class Prefabs
    {
        private static readonly Type[] assetTypes = { typeof(Sprite), typeof(Material), typeof(AudioClip), typeof(U2D.SpriteAtlas) };

        internal static string FindFile(string path)
        {
            foreach (string ext in new[] { ".json", ".txt", ".bytes", "" }) {
                string file = Path.Combine(Engine.ResourcesRoot, path + ext);
                if (File.Exists(file)) return file;
            }
            return null;
        }

        /// <summary>Reads a prefab file with its base (variant) applied.</summary>
        internal static JObject Read(string path)
        {
            return Merge(JObject.Parse(File.ReadAllText(FindFile(path))));
        }

        private static JObject Merge(JObject data)
        {
            if (data["base"] == null) return data;
            JObject result = Read((string)data["base"]);
            foreach (var p in data.Properties().Where(p => p.Name != "base")) {
                if (p.Name == "components" && result["components"] is JObject baseComps) {
                    foreach (var c in ((JObject)p.Value).Properties()) {
                        if (baseComps[c.Name] is JObject fields) fields.Merge(c.Value);
                        else baseComps[c.Name] = c.Value;
                    }
                } else result[p.Name] = p.Value;
            }
            return result;
        }

        /// <summary>Builds a scene file's roots as live objects (references between roots are paths from the scene).</summary>
        public static void BuildScene(string file)
        {
            var scene = new JObject { ["name"] = "scene", ["children"] = JObject.Parse(File.ReadAllText(file))["roots"] };
            GameObject copy = Copy(Build(scene));
            foreach (Transform root in copy.transform.children.ToArray()) {
                root.parentTransform = null;
                Engine.roots.Add(root.gameObject);
                bool active = root.gameObject.selfActive;
                root.gameObject.selfActive = false;
                root.gameObject.SetActive(active);
            }
            copy.transform.children.Clear();
            Engine.DestroyNow(copy);
        }

        internal static GameObject Build(JObject data)
        {
            var fills = new List<Action>();
            GameObject root = null;
            root = BuildNode(data, null, fills);
            foreach (Action fill in fills) fill();
            return root;

            GameObject BuildNode(JObject node, Transform parent, List<Action> later)
            {
                var go = new GameObject((string)node["name"] ?? "GameObject", true);
                if (parent != null) go.transform.SetParent(parent, false);
                go.tag = (string)node["tag"] ?? go.tag;
                go.selfActive = (bool?)node["active"] ?? true;
                var rt = (RectTransform)go.transform;
                if (node["pos"] != null) rt.localPosition = (Vector3)ToValue(node["pos"], typeof(Vector3));
                if (node["size"] != null) rt.sizeDelta = (Vector2)ToValue(node["size"], typeof(Vector2));
                if (node["scale"] != null) rt.localScale = (Vector3)ToValue(node["scale"], typeof(Vector3));
                if (node["pivot"] != null) rt.pivot = (Vector2)ToValue(node["pivot"], typeof(Vector2));
                if (node["components"] is JObject comps)
                    foreach (var p in comps.Properties()) {
                        Type type = FindType(p.Name);
                        var c = (Component)Activator.CreateInstance(type, true);
                        c.go = go;
                        go.components.Add(c);
                        JObject fields = p.Value as JObject ?? new JObject();
                        later.Add(() => SetFields(c, fields, root, 0));
                    }
                if (node["children"] is JArray kids)
                    foreach (JObject kid in kids) BuildNode(kid, go.transform, later);
                return go;
            }
        }

        public static Type FindType(string name)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
                Type t = a.GetTypes().FirstOrDefault(x => (x.Name == name || x.FullName == name) && typeof(Component).IsAssignableFrom(x));
                if (t != null) return t;
            }
            throw new InvalidOperationException("No component type " + name);
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && !IsCoreBase(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        private static bool IsCoreBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);
        }

        private static bool Serialized(FieldInfo f)
        {
            // Private fields of script classes are not copied by Instantiate here even when marked
            // SerializeField, unlike Unity, which copies them; only public fields of scripts and
            // fields declared in this stub's own assembly count.
            return (f.IsPublic || f.DeclaringType.Assembly == typeof(Object).Assembly) && !f.IsNotSerialized && !f.IsInitOnly
                && !typeof(Delegate).IsAssignableFrom(f.FieldType);
        }

        private static bool IsReference(Type t) { return typeof(Object).IsAssignableFrom(t); }

        private static void SetFields(Component c, JObject fields, GameObject root, int depth)
        {
            foreach (var p in fields.Properties()) {
                FieldInfo f = Fields(c.GetType()).FirstOrDefault(x => x.Name == p.Name);
                PropertyInfo prop = f == null ? c.GetType().GetProperty(p.Name) : null;
                if (f == null && prop == null) throw new InvalidOperationException(c.GetType().Name + " has no field " + p.Name);
                object value = Resolve(p.Value, f?.FieldType ?? prop.PropertyType, root);
                if (f != null) f.SetValue(c, value);
                else prop.SetValue(c, value);
            }
            if (depth > 3 || c.GetType().Assembly == typeof(Object).Assembly && !(c is MonoBehaviour)) return;
            // Public fields the prefab leaves null are filled here with a new child object, a new
            // component on a new child, or an empty placeholder asset, for up to four levels of
            // nesting, whereas Unity leaves unassigned fields null.
            foreach (FieldInfo f in Fields(c.GetType()).Where(f => f.IsPublic && fields[f.Name] == null && f.GetValue(c) == null)) {
                if (f.FieldType == typeof(GameObject) || f.FieldType == typeof(Transform) || f.FieldType == typeof(RectTransform)) {
                    var child = new GameObject(f.Name, c.gameObject.isAsset);
                    child.transform.SetParent(c.transform, false);
                    f.SetValue(c, f.FieldType == typeof(GameObject) ? (object)child : child.transform);
                } else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.FieldType != c.GetType()) {
                    var child = new GameObject(f.Name, c.gameObject.isAsset);
                    child.transform.SetParent(c.transform, false);
                    var added = (Component)Activator.CreateInstance(f.FieldType, true);
                    added.go = child;
                    child.components.Add(added);
                    SetFields(added, new JObject(), root, depth + 1);
                    f.SetValue(c, added);
                } else if (assetTypes.Contains(f.FieldType)) {
                    var placeholder = (Object)Activator.CreateInstance(f.FieldType, true);
                    placeholder.name = f.Name;
                    f.SetValue(c, placeholder);
                }
            }
        }

        private static object Resolve(JToken token, Type type, GameObject root)
        {
            if (token.Type == JTokenType.Null) return null;
            if (IsReference(type)) {
                string path = (string)token;
                GameObject go;
                if (assetTypes.Contains(type) || type == typeof(TextAsset)) return Resources.Load(path, type);
                if (path.StartsWith("@")) go = Resources.Load<GameObject>(path.Substring(1));
                else go = path == "" ? root : root.transform.Find(path)?.gameObject;
                if (go == null) throw new InvalidOperationException("No object at " + path);
                if (type == typeof(GameObject)) return go;
                return go.GetComponent(type) ?? (type.IsAbstract ? null : go.AddComponent(type));
            }
            Type element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (element != null && token is JArray array) {
                IList list = type.IsArray ? Array.CreateInstance(element, array.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < array.Count; i++) {
                    object item = Resolve(array[i], element, root);
                    if (type.IsArray) list[i] = item;
                    else list.Add(item);
                }
                return list;
            }
            if (token is JObject obj && type.IsClass && type != typeof(string)) {
                object item = Activator.CreateInstance(type, true);
                foreach (var p in obj.Properties()) {
                    FieldInfo f = type.GetField(p.Name);
                    f.SetValue(item, Resolve(p.Value, f.FieldType, root));
                }
                return item;
            }
            return ToValue(token, type);
        }

        private static object ToValue(JToken token, Type type)
        {
            if (type == typeof(Vector3) || type == typeof(Vector2) || type == typeof(Color)) {
                float[] v = token.ToObject<float[]>();
                float At(int i, float d) { return i < v.Length ? v[i] : d; }
                if (type == typeof(Vector2)) return new Vector2(At(0, 0), At(1, 0));
                if (type == typeof(Vector3)) return new Vector3(At(0, 0), At(1, 0), At(2, 0));
                return new Color(At(0, 1), At(1, 1), At(2, 1), At(3, 1));
            }
            return token.ToObject(type);
        }

        /// <summary>Instantiate: copies the object, its components with their serialized field values, and its children.</summary>
        internal static GameObject Clone(GameObject source, Transform parent, bool worldPositionStays)
        {
            GameObject copy = Copy(source);
            copy.name = source.name + "(Clone)";
            bool active = copy.selfActive;
            copy.selfActive = false;
            if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
            copy.SetActive(active);
            return copy;
        }

        private static GameObject Copy(GameObject source)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            return copy;
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, false) { tag = source.tag, layer = source.layer, selfActive = source.selfActive };
            map[source] = go;
            var from = (RectTransform)source.transform;
            var to = (RectTransform)go.transform;
            map[from] = to;
            to.localPosition = from.localPosition;
            to.localScale = from.localScale;
            to.localRotation = from.localRotation;
            to.sizeDelta = from.sizeDelta;
            to.pivot = from.pivot;
            to.anchorMin = from.anchorMin;
            to.anchorMax = from.anchorMax;
            foreach (Component c in source.components.Skip(1)) {
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.go = go;
                go.components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in source.transform.children) {
                GameObject kid = CopyTree(child.gameObject, map);
                Engine.roots.Remove(kid);
                kid.transform.parentTransform = go.transform;
                go.transform.children.Add(kid.transform);
            }
            return go;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()).Where(Serialized))
                f.SetValue(to, CopyValue(f.GetValue(from), f.GetValue(to), map));
        }

        private static object CopyValue(object value, object fresh, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Array array) {
                Array result = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) result.SetValue(CopyValue(array.GetValue(i), array.GetValue(i), map), i);
                return result;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
                var result = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) result.Add(CopyValue(item, item, map));
                return result;
            }
            // Instances of script-defined classes are returned unchanged, so the clone shares them
            // with the original, unlike Unity, which gives the clone its own deep copy of
            // serialized class values; a class value from this stub's assembly instead stays as
            // the clone's constructor set it.
            if (value != null && !value.GetType().IsValueType && !(value is string) && value.GetType().Assembly == typeof(Object).Assembly)
                return fresh;
            return value;
        }
    }
}
