/*
 * Builds a small JSON tree and writes it out as compact JSON with no whitespace. Each node is a
 * string, an object or an array, and an object keeps its keys and values in two parallel lists.
 * ToString walks the tree recursively through Stringify. Enumeration is passed to
 * JSONObjectEnumerator.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Defective.JSON
{
    public class JSONObject : IEnumerable
    {
        public enum Type
        {
            String,
            Object,
            Array,
        }

        private readonly Type type;
        /// <summary>
        /// Holds an object's field values or an array's items in insertion order, and keys[i] names
        /// list[i] for objects; count and the indexer read only this list.
        /// </summary>
        private readonly List<JSONObject> list = new List<JSONObject>();
        private readonly List<string> keys = new List<string>();
        /// <summary>
        /// Set only on String nodes, which the string overload of AddField creates.
        /// </summary>
        private string stringValue;

        public JSONObject() : this(Type.Object)
        {
        }

        public JSONObject(Type type)
        {
            this.type = type;
        }

        public bool isContainer { get { return type == Type.Object || type == Type.Array; } }
        public int count { get { return list.Count; } }
        public JSONObject this[int index] { get { return list[index]; } }

        public void Add(JSONObject value)
        {
            list.Add(value);
        }

        public void AddField(string name, string value)
        {
            AddField(name, new JSONObject(Type.String) { stringValue = value });
        }

        public void AddField(string name, JSONObject value)
        {
            keys.Add(name);
            list.Add(value);
        }

        public IEnumerator GetEnumerator()
        {
            return new JSONObjectEnumerator(this);
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            Stringify(builder);
            return builder.ToString();
        }

        /// <summary>
        /// Example: an object with fields sku and price writes
        /// {"sku":"9NBLGGH4R315","price":"$0.99"}; a comma goes before every entry except the
        /// first.
        /// </summary>
        private void Stringify(StringBuilder builder)
        {
            if (type == Type.String)
            {
                WriteString(builder, stringValue);
                return;
            }

            builder.Append(type == Type.Object ? '{' : '[');
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(',');
                }
                if (type == Type.Object)
                {
                    WriteString(builder, keys[i]);
                    builder.Append(':');
                }
                list[i].Stringify(builder);
            }
            builder.Append(type == Type.Object ? '}' : ']');
        }

        private static void WriteString(StringBuilder builder, string value)
        {
            builder.Append('"');
            foreach (char c in value)
            {
                if (c == '"' || c == '\\')
                {
                    builder.Append('\\').Append(c);
                }
                else if (c < ' ')
                {
                    builder.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    builder.Append(c);
                }
            }
            builder.Append('"');
        }
    }
}
