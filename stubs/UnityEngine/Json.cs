// Stand-in for UnityEngine (the Unity engine): JsonUtility (Unity's serialization rules, text by System.Text.Json) and Resources (JSON assets shipped beside the game assembly).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

// [Serializable] / [NonSerialized] are read as Unity reads them, not for formatter serialization.
#pragma warning disable SYSLIB0050

namespace UnityEngine
{
    /// <summary>
    /// Public fields and [SerializeField] private fields of [Serializable] classes and structs: primitives, strings,
    /// enums (as numbers), nested serializable types, List&lt;T&gt; and arrays. [NonSerialized], readonly fields,
    /// properties, DateTime and other system types are skipped. An engine object is written as {"instanceID": id}
    /// and read back as null.
    /// </summary>
    public static class JsonUtility
    {
        private const int MaxDepth = 10;

        private static readonly JsonSerializerOptions s_pretty = new JsonSerializerOptions { WriteIndented = true, NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals };
        private static readonly JsonSerializerOptions s_compact = new JsonSerializerOptions { NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals };

        public static string ToJson(object _obj, bool _prettyPrint = false)
        {
            if (_obj == null)
                return string.Empty;
            return WriteObject(_obj, 0).ToJsonString(_prettyPrint ? s_pretty : s_compact);
        }

        public static T FromJson<T>(string _json)
        {
            if (typeof(Object).IsAssignableFrom(typeof(T)))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + typeof(T).Name + ".'");
            object obj = NewInstance(typeof(T));
            if (string.IsNullOrEmpty(_json))
                return default(T);
            ReadObject(JsonNode.Parse(_json) as JsonObject, ref obj, 0);
            return (T)obj;
        }

        public static void FromJsonOverwrite(string _json, object _objectToOverwrite)
        {
            if (string.IsNullOrEmpty(_json) || _objectToOverwrite == null)
                return;
            ReadObject(JsonNode.Parse(_json) as JsonObject, ref _objectToOverwrite, 0);
        }

        #region Rules

        /// <summary>A class or struct of the game or its plug-ins marked [Serializable] (not a system type, delegate or engine object).</summary>
        internal static bool IsSerializableType(Type _type)
        {
            return (_type.Attributes & TypeAttributes.Serializable) != 0
                && _type.Assembly != typeof(object).Assembly
                && !typeof(Delegate).IsAssignableFrom(_type)
                && !typeof(Object).IsAssignableFrom(_type)
                && !_type.IsAbstract && !_type.IsPrimitive && !_type.IsEnum;
        }

        internal static object NewInstance(Type _type)
        {
            if (_type.IsValueType || _type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(_type, true);
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(_type);
        }

        private static bool IsLeaf(Type _type)
        {
            return _type.IsPrimitive || _type.IsEnum || _type == typeof(string);
        }

        private static bool IsFieldType(Type _type)
        {
            if (IsLeaf(_type) || typeof(Object).IsAssignableFrom(_type) || IsSerializableType(_type))
                return true;
            Type element = ElementType(_type);
            return element != null && ElementType(element) == null && IsFieldType(element);
        }

        private static Type ElementType(Type _type)
        {
            if (_type.IsArray)
                return _type.GetElementType();
            if (_type.IsGenericType && _type.GetGenericTypeDefinition() == typeof(List<>))
                return _type.GetGenericArguments()[0];
            return null;
        }

        /// <summary>Serialized fields, base classes first (engine base classes have none).</summary>
        private static List<FieldInfo> Fields(Type _type)
        {
            List<Type> chain = new List<Type>();
            for (Type t = _type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                chain.Insert(0, t);
            List<FieldInfo> fields = new List<FieldInfo>();
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsNotSerialized || f.IsInitOnly)
                        continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
                        continue;
                    if (IsFieldType(f.FieldType))
                        fields.Add(f);
                }
            }
            return fields;
        }

        #endregion

        #region Writing

        private static JsonObject WriteObject(object _obj, int _depth)
        {
            JsonObject node = new JsonObject();
            foreach (FieldInfo f in Fields(_obj.GetType()))
            {
                JsonNode value = WriteValue(f.GetValue(_obj), f.FieldType, _depth + 1);
                if (value != null)
                    node[f.Name] = value;
            }
            return node;
        }

        private static JsonNode WriteValue(object _value, Type _type, int _depth)
        {
            if (typeof(Object).IsAssignableFrom(_type))
                return new JsonObject { ["instanceID"] = Object.IsNull((Object)_value) ? 0 : ((Object)_value).GetInstanceID() };
            if (_type == typeof(string))
                return JsonValue.Create((string)_value ?? string.Empty);
            if (_type.IsEnum)
                return JsonValue.Create(Convert.ToInt64(_value));
            if (_type == typeof(bool))
                return JsonValue.Create((bool)_value);
            if (_type == typeof(float))
                return JsonValue.Create((float)_value);
            if (_type == typeof(double))
                return JsonValue.Create((double)_value);
            if (_type.IsPrimitive)
                return JsonValue.Create(Convert.ToDecimal(_value));
            if (_depth > MaxDepth)
                return null;
            Type element = ElementType(_type);
            if (element != null)
            {
                JsonArray array = new JsonArray();
                if (_value != null)
                    foreach (object item in (IEnumerable)_value)
                        array.Add(WriteValue(item, element, _depth + 1));
                return array;
            }
            // As Unity: a null serializable class is written with its default values.
            return WriteObject(_value ?? NewInstance(_type), _depth);
        }

        #endregion

        #region Reading

        private static void ReadObject(JsonObject _node, ref object _obj, int _depth)
        {
            if (_node == null)
                return;
            foreach (FieldInfo f in Fields(_obj.GetType()))
            {
                if (!_node.TryGetPropertyValue(f.Name, out JsonNode value) || value == null)
                    continue;
                try
                {
                    f.SetValue(_obj, ReadValue(value, f.FieldType, f.GetValue(_obj), _depth + 1));
                }
                catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is OverflowException)
                {
                    // A value of the wrong kind leaves the field as it was, as Unity does.
                }
            }
        }

        private static object ReadValue(JsonNode _node, Type _type, object _current, int _depth)
        {
            if (typeof(Object).IsAssignableFrom(_type))
                return null;
            if (_type == typeof(string))
                return _node.GetValue<string>();
            if (_type == typeof(bool))
                return _node.GetValue<bool>();
            if (_type.IsEnum)
                return Enum.ToObject(_type, _node.GetValue<long>());
            if (_type.IsPrimitive)
            {
                JsonElement e = _node.GetValue<JsonElement>();
                if (_type == typeof(float) || _type == typeof(double))
                    return Convert.ChangeType(e.ValueKind == JsonValueKind.String ? double.Parse(e.GetString(), System.Globalization.CultureInfo.InvariantCulture) : e.GetDouble(), _type);
                return Convert.ChangeType(e.GetDecimal(), _type);
            }
            Type element = ElementType(_type);
            if (element != null)
            {
                JsonArray array = _node.AsArray();
                IList list = _type.IsArray ? Array.CreateInstance(element, array.Count) : (IList)Activator.CreateInstance(_type);
                for (int i = 0; i < array.Count; i++)
                {
                    object item = array[i] == null ? null : ReadValue(array[i], element, null, _depth + 1);
                    if (_type.IsArray)
                        list[i] = item;
                    else
                        list.Add(item);
                }
                return list;
            }
            object obj = _current ?? NewInstance(_type);
            ReadObject(_node as JsonObject, ref obj, _depth);
            return obj;
        }

        #endregion
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

        /// <summary>
        /// A ScriptableObject asset from AppContext.BaseDirectory/Resources/&lt;path&gt;.json, filled as JsonUtility
        /// would; the same instance on later calls; null when there is no such asset.
        /// </summary>
        public static T Load<T>(string _path) where T : Object
        {
            if (s_loaded.TryGetValue(_path, out Object found) && found is T loaded)
                return loaded;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", _path + ".json");
            // Only ScriptableObject types are loaded here, from a JSON file, and every other type
            // gives null, unlike Unity, whose Resources.Load also loads textures, prefabs, audio
            // and other asset types from Resources folders.
            if (!typeof(ScriptableObject).IsAssignableFrom(typeof(T)) || !File.Exists(file))
                return null;
            ScriptableObject asset = ScriptableObject.CreateInstance(typeof(T));
            asset.name = Path.GetFileName(_path);
            JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
            s_loaded[_path] = asset;
            return (T)(Object)asset;
        }

        /// <summary>Scene objects of the type (or GameObjects), active or not.</summary>
        public static Object[] FindObjectsOfTypeAll(Type _type)
        {
            List<Object> list = new List<Object>();
            // Only scene GameObjects and their components are gathered here, and prefabs are
            // skipped, unlike Unity, whose FindObjectsOfTypeAll also returns loaded assets such as
            // prefabs, materials and ScriptableObjects. Assets already returned by Load are not
            // included either.
            foreach (GameObject go in Engine.Objects)
            {
                if (go.IsPrefab)
                    continue;
                if (_type.IsInstanceOfType(go))
                    list.Add(go);
                foreach (Component c in go.m_components)
                    if (_type.IsInstanceOfType(c))
                        list.Add(c);
            }
            return list.ToArray();
        }

        internal static void ClearCache()
        {
            s_loaded.Clear();
        }
    }
}
