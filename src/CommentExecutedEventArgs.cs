using System;

namespace Telerik.Cms.Engine
{
	/// <summary>
	/// Provides data about command execution for the Comment system
	/// </summary>
	public class CommentExecutedEventArgs : ExecutedEventArgs
	{
		#region constructors
		/// <summary>
		/// Initializes a new CommentExecutedEventArgs class.
		/// </summary>
		/// <param name="commandName">The command name which was executed.</param>
		/// <param name="commentID">The comment ID that was involved in the operation</param>
		/// <param name="parentID">The item ID (Content ID)</param>
		/// <param name="itemType">The content provider's type</param>
		/// <param name="data">The content item involved in the operation</param>
		public CommentExecutedEventArgs(string commandName, Guid commentID, Guid parentID, Type itemType, IComment data):base(commandName, parentID, itemType, data)
		{
			// The parent item id, type and data go to the base class; only the comment id is kept
			// here.
			this.commentID = commentID;
		}
		#endregion

		#region properties
		/// <summary>
		/// The comment involved in the command execution
		/// </summary>
		public Guid CommentID
		{
			get
			{
				return commentID;
			}
		}
		#endregion

		#region fields
		private Guid commentID;
		#endregion
	}
}
