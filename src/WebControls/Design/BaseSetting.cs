/*
 * Base for designer setting controls. It holds a target id, a title and a BaseSettingValue, and
 * subclasses override ApplySettings and GetDefaultValue. It renders no wrapper tag of its own.
 * OnChanged notifies Changed subscribers first and then bubbles the same args up the control tree,
 * so a parent can react through OnBubbleEvent.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Engine.Design;

namespace Telerik.Cms.Engine.WebControls.Design
{
    public class BaseSetting : CompositeControl
    {
        public delegate void ChangedEventHandler( object sender, BaseSettingEventArgs args );
        private ChangedEventHandler m_Changed;

        private string targetId;
        public virtual string TargetID
        {
            get { return targetId; }
            set { targetId = value; }
        }

        private string settingTitle;
        public virtual string SettingTitle
        {
            get { return settingTitle; }
            set { settingTitle = value; }
        }

        private BaseSettingValue value;
        public virtual BaseSettingValue Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public event ChangedEventHandler Changed
        {
            add { m_Changed += value; }
            remove { m_Changed -= value; }
        }

        /// <summary>
        /// The empty begin and end tag overrides suppress the wrapper element CompositeControl
        /// would emit, so only child content renders.
        /// </summary>
        public override void RenderBeginTag( HtmlTextWriter writer )
        {
        }

        public override void RenderEndTag( HtmlTextWriter writer )
        {
        }

        protected override void CreateChildControls()
        {
            this.Controls.Clear();
        }

        internal void SetDirty()
        {
            // Marks every view state entry dirty, so all entries are saved even if they have not
            // changed since tracking began.
            this.ViewState.SetDirty( true );
        }

        public virtual void ApplySettings( Control ctrl )
        {
        }

        public virtual BaseSettingValue GetDefaultValue()
        {
            return new BaseSettingValue();
        }

        protected virtual void OnChanged( BaseSettingEventArgs args )
        {
            // The check covers the case where no handler is attached; the bubble event is raised
            // either way.
            if ( m_Changed != null )
                m_Changed( this, args );

            this.RaiseBubbleEvent( this, args );
        }
    }
}
