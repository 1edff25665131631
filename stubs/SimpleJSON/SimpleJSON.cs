// Stand-in for SimpleJSON, the small JSON library through which the game reads every server reply
// and writes its request bodies: JSON.Parse, JSONNode and its kinds JSONClass (object), JSONArray
// and JSONData (text, number, true/false/null). Reading hands on to System.Text.Json.
// A key or index that is not there gives a node that equals null, whose Value is "", whose string
// conversion is null, whose As* give their defaults and whose Count is 0; writing into it creates
// the object or array it stands for in its parent.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        /// <summary>Throws when p_json is not JSON.</summary>
        public static JSONNode Parse(string p_json)
        {
            using (JsonDocument __document = JsonDocument.Parse(p_json))
            {
                return FromElement(__document.RootElement);
            }
        }

        private static JSONNode FromElement(JsonElement p_element)
        {
            switch (p_element.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONClass __object = new JSONClass();
                    foreach (JsonProperty __property in p_element.EnumerateObject())
                    {
                        __object[__property.Name] = FromElement(__property.Value);
                    }
                    return __object;
                case JsonValueKind.Array:
                    JSONArray __array = new JSONArray();
                    foreach (JsonElement __item in p_element.EnumerateArray())
                    {
                        __array.Add(FromElement(__item));
                    }
                    return __array;
                case JsonValueKind.String:
                    return new JSONData(p_element.GetString());
                default:
                    // Numbers, true, false and null keep their JSON text.
                    return new JSONData(p_element.GetRawText(), false);
            }
        }
    }

    public abstract class JSONNode
    {
        private static readonly string[] _noKeys = new string[0];
        private static readonly JsonSerializerOptions _writeOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public virtual JSONNode this[string p_key]
        {
            get { return new JSONLazyCreator(this, p_key); }
            set { }
        }

        public virtual JSONNode this[int p_index]
        {
            get { return new JSONLazyCreator(this, null); }
            set { }
        }

        public virtual string Value
        {
            get { return ""; }
            set { }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public virtual IEnumerable<string> Keys
        {
            get { return _noKeys; }
        }

        /// <summary>Appends to an array.</summary>
        public virtual void Add(JSONNode p_item)
        {
        }

        public int AsInt
        {
            get
            {
                int __value;
                return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out __value) ? __value : 0;
            }
        }

        public float AsFloat
        {
            get
            {
                float __value;
                return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out __value) ? __value : 0f;
            }
        }

        public double AsDouble
        {
            get
            {
                double __value;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out __value) ? __value : 0d;
            }
        }

        public bool AsBool
        {
            get
            {
                bool __value;
                return bool.TryParse(Value, out __value) && __value;
            }
        }

        /// <summary>The node as JSON text; a missing node gives "".</summary>
        public override string ToString()
        {
            StringBuilder __builder = new StringBuilder();
            Write(__builder);
            return __builder.ToString();
        }

        internal abstract void Write(StringBuilder p_builder);

        /// <summary>Writes p_text as a JSON string, or null for a null text.</summary>
        internal static void WriteString(StringBuilder p_builder, string p_text)
        {
            p_builder.Append(p_text == null ? "null" : JsonSerializer.Serialize(p_text, _writeOptions));
        }

        public static implicit operator JSONNode(string p_text)
        {
            return new JSONData(p_text);
        }

        public static implicit operator string(JSONNode p_node)
        {
            return p_node == null ? null : p_node.Value;
        }

        /// <summary>A missing node equals null; other nodes equal only themselves.</summary>
        public static bool operator ==(JSONNode p_node, object p_other)
        {
            if (ReferenceEquals(p_node, p_other))
            {
                return true;
            }
            bool __nodeIsNull = p_node is null || p_node is JSONLazyCreator;
            bool __otherIsNull = p_other is null || p_other is JSONLazyCreator;
            return __nodeIsNull && __otherIsNull;
        }

        public static bool operator !=(JSONNode p_node, object p_other)
        {
            return !(p_node == p_other);
        }

        public override bool Equals(object p_other)
        {
            return this == p_other;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>A JSON object; keys keep the order in which they were first set.</summary>
    public class JSONClass : JSONNode
    {
        private readonly OrderedDictionary<string, JSONNode> _dictItems = new OrderedDictionary<string, JSONNode>();

        public override JSONNode this[string p_key]
        {
            get
            {
                JSONNode __item;
                return _dictItems.TryGetValue(p_key, out __item) ? __item : new JSONLazyCreator(this, p_key);
            }
            set { _dictItems[p_key] = value ?? new JSONData("null", false); }
        }

        public override JSONNode this[int p_index]
        {
            get
            {
                if (p_index < 0 || p_index >= _dictItems.Count)
                {
                    return new JSONLazyCreator(this, null);
                }
                return _dictItems.GetAt(p_index).Value;
            }
        }

        public override int Count
        {
            get { return _dictItems.Count; }
        }

        public override IEnumerable<string> Keys
        {
            get { return _dictItems.Keys; }
        }

        internal override void Write(StringBuilder p_builder)
        {
            p_builder.Append('{');
            bool __first = true;
            foreach (KeyValuePair<string, JSONNode> __pair in _dictItems)
            {
                if (!__first)
                {
                    p_builder.Append(',');
                }
                __first = false;
                WriteString(p_builder, __pair.Key);
                p_builder.Append(':');
                __pair.Value.Write(p_builder);
            }
            p_builder.Append('}');
        }
    }

    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> _listItems = new List<JSONNode>();

        /// <summary>Reading past the end gives a missing node; writing past the end appends.</summary>
        public override JSONNode this[int p_index]
        {
            get
            {
                if (p_index < 0 || p_index >= _listItems.Count)
                {
                    return new JSONLazyCreator(this, null);
                }
                return _listItems[p_index];
            }
            set
            {
                if (p_index >= 0 && p_index < _listItems.Count)
                {
                    _listItems[p_index] = value;
                }
                else
                {
                    Add(value);
                }
            }
        }

        /// <summary>An array has no keys: writing by key appends.</summary>
        public override JSONNode this[string p_key]
        {
            get { return new JSONLazyCreator(this, null); }
            set { Add(value); }
        }

        public override int Count
        {
            get { return _listItems.Count; }
        }

        public override void Add(JSONNode p_item)
        {
            _listItems.Add(p_item ?? new JSONData("null", false));
        }

        internal override void Write(StringBuilder p_builder)
        {
            p_builder.Append('[');
            for (int i = 0; i < _listItems.Count; i++)
            {
                if (i > 0)
                {
                    p_builder.Append(',');
                }
                _listItems[i].Write(p_builder);
            }
            p_builder.Append(']');
        }
    }

    /// <summary>A text, or a number, true, false or null kept as its JSON text.</summary>
    public class JSONData : JSONNode
    {
        private string _value;
        private readonly bool _isText;

        public JSONData(string p_value) : this(p_value, true)
        {
        }

        internal JSONData(string p_value, bool p_isText)
        {
            _value = p_value;
            _isText = p_isText;
        }

        public override string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        internal override void Write(StringBuilder p_builder)
        {
            if (_isText)
            {
                WriteString(p_builder, _value);
            }
            else
            {
                p_builder.Append(_value);
            }
        }
    }

    /// <summary>
    /// What a missing key or index gives. Writing into it makes it an object (by key) or an array
    /// (by index) that takes its place in the parent.
    /// </summary>
    internal class JSONLazyCreator : JSONNode
    {
        private readonly JSONNode _parent;
        private readonly string _key;

        public JSONLazyCreator(JSONNode p_parent, string p_key)
        {
            _parent = p_parent;
            _key = p_key;
        }

        private void PutInParent(JSONNode p_node)
        {
            if (_key == null)
            {
                _parent.Add(p_node);
            }
            else
            {
                _parent[_key] = p_node;
            }
        }

        public override JSONNode this[string p_key]
        {
            get { return new JSONLazyCreator(this, p_key); }
            set
            {
                JSONClass __object = new JSONClass();
                __object[p_key] = value;
                PutInParent(__object);
            }
        }

        public override JSONNode this[int p_index]
        {
            get { return new JSONLazyCreator(this, null); }
            set
            {
                JSONArray __array = new JSONArray();
                __array.Add(value);
                PutInParent(__array);
            }
        }

        public override void Add(JSONNode p_item)
        {
            JSONArray __array = new JSONArray();
            __array.Add(p_item);
            PutInParent(__array);
        }

        internal override void Write(StringBuilder p_builder)
        {
        }
    }
}
