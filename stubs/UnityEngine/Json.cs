// Stand-in for the Unity engine: JsonUtility, writing an object's serialized fields as JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Writes what the engine would serialize: public and [SerializeField] instance fields (not
    /// readonly, not [NonSerialized]) of primitive, enum (as its number), string, engine struct,
    /// object reference ({"instanceID":n}), [Serializable] class or struct type, or arrays and
    /// lists of those. Properties and other fields are left out; a null string or class is written
    /// as an empty one, as the engine does.
    /// </summary>
    public static class JsonUtility
    {
        private const int MaxDepth = 10;

        /// <summary>
        /// This stub only writes compact JSON. Unity's JsonUtility also has a ToJson overload with
        /// a prettyPrint flag, and FromJson and FromJsonOverwrite for reading JSON back. None of
        /// these exist here, so calling them will not compile against this stub.
        /// </summary>
        public static string ToJson(object obj)
        {
            if (obj == null)
                return "";
            Type type = obj.GetType();
            if (IsPlain(type) || type.IsArray || IsList(type))
                return "{}";
            var sb = new StringBuilder();
            WriteObject(sb, obj, type, 0);
            return sb.ToString();
        }

        private static void WriteObject(StringBuilder sb, object obj, Type type, int depth)
        {
            sb.Append('{');
            if (depth <= MaxDepth)
            {
                bool first = true;
                foreach (FieldInfo field in SerializedFields(type))
                {
                    if (!first)
                        sb.Append(',');
                    first = false;
                    WriteString(sb, field.Name);
                    sb.Append(':');
                    WriteValue(sb, field.GetValue(obj), field.FieldType, depth + 1);
                }
            }
            sb.Append('}');
        }

        /// <summary>Base class fields first; engine classes (MonoBehaviour and up) add none.</summary>
        private static List<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                if (IsEngine(t) && typeof(Object).IsAssignableFrom(t))
                    break;
                chain.Insert(0, t);
            }
            var fields = new List<FieldInfo>();
            foreach (Type t in chain)
            {
                bool engine = IsEngine(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
                        continue;
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
                        continue;
                    if (!IsSerializable(f.FieldType, true))
                        continue;
                    fields.Add(f);
                }
            }
            return fields;
        }

        private static bool IsSerializable(Type type, bool allowCollection)
        {
            if (IsPlain(type) || typeof(Object).IsAssignableFrom(type))
                return true;
            if (type.IsArray)
                return allowCollection && type.GetArrayRank() == 1 && IsSerializable(type.GetElementType(), false);
            if (IsList(type))
                return allowCollection && IsSerializable(type.GetGenericArguments()[0], false);
            if (type.IsAbstract || type.IsInterface || typeof(Delegate).IsAssignableFrom(type))
                return false;
            // Runtime library types (dictionaries, sets, DateTime...) are not serialized even when marked.
            return IsEngine(type) || type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly;
        }

        private static void WriteValue(StringBuilder sb, object value, Type type, int depth)
        {
            if (type == typeof(string))
            {
                WriteString(sb, (string)value ?? "");
            }
            else if (type == typeof(bool))
            {
                sb.Append((bool)value ? "true" : "false");
            }
            else if (type == typeof(float))
            {
                WriteNumber(sb, ((float)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (type == typeof(double))
            {
                WriteNumber(sb, ((double)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (type.IsEnum)
            {
                sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            }
            else if (type == typeof(char))
            {
                sb.Append(((int)(char)value).ToString(CultureInfo.InvariantCulture));
            }
            else if (type.IsPrimitive)
            {
                sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (typeof(Object).IsAssignableFrom(type))
            {
                var obj = value as Object;
                sb.Append("{\"instanceID\":").Append(obj != null ? obj.GetInstanceID() : 0).Append('}');
            }
            else if (type.IsArray || IsList(type))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                sb.Append('[');
                if (value != null)
                {
                    bool first = true;
                    foreach (object item in (IEnumerable)value)
                    {
                        if (!first)
                            sb.Append(',');
                        first = false;
                        WriteValue(sb, item, element, depth);
                    }
                }
                sb.Append(']');
            }
            else
            {
                WriteObject(sb, value ?? NewDefault(type), type, depth);
            }
        }

        /// <summary>Floats always carry a fraction, e.g. 1 is written as 1.0.</summary>
        private static void WriteNumber(StringBuilder sb, string text)
        {
            sb.Append(text);
            if (text.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) < 0)
                sb.Append(".0");
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        private static object NewDefault(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        private static bool IsPlain(Type type) { return type.IsPrimitive || type.IsEnum || type == typeof(string); }

        private static bool IsList(Type type) { return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>); }

        private static bool IsEngine(Type type) { return type.Assembly == typeof(JsonUtility).Assembly; }
    }
}
