/*
 * Places CommentsList in the designer toolbox under a localized display name and description.
 */
using System.Drawing.Design;
using Telerik.Cms.Engine.Resources;

namespace Telerik.Cms.Engine.WebControls
{
    internal class CommentsListToolbox: ToolboxItem
    {
		#region .ctor
    	public CommentsListToolbox() : base( typeof (CommentsList))
    	{
    		DisplayName = Messages.CommentsList_DisplayName;
    		Description = Messages.CommentsList_Description;
    	}
        #endregion
    }
}
