// Stand-in for the host: Telerik.Utilities.Reflection.
using System.ComponentModel;

namespace Telerik.Utilities.Reflection
{
    /// <summary>Helpers for reading and writing property values through their descriptors.</summary>
    public static class ReflectionHelper
    {
        /// <summary>
        /// Turns a string written by the property's converter (ConvertToInvariantString) back into a
        /// value of the property's type; null stays null.
        /// </summary>
        public static object GetPropertyValueFromString(PropertyDescriptor property, string value)
        {
            if (value == null)
            {
                return null;
            }
            return property.Converter.ConvertFromInvariantString(value);
        }
    }
}
