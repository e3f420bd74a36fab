/*
 * Satisfies the search view interface with an empty InitializeSettings, so the passed index
 * settings are ignored and no child controls are added.
 */
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

using Telerik.Framework.Search;

namespace Telerik.Cms.Engine.WebControls
{
    public class ContentIndexView : CompositeControl, ISearchViewControl
    {
        #region ISearchViewControl Members
        public void InitializeSettings(IDictionary<string, string> indexSettings)
        {
        }
        #endregion
    }
}
