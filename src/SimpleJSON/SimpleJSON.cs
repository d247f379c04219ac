/*
 * Provides SimpleJSON's object node, a map from string keys to child nodes, and a static Parse
 * entry point. Lookups by key or by position, removal, binary serialization and text output all
 * read and write one dictionary. Positional access follows the dictionary's enumeration order and
 * walks the entries each time. A null value that is stored becomes a JSONNull.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace SimpleJSON
{
    public class JSONObject : JSONNode, IEnumerable
    {
        public bool inline;
        private Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

        public JSONObject() { }

        public override JSONNodeType Tag { get { return JSONNodeType.Object; } }
        public override bool IsObject { get { return true; } }

        public override JSONNode this[string aKey]
        {
            get
            {
                // A missing key returns a new JSONLazyCreator and adds nothing to this object.
                if (m_Dict.ContainsKey(aKey))
                    return m_Dict[aKey];
                else
                    return new JSONLazyCreator(this, aKey);
            }
            set
            {
                if (value == null)
                    value = new JSONNull();
                if (m_Dict.ContainsKey(aKey))
                    m_Dict[aKey] = value;
                else
                    m_Dict.Add(aKey, value);
            }
        }

        public override JSONNode this[int aIndex]
        {
            get
            {
                // Index lookups run ElementAt over the dictionary, so each call is linear in
                // Count. An index out of range returns null.
                if (aIndex < 0 || aIndex >= m_Dict.Count)
                    return null;
                return m_Dict.ElementAt(aIndex).Value;
            }
            set
            {
                if (value == null)
                    value = new JSONNull();
                // Setting an index out of range is silently ignored. It never adds an entry.
                if (aIndex < 0 || aIndex >= m_Dict.Count)
                    return;
                string key = m_Dict.ElementAt(aIndex).Key;
                m_Dict[key] = value;
            }
        }

        public override int Count { get { return m_Dict.Count; } }

        public override void Add(string aKey, JSONNode aItem)
        {
            if (aItem == null)
                aItem = new JSONNull();
            // A null or empty key is replaced by a new GUID string, so every such Add creates a
            // separate entry.
            if (!string.IsNullOrEmpty(aKey))
            {
                if (m_Dict.ContainsKey(aKey))
                    m_Dict[aKey] = aItem;
                else
                    m_Dict.Add(aKey, aItem);
            }
            else
                m_Dict.Add(System.Guid.NewGuid().ToString(), aItem);
        }

        public override JSONNode Remove(string aKey)
        {
            if (m_Dict.ContainsKey(aKey) == false)
                return null;
            JSONNode tmp = m_Dict[aKey];
            m_Dict.Remove(aKey);
            return tmp;
        }

        public override JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= m_Dict.Count)
                return null;
            var item = m_Dict.ElementAt(aIndex);
            m_Dict.Remove(item.Key);
            return item.Value;
        }

        public override JSONNode Remove(JSONNode aNode)
        {
            try
            {
                // First throws when no entry matches, and the catch turns that into a null result.
                // Only the first matching entry is removed.
                var item = m_Dict.Where(k => k.Value == aNode).First();
                m_Dict.Remove(item.Key);
                return aNode;
            }
            catch
            {
                return null;
            }
        }

        public override IEnumerable<JSONNode> Children { get { foreach (KeyValuePair<string, JSONNode> N in m_Dict) yield return N.Value; } }
        public IEnumerator GetEnumerator() { foreach (KeyValuePair<string, JSONNode> N in m_Dict) yield return N; }


        public override void Serialize(System.IO.BinaryWriter aWriter)
        {
            aWriter.Write((byte)JSONNodeType.Object);
            // The layout is the type byte, the entry count, then each key string followed by its
            // node's own serialized form.
            aWriter.Write(m_Dict.Count);
            foreach (string K in m_Dict.Keys)
            {
                aWriter.Write(K);
                m_Dict[K].Serialize(aWriter);
            }
        }
        internal override void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
        {
            aSB.Append('{');
            bool first = true;
            // An inline object forces Compact for itself and for every child it writes, since
            // aMode is passed down.
            if (inline)
                aMode = JSONTextMode.Compact;
            foreach (var k in m_Dict)
            {
                if (!first)
                    aSB.Append(',');
                first = false;
                if (aMode == JSONTextMode.Indent)
                    aSB.AppendLine();
                // In Indent mode with aIndent 0 and aIndentInc 2, a single key "a" is written on
                // its own line after two spaces, and the closing brace goes on a new line with no
                // indent.
                if (aMode == JSONTextMode.Indent)
                    aSB.Append(' ', aIndent + aIndentInc);
                aSB.Append('\"').Append(JSONNode.Escape(k.Key)).Append('\"');
                // Any mode other than Compact uses the spaced " : " separator.
                if (aMode == JSONTextMode.Compact)
                    aSB.Append(':');
                else
                    aSB.Append(" : ");
                k.Value.WriteToStringBuilder(aSB, aIndent + aIndentInc, aIndentInc, aMode);
            }
            if (aMode == JSONTextMode.Indent)
                aSB.AppendLine().Append(' ', aIndent);
            aSB.Append('}');
        }
    } // End of JSONObject
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }
}
