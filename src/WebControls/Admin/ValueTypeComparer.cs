namespace Telerik.Cms.Engine.WebControls.Admin
{
    using System;
    using System.Collections.Generic;
    using Telerik.Cms.Engine;
    using Telerik.Cms.Engine.Configuration;
    using Telerik.Cms.Engine.Security;

    /// <summary>
    /// Represents a comparer implementation for <see cref="IMetaInfo"/> objects that uses the <see cref="IMetaInfo.ValueType"/> property for comparing.
    /// </summary>
    public class ValueTypeComparer : System.Collections.IComparer
    {
        #region Methods
        /// <summary>
        /// Compares two <see cref="IMetaInfo" /> objects and returns a value that reflects their relationship.
        /// </summary>
        /// <param name="x">The first <see cref="IMetaInfo" /> to compare.</param>
        /// <param name="y">The second <see cref="IMetaInfo" /> to compare.</param>
        /// <returns>
        /// Negative value (&lt; 0), if <paramref name="x"/> is considered less than <paramref name="y"/>; zero, if <paramref name="x"/> is considered equal to <paramref name="y"/>; positive, otherwise.
        /// </returns>
        public int Compare(object x, object y)
        {
            // Both arguments must be IMetaInfo, or the casts throw; the ordering is that of the
            // ValueType enum's underlying numeric values.
            return ((Enum)((IMetaInfo)x).ValueType).CompareTo(((IMetaInfo)y).ValueType);
        }
        #endregion
    }
}
