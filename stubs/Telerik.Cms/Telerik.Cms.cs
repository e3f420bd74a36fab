// Stand-in for the host: the CMS pages and the controls on them (namespace Telerik.Cms).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Telerik.Cms
{
    /// <summary>A page of the site.</summary>
    public interface IPage
    {
        Guid ID { get; }
        /// <summary>The page's content as it is edited.</summary>
        object Staged { get; }
    }

    /// <summary>A page that can be published.</summary>
    public interface ICmsPage : IPage
    {
        void Publish();
    }

    /// <summary>The controls placed on a page.</summary>
    public interface IPageContent
    {
        IList Controls { get; }
    }

    /// <summary>A control placed on a page, with its saved properties.</summary>
    public interface ICmsWebControl
    {
        /// <summary>True for a user control (.ascx) rather than a server control.</summary>
        bool IsAscx { get; }
        /// <summary>Creates the control with its saved properties.</summary>
        object LoadControl();
    }

    /// <summary>The pages of the site and the controls on them, as the page store keeps them.</summary>
    public class CmsManager
    {
        /// <summary>The pages of the page store; each page's Staged content lists its stored controls.</summary>
        public IList GetPages()
        {
            ArrayList result = new ArrayList();
            foreach (Telerik.Cms.Web.StoredPage page in Telerik.Cms.Web.PageStore.GetPages())
                result.Add(new StoredCmsPage(page));
            return result;
        }

        /// <summary>Keeps the properties of the control as it is now in its page's staged content.</summary>
        public void SaveControl(ICmsWebControl control)
        {
            ((CmsWebControl)control).Save();
        }

        /// <summary>A stored page; Publish writes its staged controls to the store.</summary>
        private class StoredCmsPage : ICmsPage, IPageContent
        {
            private readonly Telerik.Cms.Web.StoredPage page;
            private readonly ArrayList controls = new ArrayList();

            public StoredCmsPage(Telerik.Cms.Web.StoredPage page)
            {
                this.page = page;
                foreach (Telerik.Cms.Web.StoredControl control in page.Controls)
                    controls.Add(new CmsWebControl(control));
            }

            public Guid ID
            {
                get { return page.ID; }
            }

            public object Staged
            {
                get { return this; }
            }

            public IList Controls
            {
                get { return controls; }
            }

            public void Publish()
            {
                foreach (CmsWebControl control in controls)
                    if (control.Changed)
                        Telerik.Cms.Web.PageStore.SaveControl(page.Path, control.Stored.ID, control.Stored.TypeName, control.Stored.Properties);
            }
        }

        /// <summary>A stored control: loaded as a new instance of its type with its stored properties.</summary>
        private class CmsWebControl : ICmsWebControl
        {
            private System.Web.UI.Control loaded;
            private Dictionary<string, string> baseline;

            public CmsWebControl(Telerik.Cms.Web.StoredControl stored)
            {
                this.Stored = stored;
            }

            public Telerik.Cms.Web.StoredControl Stored { get; private set; }
            public bool Changed { get; private set; }

            public bool IsAscx
            {
                get { return false; }
            }

            public object LoadControl()
            {
                loaded = (System.Web.UI.Control)Activator.CreateInstance(Telerik.Utilities.TypeResolutionService.ResolveType(Stored.TypeName, true));
                loaded.ID = Stored.ID;
                Telerik.Cms.Web.ControlProperties.Apply(loaded, Stored.Properties);
                baseline = Telerik.Cms.Web.ControlProperties.Read(loaded);
                return loaded;
            }

            public void Save()
            {
                foreach (KeyValuePair<string, string> pair in Telerik.Cms.Web.ControlProperties.Changed(baseline, Telerik.Cms.Web.ControlProperties.Read(loaded)))
                    Stored.Properties[pair.Key] = pair.Value;
                Changed = true;
            }
        }
    }
}
