using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;

using Telerik.Cms;
using Telerik.Cms.Engine;
using Telerik.Cms.Engine.Resources;

namespace Telerik.Cms.Engine.WebControls.Design.Selectors
{
    /// <summary>
    /// A control that can be setup to select the blog or the library of a certain content type.
    /// </summary>
    [Obsolete("Use BlogSelector or LibrariesSelector instead.")]
    public class ParentSelector : Telerik.Cms.Web.UI.BaseGuidSelector, IPostBackDataHandler
    {
        /// <summary>
        /// Manages <see cref="ParentSelector"/>'s "Changed" event 
        /// by firing <see cref="OnChanged"/> method
        /// </summary>        
        /// <remarks>
        /// "Changed" event is raised in <see cref="RaisePostDataChangedEvent"/> method
        /// </remarks>
        public event ChangedEventHandler Changed;

        public event EventHandler<RepeaterItemEventArgs> ItemDataBound;

        /// <summary>
        /// Path to the template for the control.
        /// Must be visiable from the current <see cref="WebPage"/>
        /// </summary>
        /// <example>TemplatePath = "Telerik.Cms.Engine.Resources.ControlTemplates.Selectors.ParentSelectorTemplate.ascx";</example>
        /// <value>Resource path to ascx ParentSelector template.</value>
        public override string TemplatePath
        {
            get
            {
                // The default application path is used whenever no path has been stored in
                // ViewState.
                object templatePath = this.ViewState["TemplatePath"];
                if (templatePath == null)
                {
                    return "~/Sitefinity/Admin/ControlTemplates/Selectors/ParentSelectorTemplate.ascx";
                }
                else
                {
                    return (string)templatePath;
                }
            }
            set
            {
                this.ViewState["TemplatePath"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the field that will be used as value to set checkbox's ID.
        /// </summary>
        /// <value>The data key.</value>
        public string DataKey
        {
            get { return this.dataKey; }
            set { this.dataKey = value; }
        }

        #region Protected methods

        /// <summary>
        /// The manager must be created before base.CreateChildControls, which builds the template
        /// and repeater that use it. TypeName must resolve to a type with a public constructor
        /// taking one string, which receives ProviderName. Otherwise type or cI is null and this
        /// throws.
        /// </summary>
        protected override void CreateChildControls()
        {
            Type type = Telerik.Utilities.TypeResolutionService.ResolveType(this.TypeName);
            ConstructorInfo cI = type.GetConstructor(new Type[] { typeof(string) });
            this.Manager = cI.Invoke(new object[] { this.ProviderName });
            
            base.CreateChildControls();

            // Hooked after base creation because the repeater exists only once the template has
            // been instantiated.
            this.Container.RepeaterControl.ItemDataBound += 
                new RepeaterItemEventHandler(RepeaterControl_ItemDataBound);
        }

        /// <summary>
        /// A null data item maps to Guid.Empty. A value that is not a Guid throws a
        /// FormatException.
        /// </summary>
        protected override Guid GetItemId(Object item)
        {
            if (item != null)
                return new Guid(DataBinder.Eval(item, DataKey).ToString());

            return Guid.Empty;
        }

        /// <summary>
        /// Raises <see cref="OnPreRender"/> event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            // Register for postback
            this.Page.RegisterRequiresPostBack(this);

            // Call base OnPreRender method
            base.OnPreRender(e);
        }

        /// <summary>
        /// Invokes every delegate invocation list enlisted to this event.  
        /// Call this method overriding it to inherit basic behavior.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If overriden method doesn't call base.OnChanged()
        /// on it's beginning the "Changed" event will not be raised
        /// </para>
        /// </remarks>
        protected virtual void OnChanged(EventArgs e)
        {
            if (this.Changed != null)
                this.Changed(this, e);        
        }

        protected virtual void OnItemDataBound(RepeaterItemEventArgs e)
        {
            if (this.ItemDataBound != null)
                this.ItemDataBound(this, e);
        }

        #endregion

        #region IPostBackDataHandler Members

        /// <summary>
        /// Processes postback data for an ASP.NET server control
        /// </summary>
        /// <param name="postDataKey">The key identifier for the control </param>
        /// <param name="postCollection">The collection of all incoming name values</param>
        /// <returns>
        /// Returns true if the property value has to be updated; otherwise false.
        /// </returns>
        public bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            List<Guid> selected = new List<Guid>();

            base.selectedIds.Clear();

            this.Container.RepeaterControl.DataBind();
            if (this.Container.RepeaterControl != null)
            {
                foreach (RepeaterItem item in this.Container.RepeaterControl.Items)
                {
                    // Header, footer and separator items carry no checkbox, so they are skipped.
                    if (item.ItemType == ListItemType.Item ||
                        item.ItemType == ListItemType.AlternatingItem)
                    {
                        CheckBox selectedChk = (CheckBox)item.FindControl("selectedCheckbox");
                        if (selectedChk == null)
                            throw new Exception(String.Format(Messages.CannotFindControl, "selectedCheckbox", "repeater ItemTemplate"));

                        if (selectedChk.Attributes["ParentID"] != null)
                        {
                            Guid itemId = new Guid(selectedChk.Attributes["ParentID"]);

                            if (selectedChk.Checked)
                                selected.Add(itemId);
                        }
                    }
                }
            }

            // Reports a change whenever nothing is checked. As a result, an empty selection raises
            // Changed on every postback.
            if (selected == null || selected.Count == 0)
                return true;

            // Returns true when the checked set and the stored ids differ in either direction.
            // Identical sets, in any order, return false.
            foreach (Guid id in selected)
            {
                if (!base.selectedIds.Contains(id))
                    return true;
            }

            foreach (Guid id in base.selectedIds)
            {
                if(!selected.Contains(id))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Notifies the server control that caused the postback that
        /// it should signal the change defined by the <see cref="IPostBackDataHandler"/> Postback 
        /// data handling interface. 
        /// </summary>
        public void RaisePostDataChangedEvent()
        {
            // Fire Changed event
            OnChanged(EventArgs.Empty);
        }

        #endregion

        #region Private members

        /// <summary>
        /// Each item's checkbox gets its own id in the ParentID attribute, so LoadPostData can read
        /// it back after postback. The box is pre-checked when that id is in Value. The event is
        /// forwarded for every item type, not only data items.
        /// </summary>
        private void RepeaterControl_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item ||
                e.Item.ItemType == ListItemType.AlternatingItem)
            {
                CheckBox selectedChk = (CheckBox)e.Item.FindControl("selectedCheckbox");
                if (selectedChk == null)
                    throw new Exception(String.Format(Messages.CannotFindControl, "selectedCheckbox", "repeater ItemTemplate"));
                Guid id = GetItemId(e.Item.DataItem);
                selectedChk.Attributes.Add("ParentID", id.ToString());
                this.selectedIds = new List<Guid>(this.Value);
                selectedChk.Checked = this.selectedIds.Contains(id);
            }
            this.OnItemDataBound(e);
        }

        private List<Guid> selectedIds;
        private string dataKey;

        #endregion
    }
}
