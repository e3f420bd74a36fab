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

    /// <summary>The pages of the site and the controls on them.</summary>
    public class CmsManager
    {
        /// <summary>
        /// The pages made with the page editor. The stand-in site has none (its pages are files),
        /// so the list is empty.
        /// </summary>
        public IList GetPages()
        {
            return new ArrayList();
        }

        /// <summary>Saves the properties of the control as it is now.</summary>
        public void SaveControl(ICmsWebControl control)
        {
            throw new NotSupportedException("The pages of the site come with the page editing stand-in.");
        }
    }
}
