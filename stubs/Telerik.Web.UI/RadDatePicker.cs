// Stand-in for the host: Telerik.Web.UI date entry controls (RadDateInput, RadDatePicker).
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>
    /// A text box holding a date and time written in the current culture. SelectedDate is read
    /// from the text: null when the text is empty, not a date, or outside MinDate..MaxDate.
    /// </summary>
    public class RadDateInput : TextBox
    {
        /// <summary>The date in the text box, or null.</summary>
        public DateTime? SelectedDate
        {
            get
            {
                DateTime date;
                if (DateTime.TryParse(this.Text, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out date) &&
                    date >= this.MinDate && date <= this.MaxDate)
                {
                    return date;
                }
                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    DateRange.Check(value.Value, this.MinDate, this.MaxDate);
                    this.Text = value.Value.ToString(CultureInfo.CurrentCulture);
                }
                else
                {
                    this.Text = String.Empty;
                }
            }
        }

        /// <summary>The earliest date accepted.</summary>
        public DateTime MinDate
        {
            get { object value = this.ViewState["MinDate"]; return value == null ? DateRange.DefaultMinDate : (DateTime)value; }
            set { this.ViewState["MinDate"] = value; }
        }

        /// <summary>The latest date accepted.</summary>
        public DateTime MaxDate
        {
            get { object value = this.ViewState["MaxDate"]; return value == null ? DateRange.DefaultMaxDate : (DateTime)value; }
            set { this.ViewState["MaxDate"] = value; }
        }
    }

    /// <summary>
    /// A date field rendered as an HTML date input. The selected date is kept in view state and
    /// replaced by the posted one: a posted empty, unreadable or out-of-range value clears it. A
    /// posted date equal to the date part of the current value keeps that value's time of day.
    /// </summary>
    [ValidationProperty("SelectedDate")]
    public class RadDatePicker : WebControl, IPostBackDataHandler
    {
        private const string PostedDateFormat = "yyyy-MM-dd";

        public RadDatePicker()
            : base(HtmlTextWriterTag.Input)
        {
        }

        /// <summary>The selected date, or null.</summary>
        public DateTime? SelectedDate
        {
            get { return (DateTime?)this.ViewState["SelectedDate"]; }
            set
            {
                if (value.HasValue)
                {
                    DateRange.Check(value.Value, this.MinDate, this.MaxDate);
                }
                this.ViewState["SelectedDate"] = value;
            }
        }

        /// <summary>The earliest date accepted.</summary>
        public DateTime MinDate
        {
            get { object value = this.ViewState["MinDate"]; return value == null ? DateRange.DefaultMinDate : (DateTime)value; }
            set { this.ViewState["MinDate"] = value; }
        }

        /// <summary>The latest date accepted.</summary>
        public DateTime MaxDate
        {
            get { object value = this.ViewState["MaxDate"]; return value == null ? DateRange.DefaultMaxDate : (DateTime)value; }
            set { this.ViewState["MaxDate"] = value; }
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted == null || !this.IsEnabled)
            {
                return false;
            }

            // Browsers with a date input post yyyy-MM-dd; others post what the visitor typed.
            DateTime date;
            bool read = DateTime.TryParseExact(posted.Trim(), PostedDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ||
                DateTime.TryParse(posted, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out date);

            DateTime? current = this.SelectedDate;
            if (!read || date < this.MinDate.Date || date > this.MaxDate)
            {
                this.SelectedDate = null;
            }
            else if (!current.HasValue || current.Value.Date != date.Date)
            {
                this.SelectedDate = date < this.MinDate ? this.MinDate : date;
            }
            return false;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            DateTime? date = this.SelectedDate;
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "date");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, this.UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value,
                date.HasValue ? date.Value.ToString(PostedDateFormat, CultureInfo.InvariantCulture) : String.Empty);
            writer.AddAttribute("min", this.MinDate.ToString(PostedDateFormat, CultureInfo.InvariantCulture));
            writer.AddAttribute("max", this.MaxDate.ToString(PostedDateFormat, CultureInfo.InvariantCulture));
            base.AddAttributesToRender(writer);
        }
    }

    /// <summary>
    /// The date range the date controls accept unless told otherwise, and its check.
    /// </summary>
    internal static class DateRange
    {
        public static readonly DateTime DefaultMinDate = new DateTime(1900, 1, 1);
        public static readonly DateTime DefaultMaxDate = new DateTime(2099, 12, 31, 23, 59, 59);

        public static void Check(DateTime date, DateTime minDate, DateTime maxDate)
        {
            if (date < minDate || date > maxDate)
            {
                throw new ArgumentOutOfRangeException("value", date,
                    String.Format(CultureInfo.CurrentCulture, "The date must be between {0} and {1}.", minDate, maxDate));
            }
        }
    }
}
