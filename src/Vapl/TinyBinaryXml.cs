/*
 * Converts between a compact token stream and an XmlDocument tree of story data, using one of two
 * versioned tag tables. BuildTokens fills the byte-to-name maps that both directions share.
 * LoadBinaryXml walks the bytes and builds elements, using a stack of open elements.
 * WriteBinaryXml walks the tree recursively and emits a fixed header followed by tag, text and end
 * codes. The stack persists between calls, so ClearNodes is needed before reusing an instance for
 * a new load, and the version passed in must match the one the data was written with, because the
 * two tables agree only on their first twenty-one codes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Text;

namespace Vapl
{
    /// <summary>
    /// 下位互換性のためのVAPL(Visual Active Programming Language)パーサ
    /// </summary>
    public class TinyBinaryXml : XmlDocument
    {
        public enum VaplVer
        {
            VER_23,
            VER_30
        }

        /// <summary>
        /// Tag names for VER_30; a name's index plus 0x45 is its byte code, so inserting or
        /// reordering an entry shifts every later code. Its 67 entries give codes 0x45 to 0x87.
        /// </summary>
        public readonly string[] LOCAL_TOKENS_30 = new string[]{
			"game",
			"game_id",
			"game_name",
			"app_name",
			"today_play_max",
			"game_type",
			"view_name",
			"textImage",
			"resources",
			"image",
			"sound",
			"scenarios",
			"scenario",
			"scenario_no",
			"next_no",
			"select_a",
			"select_b",
			"select_c",
			"select_d",
			"select_e",
			"select_f",
			"select_g",
			"select_h",
			"select_a_point",
			"select_b_point",
			"select_c_point",
			"select_d_point",
			"select_e_point",
			"select_f_point",
			"select_g_point",
			"select_h_point",
			"select_a_id",
			"select_b_id",
			"select_c_id",
			"select_d_id",
			"select_e_id",
			"select_f_id",
			"select_g_id",
			"select_h_id",
			"select_a_next_no",
			"select_b_next_no",
			"select_c_next_no",
			"select_d_next_no",
			"select_e_next_no",
			"select_f_next_no",
			"select_g_next_no",
			"select_h_next_no",
			"select_begin_id",
			"texts",
			"text",
			"text_no",
			"text_end",
			"text_mode",
			"text_backImg",
			"text_accessory_1",
			"text_charImgL",
			"text_charImgR",
			"text_accessory_2",
			"text_voice",
			"text_blind",
			"text_size",
			"text_char_vive",
			"text_str_vive",
			"text_device_vive",
			"text_scroll",
			"text_flash",
			"text_text"
		};

        /// <summary>
        /// Tag names for VER_23, coded the same way, with 59 entries giving 0x45 to 0x7F. Index 21
        /// is select_a_point here but select_g in the 3.0 table, so byte 0x5A decodes to a
        /// different tag depending on the version chosen.
        /// </summary>
        public readonly string[] LOCAL_TOKENS_23 = new string[]{
			"game",
			"game_id",
			"game_name",
			"app_name",
			"today_play_max",
			"game_type",
			"view_name",
			"textImage",
			"resources",
			"image",
			"sound",
			"scenarios",
			"scenario",
			"scenario_no",
			"next_no",
			"select_a",
			"select_b",
			"select_c",
			"select_d",
			"select_e",
			"select_f",
			"select_a_point",
			"select_b_point",
			"select_c_point",
			"select_d_point",
			"select_e_point",
			"select_f_point",
			"select_a_id",
			"select_b_id",
			"select_c_id",
			"select_d_id",
			"select_e_id",
			"select_f_id",
			"select_a_next_no",
			"select_b_next_no",
			"select_c_next_no",
			"select_d_next_no",
			"select_e_next_no",
			"select_f_next_no",
			"select_begin_id",
			"texts",
			"text",
			"text_no",
			"text_end",
			"text_mode",
			"text_backImg",
			"text_charImgR",
			"text_charImgL",
			"text_charImgRB",
			"text_charImgLB",
			"text_voice",
			"text_blind",
			"text_size",
			"text_char_vive",
			"text_str_vive",
			"text_device_vive",
			"text_scroll",
			"text_flash",
			"text_text"
		};

        /// <summary>
        /// Codes 0x00 to 0x03 follow declaration order. Local codes start at 0x45, so the two ranges
        /// never overlap.
        /// </summary>
        private enum GlobalToken
        {
            SWITCH_PAGE = 0x00,
            END,
            ENTITY,
            STR_I
        };

        /// <summary>
        /// Maps each GlobalToken value back to its name; LoadBinaryXml tests this map before the
        /// local one, so codes 0x00 to 0x03 are never read as tags.
        /// </summary>
        private Dictionary<byte, string> _GlobalTokens = new Dictionary<byte, string>();
        /// <summary>
        /// Byte code to tag name for the selected version; Name2Byte searches it in reverse when
        /// writing.
        /// </summary>
        private Dictionary<byte, string> _LocalTokens = new Dictionary<byte, string>();
        /// <summary>
        /// Elements still open while reading: the top one receives new child elements and text, and
        /// END pops it. It survives across LoadBinaryXml calls and is also pushed by
        /// CreateRootNode.
        /// </summary>
        private Stack<XmlElement> _NodeStack = new Stack<XmlElement>();
        /// <summary>
        /// Encoding of text payloads, replaced by the charset passed to LoadBinaryXml or
        /// WriteBinaryXml.
        /// </summary>
        private Encoding Charset = Encoding.UTF8;
        /// <summary>
        /// Set from the first data byte on load, e.g. 0x03 gives "1.3".
        /// </summary>
        private string Version;

        public TinyBinaryXml(VaplVer v)
        {
            BuildTokens(v);
        }

        /// <summary>
        /// Empties the document and the open-element stack together; clearing only the document
        /// would make the next load append to elements that are no longer in it.
        /// </summary>
        public void ClearNodes()
        {
            RemoveAll();
            _NodeStack.Clear();
        }

        /// <summary>
        /// Clearing both maps first is required because Dictionary.Add throws on a duplicate key.
        /// Any value of v other than the two listed leaves the local map empty, so every tag would
        /// be skipped on load and every element dropped on write.
        /// </summary>
        public void BuildTokens(VaplVer v)
        {
            _GlobalTokens.Clear();
            _LocalTokens.Clear();

            string[] tokens = Enum.GetNames(typeof(GlobalToken));
            for (int i = 0; i < tokens.Length; ++i)
            {
                // Each enum name is parsed back to its value, giving 0x00 for SWITCH_PAGE through
                // 0x03 for STR_I.
                _GlobalTokens.Add((byte)(GlobalToken)Enum.Parse(typeof(GlobalToken), tokens[i]), tokens[i]);
            }

            if (v == VaplVer.VER_30)
            {
                for (int i = 0; i < LOCAL_TOKENS_30.Length; ++i)
                {
                    _LocalTokens.Add((byte)(0x45 + i), LOCAL_TOKENS_30[i]);
                }
            }
            else if (v == VaplVer.VER_23)
            {
                for (int i = 0; i < LOCAL_TOKENS_23.Length; ++i)
                {
                    _LocalTokens.Add((byte)(0x45 + i), LOCAL_TOKENS_23[i]);
                }
            }
        }

        /// <summary>
        /// Returns false only for null or fewer than four bytes, and true otherwise, even if no
        /// byte matched a token. Bytes found in neither map, such as the 0xFF written in the
        /// header, are skipped one at a time.
        /// </summary>
        public bool LoadBinaryXml(Encoding charset, byte[] data)
        {
            if (data == null || data.Length < 4)
            {
                return false;
            }

            Charset = charset;
            Version = string.Format("1.{0}", data[0]);

            // data[3] counts extra header bytes, and parsing starts after the five fixed bytes
            // plus these. The header from WriteBinaryXml has data[3] = 0, so its first token sits
            // at index 5; with exactly four bytes the loop starts past the end and reads nothing.
            int extraHeaderLength = data[3];

            for (int i = 5 + extraHeaderLength; i < data.Length; i++)
            {
                byte b = data[i];
                if (_GlobalTokens.ContainsKey(b))
                {
                    GlobalToken gt = (GlobalToken)b;

                    // String (UTF-8)
                    if (gt == GlobalToken.STR_I)
                    {
                        // Steps past the STR_I code and collects bytes up to a zero terminator or
                        // the end of data; the for loop's own increment then moves past the
                        // terminator.
                        i++;
                        List<byte> strData = new List<byte>();
                        while (i < data.Length && data[i] != 0)
                        {
                            strData.Add(data[i++]);
                            if (i >= data.Length)
                                break;
                        }

                        // Text with no open element is discarded. Setting InnerText replaces
                        // whatever the element already held, so of two strings in one element only
                        // the last is kept.
                        if (_NodeStack.Count > 0 && _NodeStack.Peek() != null)
                            _NodeStack.Peek().InnerText = Charset.GetString(strData.ToArray());
                    }

                    // End of the element
                    if (gt == GlobalToken.END && _NodeStack.Count > 0)
                    {
                        // SWITCH_PAGE and ENTITY are recognised but have no effect, and END with
                        // nothing open is ignored.
                        _NodeStack.Pop();
                    }
                }
                else if (_LocalTokens.ContainsKey(b))
                {
                    string tagName = _LocalTokens[b];
                    XmlElement xe = this.CreateElement(tagName);
                    // The first element read while the stack is empty becomes the document root;
                    // after that, each new element nests under the open one and stays open until
                    // its END.
                    if (_NodeStack.Count == 0)
                    {
                        AppendChild(xe);
                        _NodeStack.Push(xe);
                    }
                    else
                    {
                        _NodeStack.Peek().AppendChild(xe);
                        _NodeStack.Push(xe);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Adds a root "game" element and leaves it open, so a later LoadBinaryXml nests the loaded
        /// elements under it. Does nothing while any element is open.
        /// </summary>
        public void CreateRootNode()
        {
            if (_NodeStack.Count != 0)
            {
                return;
            }

            XmlElement xe = this.CreateElement("game");
            AppendChild(xe);
            _NodeStack.Push(xe);
        }

        // data structure
        // <protocol ver><token ver><charset ver><header blocks>
        // <end>
        // request byte data with expected charset. e.g. Unicode. UTF32
        public List<byte> WriteBinaryXml(Encoding charset)
        {
            Charset = charset;
            List<byte> bytes = new List<byte>();
            // Fixed five-byte header matching what LoadBinaryXml skips: data[0] becomes the
            // version, data[3] = 0 means no extra header bytes, and index 4 is skipped as well.
            // For a VER_30 document <game><game_id>7</game_id></game> in UTF-8, the full output is
            // 03 01 11 00 FF 45 46 03 37 00 01 01.
            bytes.AddRange(new byte[] { 0x03, 0x01, 0x11, 0x00, 0xff });

            // starts with depth 0, at the root element (a declaration or comment may stand before
            // it); a document with no root gives the header alone
            if (this.DocumentElement != null)
            {
                WriteBytes(this.DocumentElement, bytes);
            }

            return bytes;
        }

        /// <summary>
        /// Writes a node and its subtree depth-first. It returns false when an element name has no
        /// code; callers ignore the result, so that element and everything inside it are left out
        /// while its siblings are still written.
        /// </summary>
        private bool WriteBytes(XmlNode node, List<byte> bytes)
        {
            // entity
            if (node is XmlText)
            {
                // A text node becomes STR_I, the encoded bytes and a zero terminator; empty text
                // still yields STR_I followed by 0.
                bytes.Add((byte)GlobalToken.STR_I);
                byte[] entity = Charset.GetBytes(node.InnerText);

                if (entity.Length > 0)
                {
                    bytes.AddRange(entity);
                }

                bytes.Add(0x00);
            }
            else
            {
                // Comments, whitespace and other non-text nodes also reach this branch; their
                // names, such as "#comment", are in no table, so they are dropped.
                byte nb = Name2Byte(node.Name);
                if (nb == 0)
                {
                    // name not found => cancel it
                    return false;
                }

                // in case if no children, add no tags (yes, it matters)
                if (node.ChildNodes.Count > 0)
                {
                    bytes.Add(nb);
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        WriteBytes(child, bytes);
                    }
                    // finish tag
                    bytes.Add((byte)GlobalToken.END);
                }
            }

            return true;
        }

        /// <summary>
        /// Linear search of the local map only; 0 can mean "not found" because every local code is
        /// at least 0x45.
        /// </summary>
        private byte Name2Byte(string name)
        {
            foreach (KeyValuePair<byte, string> kvp in _LocalTokens)
            {
                if (kvp.Value == name)
                {
                    return kvp.Key;
                }
            }
            return 0;
        }
    }
}
