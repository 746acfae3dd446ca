/*
 * Converts objects to and from JSON with DataContractJsonSerializer and quotes strings as JSON
 * string literals. Serialize returns UTF-8 text, Deserialize reads a string through an in-memory
 * stream, and EncodeJsString escapes characters by hand.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace IxriLia.App.Data.Helpers
{
    public class JsonHelper
    {
        public static string Serialize<T>(T obj)
        {
            // Uses the runtime type, not T, so a derived object keeps its own members; a null obj
            // throws here.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            MemoryStream stream = new MemoryStream();

            serializer.WriteObject(stream, obj);
            var bytes = stream.ToArray();

            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }

        public static T Deserialize<T>(string json)
        {
            // This instance exists only to supply its type and is then replaced, so T needs a
            // public parameterless constructor.
            T deserializedObject = Activator.CreateInstance<T>();

            // The text is fed in as UTF-16 bytes, an encoding the serializer's JSON reader detects
            // on its own.
            MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(json));
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(deserializedObject.GetType());
            deserializedObject = (T)serializer.ReadObject(ms);

            return deserializedObject;
        }

        public static string EncodeJsString(string s)
        {
            StringBuilder sb = new StringBuilder();
            // Output is wrapped in double quotes, so an empty input yields just two quote
            // characters.
            sb.Append("\"");
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\"':
                        sb.Append("\\\"");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    default:
                        int i = (int)c;
                        if (i < 32 || i > 127)
                        {
                            sb.AppendFormat("\\u{0:X04}", i);
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append("\"");

            return sb.ToString();
        }

    }
}
