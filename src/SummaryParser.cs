/*
 * Builds a shortened summary of an HTML string by walking it chunk by chunk with HtmlParser and
 * copying tags and words into a StringBuilder until the word limit from SummarySettings is
 * reached. ClearFormatting and TagsToClear decide which tags are kept. Each kept opening tag is
 * tracked on a stack, so tags still open when the limit cuts the text are closed at the end. All
 * of the work runs under a static lock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using Telerik.Framework.Utilities.HtmlParsing;

namespace Telerik.Cms.Engine
{
    public static class SummaryParser
    {
        /// <summary>
        /// Tags with no closing tag; they are never pushed on the close-tag stack, so no closing
        /// tag is written for them.
        /// </summary>
        private static List<string> oldTags = new List<string>(new string[] { "br", "img", "hr", "input" });

        #region Methods
        private static object syncRoot = new object();

        public static string GetSummary(string text, SummarySettings settings)
        {
            if (String.IsNullOrEmpty(text) || settings.Mode == SummarySettings.SummaryMode.None)
                return text;

            lock (syncRoot)
            {
                int wordsLimit = settings.Count;

                // A count of 0 gives an empty summary. A count of -1 means no limit, which only
                // matters when formatting must be cleared; otherwise the text is returned
                // unchanged.
                switch (wordsLimit)
                {
                    case 0:
                        return String.Empty;
                    case -1:
                        if (settings.ClearFormatting)
                            wordsLimit = Int32.MaxValue;
                        else
                            return text;
                        break;
                }

                int wordsCount = 0;

                StringBuilder builder = new StringBuilder();

                HtmlChunk chunk = null;
                HtmlParser parser = new HtmlParser(text);

                Stack<string> closeTagStack = new Stack<string>();
                bool ignoreCurrentTag = false;

                List<string> originalTagsToClear = new List<string>();

                foreach (string currentTag in settings.TagsToClear)
                {
                    if (!string.IsNullOrEmpty(currentTag.Trim()))
                        originalTagsToClear.Add(currentTag.Trim());
                }

                while ((chunk = parser.ParseNext()) != null)
                {
                    switch (chunk.Type)
                    {
                        case HtmlChunkType.OpenTag:
                            ignoreCurrentTag = originalTagsToClear.Contains(chunk.TagName);

                            // With ClearFormatting off, TagsToClear lists the tags to drop; with
                            // it on, the list names the only tags kept.
                            if ((!settings.ClearFormatting && !ignoreCurrentTag)
                                || (settings.ClearFormatting && ignoreCurrentTag == true))
                            {
                                if (chunk.IsEndClosure == false &&
                                    !SummaryParser.oldTags.Contains(chunk.TagName))
                                    closeTagStack.Push(chunk.TagName);

                                builder.Append(chunk.GenerateHTML());
                            }
                            break;
                        case HtmlChunkType.CloseTag:
                            ignoreCurrentTag = originalTagsToClear.Contains(chunk.TagName);

                            if ((!settings.ClearFormatting && !ignoreCurrentTag)
                                || (settings.ClearFormatting && ignoreCurrentTag == true))
                            {
                                // A close tag pops the stack only when it matches the innermost
                                // tracked tag; other kept close tags are still written but leave
                                // the stack as it is.
                                if (closeTagStack.Count > 0)
                                {
                                    string closeTag = closeTagStack.Peek();
                                    if (closeTag == chunk.TagName)
                                        closeTagStack.Pop();
                                }

                                builder.Append(chunk.GenerateHTML());
                            }
                            break;
                        case HtmlChunkType.Text:
                            // Text is split on single spaces; empty pieces from repeated spaces
                            // are written back as a space and are not counted.
                            string[] words = chunk.GenerateHTML().Split(' ');

                            for (int wordIndex = 0; wordIndex < words.Length; wordIndex++)
                            {
                                string word = words[wordIndex];
                                if (String.IsNullOrEmpty(word))
                                {
                                    builder.Append(" ");
                                }
                                else
                                {
                                    // The count is checked before it is incremented, so with a
                                    // limit of 3 and text "a b c d", the words a, b and c are
                                    // written and d ends the loop.
                                    if (wordsCount++ >= wordsLimit)
                                        break;

                                    builder.Append(word);

                                    if (wordIndex < words.Length - 1)
                                    {
                                        builder.Append(" ");
                                    }
                                }
                            }

                            break;
                    }

                    // Once the limit is reached, an ellipsis is appended and no further chunks are
                    // parsed.
                    if (wordsCount >= wordsLimit)
                    {
                        builder.Append("...");
                        break;
                    }
                }

                // Closes every kept tag still open when parsing stopped, innermost first.
                while (closeTagStack.Count > 0)
                    builder.Append("</" + closeTagStack.Pop() + ">");

                return builder.ToString();
            }
        }
        #endregion
    }
}
