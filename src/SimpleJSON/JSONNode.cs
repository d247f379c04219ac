/*
 * Models JSON values as a tree of nodes and turns text into that tree, and the tree back into text
 * or a tagged binary form. Parse passes one position index by ref through ParseValue, ParseObject,
 * ParseArray and ParseString. Each helper advances the index past what it consumed and throws
 * FormatException carrying that index on bad input. Output recurses the other way, with each
 * node's WriteToStringBuilder or Serialize calling its children's. JSONLazyCreator stands in for
 * an absent key and writes a new container into its parent only when something is assigned through
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SimpleJSON
{
    /// <summary>
    /// Kind of a node; the byte value is the tag that Serialize writes first.
    /// </summary>
    public enum JSONNodeType
    {
        /// <summary>
        /// The numbers are part of the binary output, so renumbering one changes the bytes
        /// Serialize writes; None is written only by JSONLazyCreator.
        /// </summary>
        Array = 1,
        Object = 2,
        String = 3,
        Number = 4,
        NullValue = 5,
        Boolean = 6,
        None = 7
    }

    public enum JSONTextMode
    {
        Compact,
        Indent
    }

    /// <summary>
    /// Base of every JSON value. Members that only make sense for containers default to "nothing
    /// there" so a lookup on the wrong kind gives null instead of throwing.
    /// </summary>
    public abstract class JSONNode
    {
        public abstract JSONNodeType Tag { get; }
        public virtual bool IsObject { get { return false; } }

        /// <summary>
        /// The base setters and Add drop the value silently, so assigning into a string, number,
        /// bool or null node changes nothing.
        /// </summary>
        public virtual JSONNode this[string aKey] { get { return null; } set { } }
        public virtual JSONNode this[int aIndex] { get { return null; } set { } }
        public virtual int Count { get { return 0; } }
        /// <summary>
        /// Conversions read this text; it is empty here, so containers give 0 from AsInt and
        /// AsFloat and false from AsBool.
        /// </summary>
        public virtual string Value { get { return ""; } }

        public virtual void Add(string aKey, JSONNode aItem) { }
        public virtual JSONNode Remove(string aKey) { return null; }
        public virtual JSONNode Remove(int aIndex) { return null; }
        public virtual JSONNode Remove(JSONNode aNode) { return null; }
        public virtual IEnumerable<JSONNode> Children { get { yield break; } }

        public abstract void Serialize(BinaryWriter aWriter);
        internal abstract void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode);

        /// <summary>
        /// Compact JSON text of the node; a string node keeps its quotes.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Indent 0, step 0 and Compact mode add no line breaks or spaces, e.g. an array
            // holding 1 and "a" becomes [1,"a"].
            WriteToStringBuilder(sb, 0, 0, JSONTextMode.Compact);
            return sb.ToString();
        }

        // Conversions read the text value, so numbers sent as strings ("5") convert as well.
        public int AsInt { get { return (int)ValueAsDouble(); } }
        /// <summary>
        /// The casts truncate toward zero, so "2.9" gives 2 and "-2.9" gives -2; text that is not a
        /// number gives 0.
        /// </summary>
        public float AsFloat { get { return (float)ValueAsDouble(); } }
        public bool AsBool
        {
            get
            {
                bool b;
                // bool.TryParse takes true or false in any letter case; anything else is true only
                // when its number is nonzero, so "0.5" is true and "0", "" and "abc" are false.
                if (bool.TryParse(Value, out b))
                    return b;
                return ValueAsDouble() != 0.0;
            }
        }
        /// <summary>
        /// These are plain casts, so a node of another kind gives null; JSONLazyCreator overrides
        /// both to create the container instead.
        /// </summary>
        public virtual JSONArray AsArray { get { return this as JSONArray; } }
        public virtual JSONObject AsObject { get { return this as JSONObject; } }

        private double ValueAsDouble()
        {
            double d;
            // The invariant culture reads a dot as the decimal point on any machine locale,
            // matching the text JSONNumber.Value writes.
            if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return d;
            return 0.0;
        }

        public static implicit operator string(JSONNode aNode)
        {
            // A JSONNull or JSONLazyCreator counts as null through the overloaded ==, so both
            // convert to a C# null string, not to "null" or "".
            return (aNode == null) ? null : aNode.Value;
        }

        public static implicit operator int(JSONNode aNode)
        {
            // Absent and JSON-null nodes give 0 the same way; all other nodes go through AsInt.
            return (aNode == null) ? 0 : aNode.AsInt;
        }

        /// <summary>
        /// A missing key (JSONLazyCreator) and a JSON null both compare equal to null; anything
        /// else compares by reference.
        /// </summary>
        public static bool operator ==(JSONNode a, object b)
        {
            // The same reference, both null included, is equal at once; otherwise only two
            // null-like operands match, so comparing a node with a string never compares text.
            if (ReferenceEquals(a, b))
                return true;
            bool aNull = a is null || a is JSONNull || a is JSONLazyCreator;
            bool bNull = b is null || b is JSONNull || b is JSONLazyCreator;
            return aNull && bNull;
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Equals and GetHashCode use identity, so two separate JSONNull nodes are == to each other
        /// yet not Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static string Escape(string aText)
        {
            // aText must not be null. Only backslash, quote and characters below space are
            // escaped; everything else, non-ASCII included, is copied unchanged.
            StringBuilder sb = new StringBuilder(aText.Length + 2);
            foreach (char c in aText)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                            sb.Append("\\u").Append(((int)c).ToString("X4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parses JSON text; throws FormatException on malformed input.
        /// </summary>
        public static JSONNode Parse(string aJSON)
        {
            // Empty text throws "unexpected end of text" at 0, and text of only spaces throws at
            // its length; aJSON must not be null.
            int i = 0;
            JSONNode node = ParseValue(aJSON, ref i);
            SkipSpace(aJSON, ref i);
            // Anything but whitespace after the first complete value is refused, e.g. "1 2" fails
            // at position 2.
            if (i < aJSON.Length)
                throw ParseError(i, "unexpected text after the value");
            return node;
        }

        private static JSONNode ParseValue(string s, ref int i)
        {
            SkipSpace(s, ref i);
            if (i >= s.Length)
                throw ParseError(i, "unexpected end of text");
            // The first non-space character picks the kind. Literals are matched case-sensitively,
            // so True or NULL fall through to the number scan and fail as an invalid value.
            char c = s[i];
            if (c == '{')
                return ParseObject(s, ref i);
            if (c == '[')
                return ParseArray(s, ref i);
            if (c == '\"')
                return new JSONString(ParseString(s, ref i));
            if (ParseLiteral(s, ref i, "true"))
                return new JSONBool(true);
            if (ParseLiteral(s, ref i, "false"))
                return new JSONBool(false);
            if (ParseLiteral(s, ref i, "null"))
                return new JSONNull();

            // The scan only gathers characters a number may contain and lets double.TryParse judge
            // them, e.g. "1.5e3" gives 1500 while "--1" fails; the error points at where the value
            // began.
            int start = i;
            while (i < s.Length && "+-.eE0123456789".IndexOf(s[i]) >= 0)
                i++;
            double d;
            if (i == start || !double.TryParse(s.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                throw ParseError(start, "invalid value");
            return new JSONNumber(d);
        }

        private static JSONObject ParseObject(string s, ref int i)
        {
            JSONObject obj = new JSONObject();
            // Steps over the brace ParseValue saw; "{}" or "{ }" returns at once with no members.
            i++;
            SkipSpace(s, ref i);
            if (i < s.Length && s[i] == '}')
            {
                i++;
                return obj;
            }
            while (true)
            {
                SkipSpace(s, ref i);
                // Every member must start with a quoted key, so a trailing comma as in {"a":1,}
                // fails with expected '"' at the closing brace.
                string key = ParseString(s, ref i);
                SkipSpace(s, ref i);
                Expect(s, ref i, ':');
                // The indexer rather than Add, so an empty key stays an empty key.
                obj[key] = ParseValue(s, ref i);
                SkipSpace(s, ref i);
                // A comma loops for the next member; anything else must be the closing brace, so a
                // missing comma between members fails with expected '}'.
                if (i < s.Length && s[i] == ',')
                {
                    i++;
                    continue;
                }
                Expect(s, ref i, '}');
                return obj;
            }
        }

        private static JSONArray ParseArray(string s, ref int i)
        {
            JSONArray arr = new JSONArray();
            i++;
            SkipSpace(s, ref i);
            if (i < s.Length && s[i] == ']')
            {
                i++;
                return arr;
            }
            while (true)
            {
                // A trailing comma as in [1,] brings ParseValue to the bracket, where it fails as
                // an invalid value.
                arr.Add(null, ParseValue(s, ref i));
                SkipSpace(s, ref i);
                if (i < s.Length && s[i] == ',')
                {
                    i++;
                    continue;
                }
                // E.g. "[1 2]" stops after 1 and, finding 2 at index 3, throws "JSON parse error
                // at 3: expected ']'".
                Expect(s, ref i, ']');
                return arr;
            }
        }

        private static string ParseString(string s, ref int i)
        {
            // Enters at the opening quote and leaves the index just past the closing one;
            // characters other than a backslash, raw line breaks and control characters included,
            // are copied as they are.
            Expect(s, ref i, '\"');
            StringBuilder sb = new StringBuilder();
            while (true)
            {
                if (i >= s.Length)
                    throw ParseError(i, "unterminated string");
                char c = s[i++];
                if (c == '\"')
                    return sb.ToString();
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                // A backslash as the last character also counts as an unterminated string.
                if (i >= s.Length)
                    throw ParseError(i, "unterminated string");
                c = s[i++];
                switch (c)
                {
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        int code;
                        if (i + 4 > s.Length || !int.TryParse(s.Substring(i, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                            throw ParseError(i, "invalid \\u escape");
                        // Surrogate pairs arrive as two escapes and are appended half by half.
                        sb.Append((char)code);
                        i += 4;
                        break;
                    default:
                        // \" \\ \/ stand for the character itself.
                        sb.Append(c);
                        break;
                }
            }
        }

        private static bool ParseLiteral(string s, ref int i, string aWord)
        {
            // The match is exact and case-sensitive and does not look at the next character, so
            // "[truex]" reads true and then fails at 5 with expected ']'.
            if (string.CompareOrdinal(s, i, aWord, 0, aWord.Length) != 0)
                return false;
            i += aWord.Length;
            return true;
        }

        private static void SkipSpace(string s, ref int i)
        {
            // Only these four JSON whitespace characters are skipped; any other space character is
            // treated as content and fails where it stands.
            while (i < s.Length && (s[i] == ' ' || s[i] == '\t' || s[i] == '\n' || s[i] == '\r'))
                i++;
        }

        private static void Expect(string s, ref int i, char c)
        {
            if (i >= s.Length || s[i] != c)
                throw ParseError(i, "expected '" + c + "'");
            i++;
        }

        private static FormatException ParseError(int aPos, string aMessage)
        {
            // aPos is a zero-based character index into the text given to Parse.
            return new FormatException("JSON parse error at " + aPos + ": " + aMessage);
        }
    } // End of JSONNode

    public class JSONArray : JSONNode, IEnumerable
    {
        private List<JSONNode> m_List = new List<JSONNode>();

        public override JSONNodeType Tag { get { return JSONNodeType.Array; } }

        public override JSONNode this[int aIndex]
        {
            get
            {
                // An index out of range, a negative one included, gives null instead of throwing.
                if (aIndex < 0 || aIndex >= m_List.Count)
                    return null;
                return m_List[aIndex];
            }
        }

        public override int Count { get { return m_List.Count; } }

        /// <summary>
        /// Appends the item; arrays have no keys, so aKey is ignored.
        /// </summary>
        public override void Add(string aKey, JSONNode aItem)
        {
            // The comparison uses the node == operator, so a JSONNull or JSONLazyCreator passed in
            // is also replaced by a new JSONNull; the list never holds a C# null, which Serialize
            // and WriteToStringBuilder rely on.
            if (aItem == null)
                aItem = new JSONNull();
            m_List.Add(aItem);
        }

        /// <summary>
        /// Both iterate the live list, so adding during a foreach makes List's enumerator throw
        /// InvalidOperationException.
        /// </summary>
        public override IEnumerable<JSONNode> Children { get { foreach (JSONNode N in m_List) yield return N; } }
        public IEnumerator GetEnumerator() { foreach (JSONNode N in m_List) yield return N; }

        public override void Serialize(BinaryWriter aWriter)
        {
            // Layout: the Array tag byte, the count as a 4-byte little-endian int, then each
            // element's tagged bytes; e.g. [true] is 1, 1,0,0,0, 6, 1.
            aWriter.Write((byte)JSONNodeType.Array);
            aWriter.Write(m_List.Count);
            foreach (JSONNode N in m_List)
                N.Serialize(aWriter);
        }

        internal override void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
        {
            aSB.Append('[');
            for (int i = 0; i < m_List.Count; i++)
            {
                if (i > 0)
                    aSB.Append(',');
                // In Indent mode each element starts a new line aIndentInc spaces deeper, and the
                // bracket returns to aIndent: [1,2] with step 2 becomes four lines, "[", "  1,", "
                // 2", "]"; an empty array still breaks the line before ].
                if (aMode == JSONTextMode.Indent)
                    aSB.AppendLine().Append(' ', aIndent + aIndentInc);
                m_List[i].WriteToStringBuilder(aSB, aIndent + aIndentInc, aIndentInc, aMode);
            }
            if (aMode == JSONTextMode.Indent)
                aSB.AppendLine().Append(' ', aIndent);
            aSB.Append(']');
        }
    } // End of JSONArray

    public class JSONString : JSONNode
    {
        private string m_Data;

        public JSONString(string aData)
        {
            m_Data = aData;
        }

        public override JSONNodeType Tag { get { return JSONNodeType.String; } }
        /// <summary>
        /// Value is the raw, unescaped text; escaping happens only when writing JSON, which is why
        /// ToString keeps quotes and the string conversion does not.
        /// </summary>
        public override string Value { get { return m_Data; } }

        public override void Serialize(BinaryWriter aWriter)
        {
            aWriter.Write((byte)JSONNodeType.String);
            // BinaryWriter.Write(string) writes a 7-bit-encoded length prefix and then the UTF-8
            // bytes.
            aWriter.Write(m_Data);
        }

        internal override void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
        {
            aSB.Append('\"').Append(Escape(m_Data)).Append('\"');
        }
    } // End of JSONString

    public class JSONNumber : JSONNode
    {
        private double m_Data;

        public JSONNumber(double aData)
        {
            m_Data = aData;
        }

        public override JSONNodeType Tag { get { return JSONNodeType.Number; } }
        /// <summary>
        /// "R" round-trips the double, so 0.1 prints as 0.1 and 5.0 prints as 5; the invariant
        /// culture keeps a dot as the separator.
        /// </summary>
        public override string Value { get { return m_Data.ToString("R", CultureInfo.InvariantCulture); } }

        public override void Serialize(BinaryWriter aWriter)
        {
            aWriter.Write((byte)JSONNodeType.Number);
            // The 8-byte double follows the tag, so the binary form keeps full precision without
            // text formatting.
            aWriter.Write(m_Data);
        }

        internal override void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
        {
            aSB.Append(Value);
        }
    } // End of JSONNumber

    public class JSONBool : JSONNode
    {
        private bool m_Data;

        public JSONBool(bool aData)
        {
            m_Data = aData;
        }

        public override JSONNodeType Tag { get { return JSONNodeType.Boolean; } }
        /// <summary>
        /// Lower-case text, which both the JSON output and AsBool's bool.TryParse accept.
        /// </summary>
        public override string Value { get { return m_Data ? "true" : "false"; } }

        public override void Serialize(BinaryWriter aWriter)
        {
            aWriter.Write((byte)JSONNodeType.Boolean);
            // One byte after the tag: 1 for true, 0 for false.
            aWriter.Write(m_Data);
        }

        internal override void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
        {
            aSB.Append(Value);
        }
    } // End of JSONBool

    public class JSONNull : JSONNode
    {
        public override JSONNodeType Tag { get { return JSONNodeType.NullValue; } }
        /// <summary>
        /// Value reads "null", yet the string conversion gives a C# null because a JSONNull equals
        /// null; AsInt gives 0.
        /// </summary>
        public override string Value { get { return "null"; } }

        public override void Serialize(BinaryWriter aWriter)
        {
            // Only the tag byte; a null carries no payload.
            aWriter.Write((byte)JSONNodeType.NullValue);
        }

        internal override void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
        {
            aSB.Append("null");
        }
    } // End of JSONNull

    /// <summary>
    /// Stands for a key its parent does not have. It equals null, reads as empty, and writing into
    /// it (a key, Add, AsObject, AsArray) creates the container and stores it in the parent under
    /// the key, so a["x"]["y"] = v also creates "x".
    /// </summary>
    internal class JSONLazyCreator : JSONNode
    {
        /// <summary>
        /// m_Node is the parent to write into and m_Key the key there; m_Created keeps the
        /// container once made, so later calls reuse it.
        /// </summary>
        private JSONNode m_Node;
        private string m_Key;
        private JSONNode m_Created;

        public JSONLazyCreator(JSONNode aNode, string aKey)
        {
            m_Node = aNode;
            m_Key = aKey;
        }

        public override JSONNodeType Tag { get { return JSONNodeType.None; } }

        private JSONNode Create(JSONNode aContainer)
        {
            // Only the first call stores anything and later calls ignore aContainer, so once a key
            // has been set, AsArray gives null because the stored container is an object.
            if (m_Created == null)
            {
                m_Created = aContainer;
                // When the parent is itself a placeholder, its setter creates its own container
                // too. For a["x"]["y"]["z"] = v, setting z makes object o2, storing o2 under "y"
                // makes o1 under "x" in a, and v then goes into o2.
                m_Node[m_Key] = aContainer;
            }
            return m_Created;
        }

        public override JSONNode this[string aKey]
        {
            get
            {
                // Before creation a read hands out another placeholder chained to this one and
                // changes nothing; after creation it reads the real container.
                if (m_Created != null)
                    return m_Created[aKey];
                return new JSONLazyCreator(this, aKey);
            }
            set
            {
                Create(new JSONObject())[aKey] = value;
            }
        }

        public override void Add(string aKey, JSONNode aItem)
        {
            // Add, like a key assignment, always makes an object; an array comes only from
            // AsArray.
            Create(new JSONObject()).Add(aKey, aItem);
        }

        public override JSONArray AsArray { get { return Create(new JSONArray()) as JSONArray; } }
        public override JSONObject AsObject { get { return Create(new JSONObject()) as JSONObject; } }

        public override void Serialize(BinaryWriter aWriter)
        {
            // Only the None tag with no payload is written.
            aWriter.Write((byte)JSONNodeType.None);
        }

        internal override void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
        {
        }
    } // End of JSONLazyCreator
}
