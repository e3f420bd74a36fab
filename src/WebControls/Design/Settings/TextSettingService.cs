/*
 * Applies a TextSettingValue to one control found in a content view's container by hiding it,
 * inserting an optional label literal before it and reformatting its displayed text. ApplySettings
 * runs these steps in that order and stops early once the control is hidden. FormatText converts
 * the text by format type and leaves it unchanged when parsing fails or the expression does not
 * fit. The returned flag only says whether the setting was a TextSettingValue, not whether a
 * control was found or changed.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Engine.Design;
using System;
using Telerik.Cms.Engine.WebControls.Design.Settings;

namespace Telerik.Cms.Engine.WebControls.Design.Settings
{
    /// <summary>
    /// Service that can be called by a <see cref="T:Telerik.Cms.Engine.ContentView"/> object to handle applying text-based settings.
    /// </summary>
    public class TextSettingService : IContentViewSettingService
    {
        /// <summary>
        /// Called by a content view to apply its settings on itself.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="settingValue"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public virtual bool ApplySettings(ContentView sender, BaseSettingValue settingValue, Control container)
        {
            TextSettingValue tsv = settingValue as TextSettingValue;
            if (tsv != null)
            {
                Control c = tsv.FindControl<Control>(container);
                #region Configure the Control
                if (c != null)
                {
                    #region Check if Control is hidden

                    // A control that is already hidden stays hidden and is neither labelled nor
                    // formatted.
                    if (!c.Visible)
                    {
                        return true;
                    }

                    WebControl wc = c as WebControl;

                    // A disabled web control is hidden outright, whatever TargetControlVisible
                    // says.
                    if (wc != null && !wc.Enabled)
                    {
                        c.Visible = false;
                        return true;
                    }

                    #endregion

                    #region Visibility
                    c.Visible = tsv.TargetControlVisible;

                    // no reason to take further action is control is hidden.
                    if (!tsv.TargetControlVisible)
                    {
                        return true;
                    }
                    #endregion

                    #region Label Text
                    if (!String.IsNullOrEmpty(tsv.LabelText))
                    {
                        Literal label = new Literal();
                        label.Text = tsv.LabelText;
                        // Inserting at the control's own index puts the literal just before it and
                        // shifts the control one place later, so the label renders in front of it;
                        // c must have a parent here.
                        int index = c.Parent.Controls.IndexOf(c);
                        c.Parent.Controls.AddAt(index, label);
                    }
                    #endregion
                }
                #endregion

                #region Format Text Value

                // When c is null every cast below yields null, so nothing is formatted and the
                // method still returns true.
                if (tsv.PerformFormatting)
                {
                    ITextControl itc = c as ITextControl;

                    // handle itextcontrol
                    if (itc != null)
                    {
                        // The first matching type wins and the method returns at once, so a
                        // control is formatted at most once.
                        itc.Text = this.FormatText(itc.Text, tsv.FormatType, tsv.FormatExpression);
                        return true;
                    }

                    // handle a hyperlink that has no children
                    HyperLink hl = c as HyperLink;

                    // Hyperlinks with empty Text are left alone.
                    if (hl != null && !String.IsNullOrEmpty(hl.Text))
                    {
                        hl.Text = this.FormatText(hl.Text, tsv.FormatType, tsv.FormatExpression);
                        return true;
                    }

                    // handle buttons
                    IButtonControl bc = c as IButtonControl;

                    if (bc != null)
                    {
                        bc.Text = this.FormatText(bc.Text, tsv.FormatType, tsv.FormatExpression);
                        return true;
                    }
                }
                #endregion

                return true;
            }
            // False means the setting value was not a TextSettingValue, and nothing was touched.
            return false;
        }

        private string FormatText(string text, FormatTypes formatType, string formatExpression)
        {
            switch (formatType)
            {
                case FormatTypes.DateTime:
                    DateTime dt;
                    // On failure TryParse leaves dt at DateTime.MinValue, so unparsable text such
                    // as "abc" is returned unchanged.
                    DateTime.TryParse(text, out dt);
                    if (dt != DateTime.MinValue)
                    {
                        text = dt.ToString(formatExpression);
                    }
                    break;

                case FormatTypes.Number:
                    decimal val;
                    if (decimal.TryParse(text, out val))
                    {
                        // The output depends on the current culture; for example, 1258.7 with "n"
                        // gives "1,258.70" under en-US.
                        text = val.ToString(formatExpression);
                    }
                    break;

                case FormatTypes.String:
                    // The expression is used only if it contains a {0} placeholder and the text is
                    // non-empty, so "Price: {0}" with "12" gives "Price: 12".
                    if (!String.IsNullOrEmpty(text) && formatExpression.IndexOf("{0}") > -1)
                    {
                        text = String.Format(formatExpression, text);
                    }
                    break;

                default:
                    break;
            }

            return text;   
        }
    }
}
