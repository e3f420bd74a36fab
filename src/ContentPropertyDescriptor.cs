using System;
using System.ComponentModel;

using Telerik.Cms;
using Telerik.Cms.Engine;
using Telerik.Framework;

namespace Telerik.Cms.Engine
{
    /// <summary>
    /// Implements a property descriptor for a content meta-data.
    /// </summary>
    public class ContentPropertyDescriptor : PropertyDescriptor
    {
        #region ContentPropertyDescriptor

        private IMetaInfo info;

        /// <summary>
        /// The property name is the field's key, so GetValue and SetValue look up metadata by that
        /// key; info must not be null.
        /// </summary>
        public ContentPropertyDescriptor(IMetaInfo info) : base(info.Key, null)
        {

            this.info = info;

        }
        #endregion ContentPropertyDescriptor

        #region Properties

        public override Type ComponentType
        {
            // Binding tools only apply this descriptor to objects that implement IContent.
            get { return typeof(IContent); }
        }

        public override bool IsReadOnly
        {
            // Every metadata field is reported as editable whatever its kind.
            get { return false; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns the value of the property associated with the specified component.
        /// </summary>
        /// <param name="component">The component whose property value should be returned.</param>
        /// <returns>The value of the property associated with the specified component.</returns>
        public override object GetValue(object component)
        {
            // The component must implement IContent, otherwise the cast throws
            // InvalidCastException.
            return ((IContent)component).GetMetaData(Name);
        }
        /// <summary>
        /// Sets the value of the property associated with the specified component.
        /// </summary>
        /// <param name="component">The component whose property value should be set.</param>
        /// <param name="value">The value to set the associated property to.</param>
        public override void SetValue(object component, object value)
        {
            ((IContent)component).SetMetaData(Name, value);
        }
        /// <summary>
        /// Determines whether a component's property can be reset to its default value.
        /// </summary>
        /// <param name="component">The component whose property value is to be tested.</param>
        public override bool CanResetValue(object component)
        {
            // No default value is defined for a metadata field, so reset is never offered and
            // ResetValue does nothing.
            return false;
        }
        /// <summary>
        /// Gets the type of the property.
        /// </summary>
        public override Type PropertyType
        {
            get
            {
                switch (info.ValueType)
                {
                    // Short and long text both map to string; the length split is not exposed as a
                    // separate type.
                    case MetaValueTypes.ShortText: return typeof(string);
                    case MetaValueTypes.LongText: return typeof(string);
                    case MetaValueTypes.DateTime: return typeof(DateTime);
                    case MetaValueTypes.Integer: return typeof(int);
                    case MetaValueTypes.FloatingPoint: return typeof(double);
                    case MetaValueTypes.Binary: return typeof(byte[]);
                    // Kinds not listed here report object, so binding tools get no type-specific
                    // editor or conversion for them.
                    default: return typeof(object);
                }
            }
        }
        #region Reset/Should Serialize routines

        /// <summary>
        /// Resets the value of the property to its default upon a component.
        /// </summary>
        /// <param name="component">The component whose value is to be reset.</param>
        public override void ResetValue(object component)
        {
        }
        /// <summary>
        /// Determines whether the value of a component's property should be
        /// stored in persistence in XML, Resource or otherwise.
        /// </summary>
        /// <param name="component">The component whose property is to be examined.</param>
        public override bool ShouldSerializeValue(object component)
        {
            // Returning false keeps designers from persisting metadata values as part of the
            // component's serialized state.
            return false;
        }
        #endregion
        #endregion Methods
    }
}
