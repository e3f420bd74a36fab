using System;
using Telerik.Security.Permissions;

namespace Telerik.Cms.Engine.Security
{
    /// <summary>
    /// Defines individual item object security
    /// </summary>
    public class ItemPermission : ApplicationPermission
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemPermission"/> class.
        /// </summary>
        /// <param name="itemId">The current item</param>
        public ItemPermission(Guid itemId)
            : this(itemId, 0)
        {
        }
    
        /// <summary>
        /// Initializes a new instance of the <see cref="Telerik.Cms.Engine.Security.ItemPermission"/> class.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <param name="requiredRights">The required rights.</param>
        public ItemPermission(Guid itemId, int requiredRights)
            : base(new ItemPermissions(itemId), requiredRights)
        {
        }
        #endregion  
    }
}
