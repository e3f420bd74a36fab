using System;
using System.ComponentModel;
using System.Web.UI.WebControls;

namespace Telerik.Cms.Engine.WebControls.Categories
{
    /// <summary>
    /// Manages the categories of a provider in the older control panel: adds, renames, moves and
    /// deletes them, and opens the items of a category through <see cref="CategoryFilter"/>.
    /// </summary>
    public class CategoriesManagement : CompositeControl
    {
        private static readonly object EventCategoryFilterKey = new object();
        private string providerName;
        private Guid[] parentIDs;

        public string ProviderName
        {
            get { return this.providerName; }
            set { this.providerName = value; }
        }

        public Guid[] ParentIDs
        {
            get { return this.parentIDs; }
            set { this.parentIDs = value; }
        }

        [Category("Action")]
        public event EventHandler<StringFilterEventArgs> CategoryFilter
        {
            add { this.Events.AddHandler(EventCategoryFilterKey, value); }
            remove { this.Events.RemoveHandler(EventCategoryFilterKey, value); }
        }

        protected void OnCategoryFilter(StringFilterEventArgs e)
        {
            EventHandler<StringFilterEventArgs> handler = (EventHandler<StringFilterEventArgs>)this.Events[EventCategoryFilterKey];
            if (handler != null)
                handler(this, e);
        }
    }
}
