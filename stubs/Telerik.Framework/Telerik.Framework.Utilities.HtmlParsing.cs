// Stand-in for the host: Telerik.Framework.Utilities.HtmlParsing (a small HTML tokenizer).
using System;
using System.Collections.Generic;
using System.Text;

namespace Telerik.Framework.Utilities.HtmlParsing
{
    /// <summary>What a piece of HTML returned by <see cref="HtmlParser"/> is.</summary>
    public enum HtmlChunkType
    {
        /// <summary>Text between tags, as written (entities are kept).</summary>
        Text,
        /// <summary>A start tag, such as &lt;p class="a"&gt; or &lt;br /&gt;.</summary>
        OpenTag,
        /// <summary>An end tag, such as &lt;/p&gt;.</summary>
        CloseTag,
        /// <summary>A comment, a declaration (&lt;!DOCTYPE ...&gt;) or a processing instruction.</summary>
        Comment
    }

    /// <summary>One piece of HTML: a tag, a run of text or a comment.</summary>
    public class HtmlChunk
    {
        private readonly HtmlChunkType type;
        private readonly string tagName;
        private readonly bool isEndClosure;
        private readonly string text;
        private readonly List<KeyValuePair<string, string>> attributes;

        internal HtmlChunk(HtmlChunkType type, string text)
        {
            this.type = type;
            this.text = text;
            this.tagName = string.Empty;
        }

        internal HtmlChunk(HtmlChunkType type, string tagName, List<KeyValuePair<string, string>> attributes, bool isEndClosure)
        {
            this.type = type;
            this.tagName = tagName;
            this.attributes = attributes;
            this.isEndClosure = isEndClosure;
        }

        public HtmlChunkType Type
        {
            get { return type; }
        }

        /// <summary>The tag name in lower case; empty for text and comments.</summary>
        public string TagName
        {
            get { return tagName; }
        }

        /// <summary>True for a start tag that closes itself, such as &lt;br /&gt;.</summary>
        public bool IsEndClosure
        {
            get { return isEndClosure; }
        }

        /// <summary>
        /// Writes the chunk as HTML: text and comments as they were read, tags rebuilt from their
        /// name and attributes, each attribute value in double quotes.
        /// </summary>
        public string GenerateHTML()
        {
            switch (type)
            {
                case HtmlChunkType.OpenTag:
                    StringBuilder builder = new StringBuilder();
                    builder.Append('<').Append(tagName);
                    foreach (KeyValuePair<string, string> attribute in attributes)
                    {
                        builder.Append(' ').Append(attribute.Key);
                        if (attribute.Value != null)
                        {
                            builder.Append("=\"").Append(attribute.Value.Replace("\"", "&quot;")).Append('"');
                        }
                    }
                    builder.Append(isEndClosure ? " />" : ">");
                    return builder.ToString();
                case HtmlChunkType.CloseTag:
                    return "</" + tagName + ">";
                default:
                    return text;
            }
        }
    }

    /// <summary>
    /// Splits HTML into chunks, one per call of <see cref="ParseNext"/>. The content of script and
    /// style elements is returned as one text chunk; a '&lt;' that starts no tag is text.
    /// </summary>
    public class HtmlParser
    {
        private readonly string html;
        private int position;
        // Set after <script> or <style>: the text up to its end tag is not parsed as HTML.
        private string rawTextTag;

        public HtmlParser(string html)
        {
            this.html = html ?? string.Empty;
        }

        /// <summary>Returns the next chunk, or null at the end of the HTML.</summary>
        public HtmlChunk ParseNext()
        {
            if (position >= html.Length)
            {
                return null;
            }
            if (rawTextTag != null)
            {
                string tag = rawTextTag;
                rawTextTag = null;
                int end = html.IndexOf("</" + tag, position, StringComparison.OrdinalIgnoreCase);
                if (end < 0)
                {
                    end = html.Length;
                }
                if (end > position)
                {
                    return ReadText(end);
                }
            }
            if (html[position] == '<' && StartsMarkup(position))
            {
                char next = html[position + 1];
                if (next == '!' || next == '?')
                {
                    return ReadComment();
                }
                if (next == '/')
                {
                    return ReadCloseTag();
                }
                return ReadOpenTag();
            }
            int textEnd = position + 1;
            while (textEnd < html.Length && !(html[textEnd] == '<' && StartsMarkup(textEnd)))
            {
                textEnd++;
            }
            return ReadText(textEnd);
        }

        private bool StartsMarkup(int index)
        {
            if (index + 1 >= html.Length)
            {
                return false;
            }
            char next = html[index + 1];
            if (next == '/')
            {
                return index + 2 < html.Length && char.IsLetter(html[index + 2]);
            }
            return char.IsLetter(next) || next == '!' || next == '?';
        }

        private HtmlChunk ReadText(int end)
        {
            string text = html.Substring(position, end - position);
            position = end;
            return new HtmlChunk(HtmlChunkType.Text, text);
        }

        private HtmlChunk ReadComment()
        {
            int end;
            if (string.CompareOrdinal(html, position, "<!--", 0, 4) == 0)
            {
                end = html.IndexOf("-->", position + 4, StringComparison.Ordinal);
                end = end < 0 ? html.Length : end + 3;
            }
            else
            {
                end = html.IndexOf('>', position);
                end = end < 0 ? html.Length : end + 1;
            }
            string text = html.Substring(position, end - position);
            position = end;
            return new HtmlChunk(HtmlChunkType.Comment, text);
        }

        private HtmlChunk ReadCloseTag()
        {
            int index = position + 2;
            string name = ReadName(ref index);
            int end = html.IndexOf('>', index);
            position = end < 0 ? html.Length : end + 1;
            return new HtmlChunk(HtmlChunkType.CloseTag, name, null, false);
        }

        private HtmlChunk ReadOpenTag()
        {
            int index = position + 1;
            string name = ReadName(ref index);
            List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();
            bool selfClosing = false;
            while (index < html.Length)
            {
                SkipWhiteSpace(ref index);
                if (index >= html.Length)
                {
                    break;
                }
                char c = html[index];
                if (c == '>')
                {
                    index++;
                    break;
                }
                if (c == '/')
                {
                    index++;
                    if (index < html.Length && html[index] == '>')
                    {
                        selfClosing = true;
                        index++;
                        break;
                    }
                    continue;
                }
                int nameStart = index;
                while (index < html.Length && !char.IsWhiteSpace(html[index]) && html[index] != '=' && html[index] != '>' && html[index] != '/')
                {
                    index++;
                }
                if (index == nameStart)
                {
                    // A stray character such as '=' or a quote: skip it.
                    index++;
                    continue;
                }
                string attributeName = html.Substring(nameStart, index - nameStart).ToLowerInvariant();
                string attributeValue = null;
                SkipWhiteSpace(ref index);
                if (index < html.Length && html[index] == '=')
                {
                    index++;
                    SkipWhiteSpace(ref index);
                    attributeValue = ReadAttributeValue(ref index);
                }
                attributes.Add(new KeyValuePair<string, string>(attributeName, attributeValue));
            }
            position = index;
            if (!selfClosing && (name == "script" || name == "style"))
            {
                rawTextTag = name;
            }
            return new HtmlChunk(HtmlChunkType.OpenTag, name, attributes, selfClosing);
        }

        private string ReadName(ref int index)
        {
            int start = index;
            while (index < html.Length && !char.IsWhiteSpace(html[index]) && html[index] != '>' && html[index] != '/')
            {
                index++;
            }
            return html.Substring(start, index - start).ToLowerInvariant();
        }

        private string ReadAttributeValue(ref int index)
        {
            if (index >= html.Length)
            {
                return string.Empty;
            }
            char quote = html[index];
            int start;
            if (quote == '"' || quote == '\'')
            {
                start = index + 1;
                int end = html.IndexOf(quote, start);
                if (end < 0)
                {
                    end = html.Length;
                }
                index = Math.Min(end + 1, html.Length);
                return html.Substring(start, end - start);
            }
            start = index;
            while (index < html.Length && !char.IsWhiteSpace(html[index]) && html[index] != '>')
            {
                index++;
            }
            return html.Substring(start, index - start);
        }

        private void SkipWhiteSpace(ref int index)
        {
            while (index < html.Length && char.IsWhiteSpace(html[index]))
            {
                index++;
            }
        }
    }
}
