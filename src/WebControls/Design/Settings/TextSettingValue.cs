using System;
using System.Web.UI;
using Telerik.Cms.Engine.Design;
using System.Xml.Serialization;

namespace Telerik.Cms.Engine.WebControls.Design.Settings
{
	/// <summary>
	/// Represents a custom-designed <see cref="Telerik.Cms.Engine.Design.BaseSettingValue"/> object. This is used
    /// in the <see cref="Telerik.Cms.Engine.WebControls.Design.Settings.TextSetting"/> type.
	/// </summary>
	[Serializable]    
	public class TextSettingValue : BaseSettingValue
	{
        #region Private Members
        /// <summary>
        /// The value is marked Serializable, so every field type here must stay serializable for
        /// the setting to be persisted.
        /// </summary>
        bool targetControlVisible;
        string labelText;
        bool performFormatting;
        /// <summary>
        /// The Value getter on TextSetting overwrites this field on every read.
        /// </summary>
        FormatTypes formatType;
        /// <summary>
        /// For the String format type this is a composite format that must contain "{0}", for
        /// example "Price: {0}". For the other types it is a .NET format string.
        /// </summary>
        string formatExpression;
        #endregion

        #region Public Members

        /// <summary>
        /// Gets and sets a value indicating whether to show or hide
        /// a content view.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [target control visible]; otherwise, <c>false</c>.
        /// </value>
        public bool TargetControlVisible
        {
            get { return this.targetControlVisible; }
            set { this.targetControlVisible = value; }
        }

        /// <summary>
        /// Gets and sets the label text shown in front of the content view.
        /// </summary>
        /// <value>The label text.</value>
        public string LabelText
        {
            get { return this.labelText; }
            set { this.labelText = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating this setting should alter the 
        /// content view control's rendering. Setting this option to
        /// false would imply that all associated properties be omitted
        /// when rendering the content.
        /// </summary>
        public bool PerformFormatting
        {
            get
            {
                return this.performFormatting;
            }
            set
            {
                this.performFormatting = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the rendering type
        /// of the content view control.
        /// </summary>
        public FormatTypes FormatType
        {
            get
            {
                return this.formatType;
            }
            set
            {
                this.formatType = value;
            }
        }

        /// <summary>
        /// Gets and sets the formula used to convert the 
        /// underlying date content to a string if <see cref="TextSettingValue.FormatType"/>
        /// is <see cref="FormatTypes.DateTime"/> or underlying number content
        /// to a string if <see cref="TextSettingValue.FormatType"/>
        /// is <see cref="FormatTypes.Number"/>.
        /// </summary>
        /// <value>The format expression.</value>
        public string FormatExpression
        {
            get { return this.formatExpression; }
            set { this.formatExpression = value; }
        }
        #endregion
	}
}
