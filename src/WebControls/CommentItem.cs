/*
 * Renders one comment as an li element. A template is instantiated into a private generic
 * container, and the container's named child controls are filled with the comment's author,
 * optional website link, creation date and text. LoadTab only stores the comment and clears
 * ChildControlsCreated, so the next EnsureChildControls runs CreateChildControls again with the
 * new data. The author and text are HTML-encoded, and the website becomes a link only when
 * IsWebSiteUrl accepts it.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Web.UI;

namespace Telerik.Cms.Engine.WebControls
{
    [ToolboxData( "<{0}:CommentItem runat=\"server\"></{0}:CommentItem>" )]
    public class CommentItem : CompositeControl
    {
        /// <summary>
        /// Used when no Template is assigned; it adds no controls to the container.
        /// </summary>
        private class CommentItemTemplate : ITemplate
        {
            public void InstantiateIn( Control container )
            {
            }
        }

        /// <summary>
        /// Each accessor caches the child once it has been found, and searches again only while the
        /// field is still null. WebSiteLink and CommentDate are looked up with true as the second
        /// argument and are used without null checks, while AuthorName and Text use false and are
        /// checked for null by the caller.
        /// </summary>
        private class CommentContainer : GenericContainer
        {
            private HyperLink webSiteLink;
            public HyperLink WebSiteLink
            {
                get
                {
                    if ( this.webSiteLink == null )
                        this.webSiteLink = this.GetControl<HyperLink>( "webSiteLink", true );
                    return this.webSiteLink;
                }
            }

            private DateTimeLiteral commentDate;
            public DateTimeLiteral CommentDate
            {
                get
                {
                    if ( commentDate == null )
                        commentDate = GetControl<DateTimeLiteral>( "commentDateLiteral", true );
                    return commentDate;
                }
            }

            private ITextControl authorName;
            public ITextControl AuthorName
            {
                get
                {
                    // Optional lookup; CreateChildControls checks it for null when the site is
                    // not a link.
                    if ( authorName == null )
                        authorName = this.GetControl<ITextControl>( "authorName", false );
                    return authorName;
                }
            }

            private ITextControl text;
            public ITextControl Text
            {
                get
                {
                    if ( text == null )
                        text = this.GetControl<ITextControl>( "text", false );
                    return text;
                }
            }
        }

        private CommentContainer container;
        private IComment comment;
        private ITemplate template;

        [Browsable( false )]
        [DefaultValue( null )]
        [TemplateContainer( typeof( CommentItem.CommentContainer ) )]
        [PersistenceMode( PersistenceMode.InnerProperty )]
        public virtual ITemplate Template
        {
            get { return template; }
            set { template = value; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Li;
            }
        }

        /// <summary>
        /// Nothing is built here; clearing ChildControlsCreated makes ASP.NET rebuild the children
        /// from the stored comment the next time they are ensured.
        /// </summary>
        public void LoadTab( IComment comment )
        {
            this.comment = comment;
            this.ChildControlsCreated = false;
        }

        protected override void CreateChildControls()
        {
            if ( template == null )
                template = new CommentItemTemplate();

            // A new container is created on every build, so the template's controls are
            // instantiated fresh for the current comment.
            this.container = new CommentContainer();
            this.template.InstantiateIn( this.container );

            // When this control is invisible, the template is still instantiated, but the
            // container is never added to Controls.
            if ( this.Visible )
            {
                if ( comment != null )
                {
                    Control authorControl = null;
                    if ( string.IsNullOrEmpty( comment.WebSite ) || !IsWebSiteUrl( comment.WebSite ) )
                    {
                        authorControl = ( Control )this.container.AuthorName;
                        if ( authorControl != null )
                        {
                            authorControl.Visible = true;
                            // HtmlEncode turns markup characters in the name into entities, so
                            // "<b>" is shown as the text "&lt;b&gt;" and not as bold markup.
                            this.container.AuthorName.Text = HttpUtility.HtmlEncode( comment.Author );
                        }
                    }
                    else
                    {
                        this.container.WebSiteLink.Visible = true;
                        this.container.WebSiteLink.Text = HttpUtility.HtmlEncode( comment.Author );
                        // The untrimmed website string becomes the link target, although
                        // IsWebSiteUrl checked a trimmed copy.
                        this.container.WebSiteLink.NavigateUrl = comment.WebSite;
                    }

                    DateTime creationDate = comment.GetCreationDate();
                    this.container.CommentDate.Date = creationDate;
                    // A format set in the template is kept; only an empty one gets the default of
                    // day number plus abbreviated month name.
                    if ( string.IsNullOrEmpty( this.container.CommentDate.DateFormatString ) )
                        this.container.CommentDate.DateFormatString = "dd MMM";

                    if ( this.container.Text != null )
                        this.container.Text.Text = HttpUtility.HtmlEncode( comment.Text );
                }

                this.Controls.Add( this.container );
            }
        }

        /// <summary>
        /// An absolute URI passes only with the http or https scheme. Any other string passes only
        /// when it has no colon, so a relative value like "blog/page" is accepted and "x:y" is
        /// rejected.
        /// </summary>
        private static bool IsWebSiteUrl( string url )
        {
            Uri uri;
            if ( Uri.TryCreate( url.Trim(), UriKind.Absolute, out uri ) )
                return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
            return url.IndexOf( ':' ) < 0;
        }
    }
}
