/*
 * A web type editor whose value is one tag ID, chosen with checkboxes. CreateChildControls loads a
 * template from TemplatePath into a TagsSelectorContainer and binds its repeater to the provider's
 * tags. During binding, each row gets the tag name and a checkbox tagged with the tag's ID,
 * checked when that ID equals the stored value. Reading Value after that scans the checkboxes and
 * takes a checked ID. The provider name resolves from ProviderName or else the configured default,
 * and it is cached until ProviderName is set again; the ContentManager is rebuilt whenever the
 * resolved name changes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Web.UI;
using Telerik.Framework.Web;

namespace Telerik.Cms.Engine.WebControls.Tags
{
	public class TagSelector : WebUITypeEditor<Guid>
	{
		#region Fields
		/// <summary>
		/// Cached result of ProviderNameImpl; the ProviderName setter nulls it so resolution runs
		/// again.
		/// </summary>
		private string providerNameImpl;
		/// <summary>
		/// Reused until its provider name differs from ProviderNameImpl; see Manager.
		/// </summary>
		private ContentManager manager;
		private ITemplate template;
		/// <summary>
		/// Null until InitializeTemplate runs; Value reads the checkboxes only after it is set.
		/// </summary>
		private TagSelector.TagsSelectorContainer container;
		/// <summary>
		/// Selected tag ID; Guid.Empty means none, which makes SetSelectedListItem select list item
		/// 0.
		/// </summary>
		private Guid value;
		#endregion
		
		#region Properties
		[Themeable(false)]
		[WebEditor("Telerik.FileManager.UrlWebEditor, Telerik.FileManager")]
		[Category("Appearance")]
		[DefaultValue("")]
		public virtual string TemplatePath
		{
			get
			{
				// A stored path wins; otherwise the resolved provider's TagSelectorTemplate is
				// returned but not saved, so a later provider change yields a different path.
				object obj = ViewState["TemplatePath"];
				if (obj != null)
					return (string)obj;
				else
					return ContentManager.Providers[ProviderNameImpl].TagSelectorTemplate;
			}
			set
			{
				ViewState["TemplatePath"] = value;
			}
		}
		
		public virtual ITemplate Template
		{
			get { return template; }
			set { this.template = value; }
		}

		[Category("Data")]
		public virtual string ProviderName
		{
			get
			{
				// Unset gives an empty string, not null, which sends ProviderNameImpl to the
				// configured default.
				object obj = ViewState["ProviderName"];
				if (obj != null)
					return (string)obj;
				
				return string.Empty;
			}
			set
			{
				ViewState["ProviderName"] = value;
				// Forces ProviderNameImpl to resolve again with the new name on its next read.
				providerNameImpl = null;
			}
		}
		
		/// <summary>
		/// Once child controls exist, reading Value first scans the repeater, so a posted-back
		/// checkbox state overrides whatever was assigned earlier.
		/// </summary>
		public override Guid Value
        {
			get {
				// When no checkbox is checked, UpdateSelectedId leaves the stored ID as it was
				// rather than clearing it to Guid.Empty.
				if (container != null)
					UpdateSelectedId();
				return value;
			}
			set { this.value = value; }
        }
		
		protected virtual ContentManager Manager
		{
			get
			{
				// A new manager is built when none exists or when ProviderName was reassigned and
				// the resolved name no longer matches the manager's provider.
				if (manager == null || manager.Provider.Name != ProviderNameImpl)
					manager = new ContentManager(ProviderNameImpl);
				return manager;
			}
		}
		
		protected virtual string ProviderNameImpl
		{
			get
			{
				// An empty cached value counts as unresolved, so if the configured default is also
				// empty the lookup repeats on every read.
				if (string.IsNullOrEmpty(this.providerNameImpl))
				{
					if (!string.IsNullOrEmpty(ProviderName))
						this.providerNameImpl = ProviderName;
					else
						this.providerNameImpl = GetDefaultContentProvider();
				}
				return providerNameImpl;
			}
		}

		protected virtual TagsSelectorContainer Container
		{
			get { return container; }
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Left empty, as is RenderEndTag, so no outer begin or end tag is written around the child
		/// controls.
		/// </summary>
		public override void RenderBeginTag(System.Web.UI.HtmlTextWriter writer)
		{
		}
		
		public override void RenderEndTag(System.Web.UI.HtmlTextWriter writer)
		{
		}
		
		/// <summary>
		/// Order matters: InitializeTemplate creates the container every later step uses, and the
		/// bound handler is attached before DataBind.
		/// </summary>
		protected override void CreateChildControls()
		{
			Controls.Clear();

			InitializeTemplate();
			
			// The "list" control is optional in the template; its selection is synced to value
			// only when it exists.
			if(container.List != null)
				SetSelectedListItem();
			
			container.RepeaterControl.DataSource = CreateDataSource();
			// Attached before DataBind so every row gets its tag name and checkbox state as it is
			// bound.
			container.RepeaterControl.ItemDataBound += new RepeaterItemEventHandler (RepeaterControl_ItemDataBound);
			container.RepeaterControl.DataBind();
			Controls.Add(container);
		}
		#endregion
		
		#region Methods
		/// <summary>
		/// Overridable fallback for ProviderNameImpl; reads the configured default provider.
		/// </summary>
		protected virtual string GetDefaultContentProvider()
		{
			return Telerik.Cms.Engine.Configuration.ConfigHelper.Handler.DefaultProvider;
		}
		
		/// <summary>
		/// Factory hook so a subclass can supply a derived container.
		/// </summary>
		protected virtual TagsSelectorContainer CreateTagsSelectorContainer()
		{
			return new TagsSelectorContainer(this);
		}

		/// <summary>
		/// Replaces any Template assigned earlier with the one loaded from TemplatePath, then
		/// builds its controls inside a fresh container.
		/// </summary>
		protected virtual void InitializeTemplate()
		{
			container = CreateTagsSelectorContainer();
			template = ControlUtils.GetTemplate<DefaultDialogTemplate>(this.TemplatePath);
			template.InstantiateIn(container);
		}

		/// <summary>
		/// Each item must be an ITag, as RepeaterControl_ItemDataBound casts it.
		/// </summary>
		protected virtual IList CreateDataSource()
		{
			 return Manager.GetTags(string.Empty, "TagName", false);
		}
		#endregion
		
		#region Helpers
		/// <summary>
		/// Selects item 0 when value is Guid.Empty and item 1 otherwise, so the list needs at least
		/// two items; a stored tag ID selects index 1.
		/// </summary>
		private void SetSelectedListItem()
		{
			// Clearing first leaves exactly one item selected.
			container.List.ClearSelection();

			int itemIndex = 0;
			if (value != Guid.Empty)
				itemIndex = 1;
			
			container.List.Items[itemIndex].Selected = true;
		}
		
		/// <summary>
		/// Only data rows (Item and AlternatingItem) are read. Each checked box overwrites value,
		/// so if several are checked the last in repeater order wins.
		/// </summary>
		private void UpdateSelectedId()
		{
			if(container.RepeaterControl != null)
			{
				foreach (RepeaterItem item in container.RepeaterControl.Items)
				{
					if (item.ItemType == ListItemType.Item || item.ItemType == ListItemType.AlternatingItem)
					{
						CheckBox cb = (CheckBox)item.FindControl("selectedCheckbox");
						// A template without the checkbox fails here instead of quietly returning
						// the old value.
						if(cb == null)
							throw new Exception(string.Format(Resources.Messages.CannotFindControl, "selectedCheckbox", "repeater ItemTemplate"));
						
						// The TagID attribute is written in RepeaterControl_ItemDataBound; rows
						// without it are skipped.
						if(cb.Attributes["TagID"] != null)
						{
							// The attribute holds the hyphenated form from Guid.ToString, which
							// this constructor parses back.
							Guid tagId = new Guid (cb.Attributes["TagID"]);
							
							if (cb.Checked)
							{
								this.value = tagId;
							}
						}
					}
				}
			}
		}
		
		private void DataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
		{
			e.ObjectInstance = manager;
		}

		/// <summary>
		/// Fills each data row from its ITag: the name goes to "tagName" and the ID goes to the
		/// checkbox's TagID attribute for UpdateSelectedId. The box starts checked only when its ID
		/// equals value.
		/// </summary>
		private void RepeaterControl_ItemDataBound(object sender, RepeaterItemEventArgs e)
		{
			if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
			{
				ITag tag = (ITag)e.Item.DataItem;
				
				// Null data items are skipped; a non-ITag item would already have failed the cast
				// above.
				if (tag != null)
				{
					ITextControl tagNameLabel = (ITextControl)e.Item.FindControl("tagName");
					if(tagNameLabel == null)
						throw new Exception(string.Format(Resources.Messages.CannotFindControl, "tagName", "repeater ItemTemplate"));
					
					tagNameLabel.Text = tag.TagName;
					
					CheckBox cb = (CheckBox)e.Item.FindControl("selectedCheckbox");
					if(cb == null)
						throw new Exception(string.Format(Resources.Messages.CannotFindControl, "selectedCheckbox", "repeater ItemTemplate"));
					
					Guid tagId = tag.ID;
					cb.Attributes.Add("TagID", tagId.ToString());
					// After binding, only the row for the stored ID is checked; with value at
					// Guid.Empty, no row is.
					cb.Checked = tagId == this.value;
				}
			}
		}
		#endregion

		#region DefaultDialogTemplate
		/// <summary>
		/// Type argument given to ControlUtils.GetTemplate in InitializeTemplate; its InstantiateIn
		/// always throws NotImplementedException.
		/// </summary>
		protected class DefaultDialogTemplate : ITemplate
		{
			public void InstantiateIn(Control container)
			{
				throw new NotImplementedException("Default template is not yet supported.");
			}
		}
		#endregion

		#region TagsSelectorContainer
		/// <summary>
		/// Holds the template's controls and finds them by ID on first use: the repeater and panel
		/// through FindRequiredControl, and the optional list through FindOptionalControl.
		/// </summary>
		protected class TagsSelectorContainer : GenericContainer<TagSelector>
		{
			#region Fields
			private bool optionalControlsLoadedImpl;
			private Repeater repeater;
			private ListControl list;
			private Panel panel;
			#endregion
			
			#region Constructors
			public TagsSelectorContainer(TagSelector owner) : base(owner)
			{ }
			#endregion

			#region Properties
			public virtual Panel Panel
			{
				get
				{
					// Cached after the first lookup of the "repeaterPanel" ID.
					if (panel == null)
						panel = FindRequiredControl<Panel>("repeaterPanel");
					return panel;
				}
			}

			public virtual Repeater RepeaterControl
			{
				get
				{
					// Cached after the first lookup of the "repeater" ID; CreateChildControls and
					// UpdateSelectedId both read it.
					if (repeater == null)
						repeater = FindRequiredControl<Repeater>("repeater");
					return repeater;
				}
			}

			public ListControl List
			{
				get
				{
					// May return null when the template has no "list" control; CreateChildControls
					// checks for that.
					LoadOptionalControls();
					return list;
				}
			}

			protected bool OptionalControlsLoaded
			{
				get { return optionalControlsLoadedImpl; }
			}
			#endregion

			#region Methods
			protected virtual void LoadOptionalControls()
			{
				// The flag, not a null check, guards the lookup, so a missing list is searched for
				// only once.
				if (!optionalControlsLoadedImpl)
				{
					list = FindOptionalControl<ListControl>("list");
					optionalControlsLoadedImpl = true;
				}
			}
			#endregion
		}
		#endregion
	}
}
