/*
 * Event data carrying the BaseSettingValue passed to the constructor. It has no setter, so
 * handlers see exactly the value the raiser supplied.
 */
using System;
using Telerik.Cms.Engine.Design;

namespace Telerik.Cms.Engine.WebControls.Design
{
    public class BaseSettingEventArgs : EventArgs
    {
        private BaseSettingValue baseSettingValue;
        public BaseSettingValue BaseSettingValue
        {
            get
            {
                return this.baseSettingValue;
            }
        }

        public BaseSettingEventArgs( BaseSettingValue baseSettingValue )
        {
            this.baseSettingValue = baseSettingValue;
        }
    }
}
