// Stand-in for UnityEngine.JsonUtility (ToJson) and for the game's Lib.RapidSheetData.LitJson, which
// hands on to the LitJson package.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Writes the fields Unity serializes (public or [SerializeField]), nested [Serializable] classes,
    /// arrays and Lists; enums as numbers, numbers in invariant culture, null strings as "", null lists
    /// as [], null nested classes as their defaults, objects as {"instanceID":0}.
    /// </summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj == null)
            {
                return "";
            }
            var sb = new StringBuilder();
            WriteObject(sb, obj, obj.GetType(), 0);
            return sb.ToString();
        }

        private static void WriteObject(StringBuilder sb, object obj, Type type, int depth)
        {
            if (obj == null)
            {
                obj = depth > 10 ? null : Activator.CreateInstance(type, true);
            }
            sb.Append('{');
            bool first = true;
            if (obj != null)
            {
                var chain = new System.Collections.Generic.List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                {
                    chain.Insert(0, t);
                }
                foreach (var t in chain)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!Cloner.IsSerialized(f) || typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType))
                        {
                            continue;
                        }
                        if (!first)
                        {
                            sb.Append(',');
                        }
                        first = false;
                        WriteString(sb, f.Name);
                        sb.Append(':');
                        WriteValue(sb, f.GetValue(obj), f.FieldType, depth + 1);
                    }
                }
            }
            sb.Append('}');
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
            else if (type.IsEnum)
            {
                sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            }
            else if (type == typeof(float))
            {
                sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (type == typeof(double))
            {
                sb.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (type.IsPrimitive)
            {
                sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (typeof(Object).IsAssignableFrom(type))
            {
                // Every object reference, null or not, is written with ID 0 here, where Unity
                // writes the referenced object's instance ID.
                sb.Append("{\"instanceID\":0}");
            }
            else if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                sb.Append('[');
                if (value != null)
                {
                    bool first = true;
                    foreach (var item in (IEnumerable)value)
                    {
                        if (!first)
                        {
                            sb.Append(',');
                        }
                        first = false;
                        WriteValue(sb, item, element, depth + 1);
                    }
                }
                sb.Append(']');
            }
            else
            {
                WriteObject(sb, value, type, depth);
            }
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
                        if (c < 0x20)
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append('"');
        }
    }
}

namespace Lib.RapidSheetData.LitJson
{
    /// <summary>
    /// Hands on to the LitJson package, which maps int to long, float and double, double to float and
    /// enums from numbers, and skips JSON properties the class lacks; numbers past int range are also
    /// taken into double and float fields here.
    /// </summary>
    public static class JsonMapper
    {
        static JsonMapper()
        {
            global::LitJson.JsonMapper.RegisterImporter<long, double>(value => value);
            global::LitJson.JsonMapper.RegisterImporter<long, float>(value => value);
        }

        public static T ToObject<T>(string json)
        {
            return global::LitJson.JsonMapper.ToObject<T>(json);
        }

        public static string ToJson(object obj)
        {
            return global::LitJson.JsonMapper.ToJson(obj);
        }
    }
}
