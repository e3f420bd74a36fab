/*
 * Stores the settings dictionary passed to InitSettings and returns that same reference from
 * GetSettings, so later changes to it show through; nothing is copied, checked or rendered.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Collections;

using Telerik.Cms.Web.UI;
using Telerik.Framework.Search;

namespace Telerik.Cms.Engine.WebControls
{
    public class ContentIndexSettings : CompositeControl, ISettingsControl
    {
        #region ISettingsControl Members

        public void InitSettings(IDictionary<string, string> indexSettings)
        {
            this.settings = indexSettings;
        }

        /// <summary>
        /// Returns null until InitSettings has been called.
        /// </summary>
        public IDictionary<string, string> GetSettings()
        {
            return this.settings;
        }

        #endregion
        private IDictionary<string, string> settings;
    }
}
