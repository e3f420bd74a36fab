using System;
using System.Globalization;

namespace Telerik.Cms.Engine
{
    /// <summary>
    /// Tells how a summary of an item's text is made: the mode, how many words, sentences or
    /// paragraphs it keeps, and which HTML tags are cleared.
    /// </summary>
    public struct SummarySettings
    {
        public enum SummaryMode
        {
            None,
            Words,
            Sentences,
            Paragraphs,
            Content,
            MetaField
        }

        private SummaryMode mode;
        private int count;
        private bool clearFormatting;
        private string[] tagsToClear;
        private string metaField;

        public SummarySettings(SummaryMode mode, int count, bool clearFormatting, string[] tagsToClear)
        {
            this.mode = mode;
            this.count = count;
            this.clearFormatting = clearFormatting;
            this.tagsToClear = tagsToClear;
            this.metaField = null;
        }

        public SummaryMode Mode
        {
            get { return this.mode; }
        }

        public int Count
        {
            get { return this.count; }
        }

        public bool ClearFormatting
        {
            get { return this.clearFormatting; }
        }

        public string[] TagsToClear
        {
            get { return this.tagsToClear; }
        }

        /// <summary>
        /// The meta field that holds the summary when the mode is MetaField.
        /// </summary>
        public string MetaField
        {
            get { return this.metaField; }
        }

        /// <summary>
        /// A summary of the first 50 words, with the formatting cleared.
        /// </summary>
        public static SummarySettings Default
        {
            get { return new SummarySettings(SummaryMode.Words, 50, true, new string[0]); }
        }

        /// <summary>
        /// Reads settings written as "Mode;Count;ClearFormatting;tag,tag", for example
        /// "Words;30;true;img,table"; the mode MetaField takes the field's name in place of the
        /// count: "MetaField;Summary". Parts left out keep the values of <see cref="Default"/>.
        /// </summary>
        public static SummarySettings Parse(string value)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            string[] parts = value.Split(';');
            SummarySettings settings = Default;
            settings.mode = (SummaryMode)Enum.Parse(typeof(SummaryMode), parts[0].Trim(), true);
            if (settings.mode == SummaryMode.MetaField)
            {
                if (parts.Length > 1)
                    settings.metaField = parts[1].Trim();
                return settings;
            }
            if (parts.Length > 1 && parts[1].Trim().Length > 0)
                settings.count = int.Parse(parts[1].Trim(), CultureInfo.InvariantCulture);
            if (parts.Length > 2 && parts[2].Trim().Length > 0)
                settings.clearFormatting = bool.Parse(parts[2].Trim());
            if (parts.Length > 3)
                settings.tagsToClear = parts[3].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return settings;
        }
    }
}
