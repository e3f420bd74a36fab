/*
 * Holds one designer setting value, meaning which control it targets, its setting id and
 * collection, and a type name, and it finds the targeted control inside a container. The type name
 * is filled in from the instance's runtime type on first read, so a subclass reports its own type
 * unless one has been assigned.
 */
using System;
using System.Web.UI;
using Telerik.Cms.Web.UI;

namespace Telerik.Cms.Engine.Design
{
    public class BaseSettingValue
    {
        private string targetControlId;
        public string TargetControlId
        {
            get { return targetControlId; }
            set { targetControlId = value; }
        }

        private string settingId;
        public string SettingId
        {
            get { return settingId; }
            set { settingId = value; }
        }
        private SettingCollections settingCollection;
        public SettingCollections SettingCollection
        {
            get { return settingCollection; }
            set { settingCollection = value; }
        }

        private string settingTypeName;
        public string SettingTypeName
        {
            get
            {
                // An empty string counts as unset too, so after assigning "" the next read returns
                // the runtime type's full name, for example that of a subclass.
                if ( String.IsNullOrEmpty( settingTypeName ) )
                    settingTypeName = this.GetType().ToString();
                return settingTypeName;
            }
            set { settingTypeName = value; }
        }

        public T FindControl<T>( Control container )
        {
            GenericContainer genericContainer = container as GenericContainer;

            object control = null;
            // A generic container is searched through GetControl with false as its second
            // argument; any other container falls back to the standard ASP.NET FindControl by id.
            if ( genericContainer != null )
                control = genericContainer.GetControl<T>( this.TargetControlId, false );
            else
                control = container.FindControl( this.TargetControlId );

            // This is a direct cast, so if a control of another type is found, it throws
            // InvalidCastException.
            return ( T )control;
        }
    }
}
