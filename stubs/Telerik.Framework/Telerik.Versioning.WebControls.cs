// Stand-in for the host: Telerik.Versioning.WebControls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Versioning.WebControls
{
    /// <summary>Data of a rollback of an item to one of its versions.</summary>
    public class RollbackEventArgs : EventArgs
    {
        private readonly Guid itemId;
        private readonly int version;

        public RollbackEventArgs(Guid itemId, int version)
        {
            this.itemId = itemId;
            this.version = version;
        }

        /// <summary>Gets the id of the item rolled back.</summary>
        public Guid ItemID
        {
            get { return this.itemId; }
        }

        /// <summary>Gets the number of the version rolled back to.</summary>
        public int Version
        {
            get { return this.version; }
        }
    }

    /// <summary>
    /// Lists the versions of an item (of one culture, or of all when Culture is null) as a table
    /// with a preview link per version and, when AllowRollback is set, a link that rolls the item
    /// back to that version: a new latest version with that version's data is stored.
    /// </summary>
    public class VersionList : WebControl, IPostBackEventHandler
    {
        private static readonly object BeforeRollbackKey = new object();
        private static readonly object AfterRollbackKey = new object();

        public VersionList()
            : base(HtmlTextWriterTag.Table)
        {
        }

        /// <summary>Gets or sets the id of the item whose versions are listed.</summary>
        public Guid ItemId
        {
            get
            {
                object value = this.ViewState["ItemId"];
                return value == null ? Guid.Empty : (Guid)value;
            }
            set { this.ViewState["ItemId"] = value; }
        }

        /// <summary>Gets or sets the culture of the listed versions; null lists all cultures.</summary>
        public CultureInfo Culture
        {
            get
            {
                string name = (string)this.ViewState["Culture"];
                return name == null ? null : CultureInfo.GetCultureInfo(name);
            }
            set { this.ViewState["Culture"] = value == null ? null : value.Name; }
        }

        /// <summary>Gets or sets the name of the versioning provider.</summary>
        public string ProviderName
        {
            get { return (string)this.ViewState["ProviderName"]; }
            set { this.ViewState["ProviderName"] = value; }
        }

        /// <summary>
        /// Gets or sets the page that shows a version; the links add the query values provider,
        /// id, culture and version.
        /// </summary>
        public string PreviewUrl
        {
            get { return (string)this.ViewState["PreviewUrl"]; }
            set { this.ViewState["PreviewUrl"] = value; }
        }

        /// <summary>Gets or sets whether the rollback links are shown and accepted.</summary>
        public bool AllowRollback
        {
            get
            {
                object value = this.ViewState["AllowRollback"];
                return value != null && (bool)value;
            }
            set { this.ViewState["AllowRollback"] = value; }
        }

        /// <summary>Raised before a rollback; a handler stops it by throwing.</summary>
        public event EventHandler<RollbackEventArgs> BeforeRollback
        {
            add { this.Events.AddHandler(BeforeRollbackKey, value); }
            remove { this.Events.RemoveHandler(BeforeRollbackKey, value); }
        }

        /// <summary>Raised after a rollback.</summary>
        public event EventHandler<RollbackEventArgs> AfterRollback
        {
            add { this.Events.AddHandler(AfterRollbackKey, value); }
            remove { this.Events.RemoveHandler(AfterRollbackKey, value); }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            VersionManager manager = new VersionManager(this.ProviderName);
            IList<VersionItem> versions = manager.GetVersions(this.ItemId, this.Culture);
            bool showCulture = this.Culture == null;

            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            RenderCell(writer, HtmlTextWriterTag.Th, "Version");
            if (showCulture)
                RenderCell(writer, HtmlTextWriterTag.Th, "Culture");
            RenderCell(writer, HtmlTextWriterTag.Th, "Date");
            RenderCell(writer, HtmlTextWriterTag.Th, "Modified by");
            RenderCell(writer, HtmlTextWriterTag.Th, string.Empty);
            writer.RenderEndTag();

            for (int i = versions.Count - 1; i >= 0; i--)
            {
                VersionItem version = versions[i];
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                RenderCell(writer, HtmlTextWriterTag.Td, version.Version.ToString(CultureInfo.InvariantCulture));
                if (showCulture)
                    RenderCell(writer, HtmlTextWriterTag.Td, version.Culture.Name);
                RenderCell(writer, HtmlTextWriterTag.Td, version.DateCreated.ToString("g"));
                RenderCell(writer, HtmlTextWriterTag.Td, version.Modifier);

                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                if (!string.IsNullOrEmpty(this.PreviewUrl))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, this.GetPreviewUrl(version));
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                    writer.WriteEncodedText("Preview");
                    writer.RenderEndTag();
                    writer.Write(" ");
                }
                if (this.AllowRollback && this.IsEnabled && this.Page != null && !version.Locked)
                {
                    string argument = version.Version.ToString(CultureInfo.InvariantCulture) + "|" + version.Culture.Name;
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, this.Page.ClientScript.GetPostBackClientHyperlink(this, argument, true));
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                    writer.WriteEncodedText("Rollback");
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();

                writer.RenderEndTag();
            }
        }

        /// <summary>Rolls back to the posted version ("version|cultureName").</summary>
        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
        {
            if (this.Page != null)
                this.Page.ClientScript.ValidateEvent(this.UniqueID, eventArgument);
            if (!this.AllowRollback || !this.IsEnabled || string.IsNullOrEmpty(eventArgument))
                return;

            int separator = eventArgument.IndexOf('|');
            int version;
            if (separator < 0 || !int.TryParse(eventArgument.Substring(0, separator), NumberStyles.Integer, CultureInfo.InvariantCulture, out version))
                return;
            CultureInfo culture = CultureInfo.GetCultureInfo(eventArgument.Substring(separator + 1));

            RollbackEventArgs args = new RollbackEventArgs(this.ItemId, version);
            this.Raise(BeforeRollbackKey, args);
            if (new VersionManager(this.ProviderName).Rollback(this.ItemId, culture, version))
                this.Raise(AfterRollbackKey, args);
        }

        private void Raise(object key, RollbackEventArgs args)
        {
            EventHandler<RollbackEventArgs> handler = (EventHandler<RollbackEventArgs>)this.Events[key];
            if (handler != null)
                handler(this, args);
        }

        private string GetPreviewUrl(VersionItem version)
        {
            string url = this.ResolveUrl(this.PreviewUrl);
            return url + (url.IndexOf('?') < 0 ? "?" : "&")
                + "provider=" + HttpUtility.UrlEncode(this.ProviderName ?? string.Empty)
                + "&id=" + version.ID.ToString()
                + "&culture=" + HttpUtility.UrlEncode(version.Culture.Name)
                + "&version=" + version.Version.ToString(CultureInfo.InvariantCulture);
        }

        private static void RenderCell(HtmlTextWriter writer, HtmlTextWriterTag tag, string text)
        {
            writer.RenderBeginTag(tag);
            writer.WriteEncodedText(text ?? string.Empty);
            writer.RenderEndTag();
        }
    }
}
