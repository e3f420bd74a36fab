/*
 * Wraps the comments template and finds its child controls by ID for outside code. Each property
 * looks its control up on first use and caches it in a field, so later calls return the same
 * instance. SpamProtector is found by type rather than by ID.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Cms.Engine.Resources;
using Telerik.Cms.Web.UI;
using Telerik.Localization;
using Telerik.Web.UI;
using Telerik.Versioning;
using Telerik.Web.UI.SpamProtection;

namespace Telerik.Cms.Engine.WebControls
{
	/// <summary>
	/// Marked obsolete in favour of the child control properties of CommentsList.
	/// </summary>
	[Obsolete("This class is obsolete. Please use CommentsList properties to access child controls.")]
	public class CommentsListContainer : GenericContainer
	{
		#region Fields
		private RadEditor commentTxt;
		private BaseValidator contentVal;
		private IEditableTextControl authorTxt;
		private BaseValidator authorVal;
		private IEditableTextControl emailTxt;
		private BaseValidator emailVal;
		private IEditableTextControl webSiteTxt;
		private IButtonControl submitBtn;
		private Repeater commentsRepeater;
		private PlaceHolder moderationHolder;
        private Telerik.Web.UI.SpamProtection.SpamProtector spamProtector;

		#endregion
		
		#region Properties
		public Repeater CommentsRepeater
		{
			get
			{
				if (commentsRepeater == null)
				{
					// After this lookup the cached reference is returned, even if the template
					// controls are later replaced.
					commentsRepeater = GetControl<Repeater> ("commentsRepeater", true);
				}
				return commentsRepeater;
			}
		}

		public RadEditor CommentText
		{
			get
			{
				if (commentTxt == null)
				{
					commentTxt = GetControl<RadEditor> ("commentTxt", true);
				}
				return commentTxt;
			}
		}

		public BaseValidator ContentVal
		{
			get
			{
				if (contentVal == null)
				{
					// Passed false here and for AuthorVal and EmailVal, so these properties may
					// return null when the template leaves the validator out.
					contentVal = GetControl<BaseValidator> ("contentVal", false);
				}
				return contentVal;
			}
		}

		public IEditableTextControl AuthorText
		{
			get
			{
				if (authorTxt == null)
				{
					authorTxt = GetControl<IEditableTextControl>("authorTxt", true);
				}
				return authorTxt;
			}
		}

		public BaseValidator AuthorVal
		{
			get
			{
				if (authorVal == null)
				{
					authorVal = GetControl<BaseValidator> ("authorVal", false);
				}
				return authorVal;
			}
		}

		public IEditableTextControl EmailText
		{
			get
			{
				if (emailTxt == null)
				{
					emailTxt = GetControl<IEditableTextControl>("emailTxt", true);
				}
				return emailTxt;
			}
		}

		public BaseValidator EmailVal
		{
			get
			{
				if (emailVal == null)
				{
					emailVal = GetControl<BaseValidator> ("emailVal", false);
				}
				return emailVal;
			}
		}

		public IEditableTextControl WebSiteText
		{
			get
			{	
				if (webSiteTxt == null)
				{
					webSiteTxt = GetControl<IEditableTextControl>("webSiteTxt", true);
				}
				return webSiteTxt;
			}
		}

		public IButtonControl SubmitButton
		{
			get
			{
				if (submitBtn == null)
				{
					submitBtn = GetControl<IButtonControl> ("submitBtn", true);
				}
				return submitBtn;
			}
		}

		public PlaceHolder ModerationHolder
		{
			get
			{
				if (moderationHolder == null)
				{
					moderationHolder = GetControl<PlaceHolder> ("moderationHolder", true);
				}
				return moderationHolder;
			}
		}

        public Telerik.Web.UI.SpamProtection.SpamProtector SpamProtector
        {
            get
            {
                // Looked up by type only, and cached once it is found; while none is found, each
                // call searches again.
                spamProtector = spamProtector ?? GetControl<Telerik.Web.UI.SpamProtection.SpamProtector>();
                return spamProtector;
            }
        }
		#endregion
	}

}
