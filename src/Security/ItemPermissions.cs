using System;
using Telerik.Security.Permissions;

namespace Telerik.Cms.Engine.Security
{
    /// <summary>
    /// Defines individual item as a secured object
    /// </summary>
    public class ItemPermissions : SecuredBase
    {
        #region Properties

        private Guid itemId;

        /// <summary>
        /// Overrides the base ID property
        /// </summary>
        public override Guid ID
        {
            // Each instance secures exactly one item: the ID the base class sees is the item id
            // passed in at construction, and it never changes.
            get { return this.itemId; }
        }
     
        #endregion

        #region Functionality

        /// <summary>
	    /// Initializes a new instance of the <see cref="T:ItemPermissions"/> class.
	    /// </summary>
        /// <param name="itemId">The item id.</param>
        public ItemPermissions(Guid itemId)
        {
            this.itemId = itemId;
        }

        #endregion
    }
}
