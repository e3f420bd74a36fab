/*
 * Turns one content item into a plain object for a grid: its ID, dates, comment count, resolved
 * URLs, MIME type, a status label, lock and ownership flags, and the requested meta field values
 * as strings. The constructor does all the work once. It uses a ContentManager for the item's
 * provider to read the current staged state and the meta key definitions. The properties then only
 * carry the results. ContentService builds one of these for each listed item and passes in the
 * meta field names the client asked for.
 */
using System;
using System.Collections.Generic;
using Telerik.Cms.Engine;
using Telerik.Security;
using Telerik.Web;
using Telerik.Workflow;

namespace Telerik.Cms.Engine
{
    public class SimpleContentItem
    {
        public SimpleContentItem(IContent content, string[] requiredMetaFields)
        {
            // The manager is bound to the item's own provider, so the state lookup and MetaKeys
            // come from the same store as the item.
            ContentManager manager = new ContentManager(content.ProviderName);
            id = content.ID;
            comments = content.Comments.Count;
            dateCreated = content.DateCreated;
            dateModified = content.DateModified;
            // The thumbnail URL is resolved only when the item has at least one thumbnail;
            // otherwise it is an empty string.
            thumbnailUrl = content.Thumbnails.Count > 0 ? UrlPath.ResolveAbsoluteUrl(content.ThumbnailUrl) : string.Empty;
            absoluteUrl = UrlPath.ResolveAbsoluteUrl(content.UrlWithExtension);
            mimeType = content.MimeType;

            // A null state means nothing is staged. The status then falls back to the item's own
            // Status name, owner and modifier stay null, and all three flags stay false.
            StagedContent currState = manager.GetCurrentState(content.ID, true, true);
            if (currState != null)
            {
                this.owner = currState.Owner;
                // Ownership uses an ordinal, case-sensitive comparison, unlike the
                // case-insensitive modifier check in GetIsDisabled.
                this.isOwner = currState.Owner == SecurityManager.GetCurrentUserName();
                this.isLocked = currState.Locked;
                this.modifier = currState.Modifier;
                this.isDisabled = GetIsDisabled(currState);
                // A lock takes precedence over any workflow: the status becomes the LockedBy
                // message with the modifier's name filled in.
                if (this.isLocked)
                    status = String.Format(Resources.Messages.LockedBy, currState.Modifier);
                else
                {
                    // When workflow is on, a running workflow instance's approval status wins.
                    // With no instance, Draft and Published map to localized messages and any
                    // other status shows its enum name. When workflow is off, an unlocked item
                    // always shows Published.
                    if (manager.Provider.AllowWorkflow)
                    {
                        WorkflowInstance instance = WorkflowRuntime.Instance.GetWorkflow(currState.WorkflowInstanceId);
                        if (instance != null)
                        {
                            ContentWorkflow workflow = (ContentWorkflow)instance.Activity;
                            status = workflow.ApprovalStatus.ToString();
                        }
                        else
                        {
                            switch (currState.Status)
                            {
                                case ContentStatus.Draft:
                                    status = Resources.Messages.Draft;
                                    break;
                                case ContentStatus.Published:
                                    status = Resources.Messages.Published;
                                    break;
                                default:
                                    status = currState.Status.ToString();
                                    break;
                            }
                        }
                    }
                    else
                        status = Resources.Messages.Published;
                }
            }
            else
                status = content.Status.ToString();
            metaFields = new Dictionary<string, string>();

            // A requested name is kept only if it is a known meta key, its type isn't Binary, and
            // its data is non-null. Unknown names are skipped quietly. A name that appears twice
            // makes Dictionary.Add throw.
            for (int i = 0; i < requiredMetaFields.Length; i++)
            {
                if (manager.MetaKeys.ContainsKey(requiredMetaFields[i]) && manager.MetaKeys[requiredMetaFields[i]].ValueType != MetaValueTypes.Binary)
                {
                    //Get the data
                    object data = content.GetMetaData(requiredMetaFields[i]);

                    //Check the data - we need special treatment for the DateTimes
                    if (data != null && manager.MetaKeys[requiredMetaFields[i]].ValueType == MetaValueTypes.DateTime)
                    {
                        // This uses a 12-hour clock with an AM/PM designator from the current
                        // culture, so a value at 14:07 shows as 02:07 PM.
                        DateTime dt = (DateTime)data;
                        metaFields.Add(requiredMetaFields[i], dt.ToString("dd MMM yyyy, hh:mm tt"));
                    }
                    else if (data != null)
                        metaFields.Add(requiredMetaFields[i], data.ToString());
                }
            }
        }

        /// <summary>
        /// Gets whether it Is Disabled.
        /// </summary>
        /// <returns></returns>
        private bool GetIsDisabled(IContent currState)
        {
            // The result is true only for a StagedContent that is locked, whose modifier differs
            // from the current user (ignoring case), while that user is not unrestricted. A null
            // state gives false.
            bool isDisabled = false;
            if (currState != null && currState is StagedContent)
                isDisabled = ((StagedContent)currState).Locked && !SecurityManager.GetCurrentUserName().Equals(((StagedContent)currState).Modifier, StringComparison.OrdinalIgnoreCase) && !SecurityManager.IsCurrentUserUnrestricted();
            return isDisabled;
        }

        #region Properties
        
        private Guid id;
        public Guid ID
        {
            get { return id; }
            set { id = value; }
        }
        
        /// <summary>
        /// Keys are the requested meta field names; values are their formatted strings.
        /// </summary>
        private Dictionary<string, string> metaFields;
        public Dictionary<string, string> MetaFields
        {
            get { return metaFields; }
            set { metaFields = value; }
        }

        /// <summary>
        /// A display label, taken from the lock message, the workflow approval status, a localized
        /// message, or an enum name.
        /// </summary>
        private string status;
        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        private int comments;
        public int Comments
        {
            get { return this.comments; }
            set { this.comments = value; }
        }

        /// <summary>
        /// Stays false when the item has no staged state.
        /// </summary>
        private bool isLocked = false;
        public bool IsLocked
        {
            get { return this.isLocked; }
            set { this.isLocked = value; }
        }

        private string modifier;
        public string Modifier
        {
            get { return this.modifier; }
            set { this.modifier = value; }
        }

        private bool isDisabled;
        /// <summary>
        /// Gets a value that indicates whether the item is disabled. This is true if the item is being edited by a different user and the current user is not Administrator.
        /// </summary>
        public bool IsDisabled
        {
            get { return this.isDisabled; }
            set { this.isDisabled = value; }
        }

        private bool isOwner;
        public bool IsOwner
        {
            get { return this.isOwner; }
            set { this.isOwner = value; }
        }

        private DateTime dateCreated;
        public DateTime DateCreated
        {
            get { return dateCreated; }
            set { dateCreated = value; }
        }

        private DateTime dateModified;
        public DateTime DateModified
        {
            get { return dateModified; }
            set { dateModified = value; }
        }

        /// <summary>
        /// Resolved to an absolute URL from the item's UrlWithExtension.
        /// </summary>
        private string absoluteUrl;
        public string AbsoluteUrl
        {
            get { return absoluteUrl; }
            set { absoluteUrl = value; }
        }

        private string thumbnailUrl;
        public string ThumbnailUrl
        {
            get { return this.thumbnailUrl; }
            set { this.thumbnailUrl = value; }
        }

        /// <summary>
        /// Copied from the staged state; null when the item has no staged state.
        /// </summary>
        private string owner;
        public string Owner
        {
            get { return this.owner; }
            set { this.owner = value; }
        }

        private string mimeType;
        public string MimeType
        {
            get { return this.mimeType; }
            set { this.mimeType = value; }
        }
        #endregion
    }
}
