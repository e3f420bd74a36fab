using System;
using System.Globalization;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Configuration;
using System.Web.UI;
using Telerik.Cms.Engine.Configuration;
using Telerik.Cms.Engine.Security;
using Telerik.Cms.Engine.ContentViewFiltering;
using Telerik.Cms.Web;
using Telerik.Framework.Utilities.HealthMonitoring;
using Telerik.Localization;
using Telerik.Security;
using Telerik.Security.Permissions;
using Telerik.Versioning;
using Telerik.Workflow;
using Telerik.Web;
using Telerik.Personalization;
using Telerik.Cms.Engine.Streaming;
using Telerik.Cms.Engine.WebControls.Categories;

namespace Telerik.Cms.Engine
{
    /// <summary>
    /// ContentManager represents the centre of the static data management in Telerik CMS. Applications needing to add,
    /// modify or delete static content should use the ContentManager instance.
    /// </summary>
    public class ContentManager : ManagerBase<ContentProviderBase>
    {
        /// <summary>
        /// Constant names used as keys for content-related values; only their text is defined here.
        /// </summary>
        public const string NolicsStreamingProviderName = "Nolics";
        public const string ContentItemKey = "CntItem";
        public const string ContentProviderKey = "CntProv";
        public const string TagKey = "CntTagID";
        public const string CategoryKey = "CntCatID";
        public const string PageKey = "CntPageID";
        public const string TagPageKey = "CntTagPageID";
        public const string CategoryPageKey = "CntCatPageKey";

        #region Member
        /// <summary>
        /// Holds the result of the most recent count call on this instance, so SelectCount is only
        /// meaningful after one of the count methods has run.
        /// </summary>
        private int selectCount = 0;
        /// <summary>
        /// Set from the size of the list returned by the most recent GetComments call; the
        /// SelectCommentsCount overloads return it unchanged.
        /// </summary>
        private int commentsCount = 0; //Used When Creating GetComments
        /// <summary>
        /// When set, the parameterless and paged GetContent overloads and the count methods parse
        /// it through GetFilter and apply it as extra conditions.
        /// </summary>
        private string filterExpression = default(string); //Used when creating the UI for selecting content(thumbs or src select mode)
        /// <summary>
        /// Used by the GetComments overloads whenever the caller passes an empty sort expression.
        /// </summary>
        private string commentsSortExpression = default(string); //Used when creating the UI for selecting comments
        
        #endregion

        /// <summary>
        /// Intitializes a new instance of the ContentManager class using the provider
        /// spacified in the configuration file or, if not specified, using the system
        /// default provider
        /// </summary>
        public ContentManager() : this(string.Empty)
        {}

        /// <summary>
        /// Filled lazily by the Providers property and shared by every ContentManager instance in
        /// the application domain.
        /// </summary>
        static IDictionary<string, ContentProviderBase> providers;
        private string _personalizedProviderName = string.Empty;
        /// <summary>
        /// Built once under syncRoot by the SecurityRoots property; afterwards it is read without
        /// locking.
        /// </summary>
        static Dictionary<string, ISecured> securityRoots;
        static object syncRoot = new object();

        /// <summary>
        /// Intitializes a new instance of the ContentManager class using the provider
        /// spacified by the providerName parameter
        /// </summary>
        /// <param name="providerName">The name of the provider</param>
        public ContentManager(string providerName)
            : base(providerName)
        {
            // With no explicit provider, the module's personalized "defaultProvider" value is
            // stored, and the DefaultProvider override returns it ahead of the configured default.
            if (string.IsNullOrEmpty(providerName))
            {
                //select personalized provider (if such exists)
                _personalizedProviderName = PersonalizationManager.DefaultInstance.GetModuleValue<string>("defaultProvider", "generic_content");
            }
        }

        /// <summary>
        /// Gets a default Content Providers in the Telerik Cms.Engine Manager
        /// </summary>
        public static string DefaultProviderName
        {
            // Returns an empty string rather than throwing when the configuration handler is
            // absent, so callers must be ready for an empty name.
            get
            {
                if (ConfigHelper.Handler != null)
                    return ConfigHelper.Handler.DefaultProvider;
                return string.Empty;
            }
        }

        /// <summary>
        /// Reflects only the most recent count operation on this instance; it is not recalculated
        /// on read.
        /// </summary>
        public int SelectCount
        {
            get
            {
                return selectCount;
            }
        }

        #region Filter, Sort, Page & Pass-through Properties

        public string FilterExpression
        {
            get
            {
                return this.filterExpression;
            }
            set
            {
                this.filterExpression = value;
            }
        }
        public string CommentsSortExpression
        {
            get
            {
                return commentsSortExpression;
            }
            set
            {
                commentsSortExpression = value;
            }
        }

        private string contentSortExpression;
        /// <summary>
        /// If this expression is not set to empty default implementation will sort the results coming from the underlying provider implementation.
        /// </summary>
        public string ContentSortExpression
        {
            get
            {
                return contentSortExpression;
            }
            set
            {
                contentSortExpression = value;
            }
        }

        public IDictionary<string, IMetaInfo> MetaKeys
        {
            get
            {
                return Provider.MetaKeys;
            }
        }

        public GlobalPermissions Permissions
        {
            get
            {
                return Provider.Permissions;
            }
        }

        #endregion

        /// <summary>
        /// Looks the id up as a content item when the provider name is known; any other provider
        /// name is treated as a page id and resolved through the language URL service or the site
        /// map.
        /// </summary>
        public static string ResolveItemUrl(string provider, Guid id, bool resolveAsAbsoluteUrl)
        {
            if (Providers.ContainsKey(provider))
            {
                IContent content = Providers[provider].GetContent(id);
                if (content != null)
                    return UrlPath.ResolveUrl(content.UrlWithExtension, resolveAsAbsoluteUrl);
            }
            else
            {
                SiteMapNode node = null;
                // A registered language service takes priority over the site map provider, so
                // localized page URLs are used when such a service exists.
                IUrlService service = UrlServices.GetLanguageService();
                if (service != null)
                {
		    ICmsUrlContext ctx = service.GetUrlContext(id);
		    if (ctx != null)
			node = ctx.GetSiteMapNode(); 
                }
                else
                    node = SiteMap.Provider.FindSiteMapNodeFromKey(id.ToString());
                if (node != null)
                    return UrlPath.ResolveUrl(node.Url, resolveAsAbsoluteUrl);
            }
            // Returns a readable marker string instead of null when nothing matches, so callers
            // that render the result directly still show text; callers cannot tell a real URL from
            // this by type.
            return "Item not found: [" + provider + "]" + id;
        }
        
        /// <summary>
        /// Get all available content providers
        /// </summary>
        public static IDictionary<string, ContentProviderBase> Providers
        {
            // The first call creates a throwaway ContentManager just to read the configured
            // providers; later calls reuse the cached dictionary.
            get
            {
                if (providers == null)
                    providers = new ContentManager().GetProviders();
                return providers;
            }
        }

        public static Dictionary<string, ISecured> SecurityRoots
        {
            get
            {
                // Double-checked locking: the outer test avoids taking the lock on every read, and
                // the inner test stops two threads that both saw null from building the dictionary
                // twice.
                if (securityRoots == null)
                    lock(syncRoot)
                        if (securityRoots == null)
                        {
                            // Capacity is the total provider count, although hidden providers are
                            // skipped below and never added.
                            Dictionary<string, ISecured> roots = new Dictionary<string, ISecured>(Providers.Count);
                            foreach (ContentProviderBase provider in Providers.Values)
                                if (provider.Visible) //Hidden provider doesn't appear in administration
                                    roots.Add(provider.Name, provider.Permissions);
                            Thread.MemoryBarrier();
                            securityRoots = roots;
                        }
                return securityRoots;
            }
        }

        public LocalizationManager Localization
        {
            get
            {
                return this.Provider.Localization;
            }
        }

        internal VersionManager Version
        {
            get
            {
                return this.Provider.Version;
            }
        }

        public virtual IDictionary<string, IMetaInfo> GetMetaKeys(IContent content)
        {
            return Provider.GetMetaKeys(content);
        }

        /// <summary>
        /// Sets a variable value for the specified content item.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetVariable(Variables name, string value)
        {
            Provider.SetVariable(name.ToString(), value);
        }

        /// <summary>
        /// Sets a variable value for the specified content item.
        /// </summary>
        /// <param name="name">The variable name</param>
        /// <param name="value">The value</param>
        /// <param name="global">Sets the variable globally( disregarding the CurrentCulture )</param>
        public void SetVariable(Variables name, string value, bool global)
        {
            Provider.SetVariable(name.ToString(), value, global);
        }

        /// <summary>
        /// Gets a variable value for the specified content item.
        /// </summary>
        /// <param name="name">The variable name</param>
        public string GetVariable(Variables name)
        {
            return Provider.GetVariable(name.ToString());
        }

        /// <summary>
        /// Gets a variable value for the specified content item.
        /// </summary>
        /// <param name="name">The variable name</param>
        /// <param name="global">Gets the variable globally( disregarding the CurrentCulture )</param>
        public string GetVariable(Variables name, bool global)
        {
            return Provider.GetVariable(name.ToString(), global);
        }

        /// <summary>
        /// Gets a Permission instance representing the available permissions for usage throughout this manager's context.
        /// </summary>
        public GlobalPermission GetPermission()
        {
            return new GlobalPermission(Permissions);
        }

        /// <summary>
        /// Gets a Permission instance representing the available permissions for usage throughout this manager's context.
        /// </summary>
        /// <param name="requestRights">A numeric representation of the requested/denied permissions </param>
        public GlobalPermission GetPermission(int requestRights)
        {

            return new GlobalPermission(Permissions, requestRights);
        }

        /// <summary>
        /// Gets a Permission instance representing the aggregated permissions for usage throughout this manager's context.
        /// </summary>
        /// <param name="contentOwnerId">The unique identifier of the IContent item which is participating in security relation.</param>
        public GlobalPermission GetPermission(Guid contentOwnerId)
        {
            // Uses only the staged version in the current culture; if none exists the permission
            // is built with a null content owner.
            IContent currentState = GetCurrentState(contentOwnerId);
            return GetPermission(currentState);
        }

        /// <summary>
        /// Gets a Permission instance representing the aggregated permissions for usage throughout this manager's context.
        /// </summary>
        /// <param name="contentOwnerId">The unique identifier of the IContent item which is participating in security relation.</param>
        /// <param name="requestRights">A numeric representation of the requested/denied permissions </param>
        public GlobalPermission GetPermission(Guid contentOwnerId, int requestRights)
        {
            // Falls back to the stored content item when there is no staged version, unlike the
            // overload without requestRights.
            IContent currentState = GetCurrentState(contentOwnerId);
            if (null == currentState)
                currentState = GetContent(contentOwnerId);
            return GetPermission(currentState, requestRights);
        }

        /// <summary>
        /// Gets a Permission instance representing the aggregated permissions for usage throughout this manager's context.
        /// </summary>
        /// <param name="contentOwner">The IContent item</param>
        public GlobalPermission GetPermission(IContent contentOwner)
        {
            return new GlobalPermission(Permissions, contentOwner);
        }

        /// <summary>
        /// Gets a Permission instance representing the aggregated permissions for usage throughout this manager's context.
        /// </summary>
        /// <param name="contentOwner">The IContent item</param>
        /// <param name="requestRights">A numeric representation of the requested/denied permissions </param>
        public GlobalPermission GetPermission(IContent contentOwner, int requestRights)
        {
            return new GlobalPermission(Permissions, requestRights, contentOwner);
        }

        public virtual ICustomTypeDescriptor GetDescriptor(ICustomTypeDescriptor parent, IContent instance)
        {
            return Provider.GetDescriptor(parent, instance);
        }

        /// <summary>
        /// Creates a new IContent item with the given MimeType.
        /// </summary>
        /// <param name="mimeType">The MimeType of the IContent item</param>
        public IContent CreateContent(string mimeType)
        {
            return this.CreateContent(mimeType, Guid.Empty);
        }

        /// <summary>
        /// Creates a new IContent item with the given MimeType and ID.
        /// </summary>
        /// <param name="mimeType">The MimeType of the IContent item</param>
        /// <param name="id">The ID of the IContent item. Pass null for auto-generated ID</param>
        public IContent CreateContent(string mimeType, Guid id)
        {
            // The counter wraps the whole operation so the time includes version creation as well
            // as the provider call.
            using (new Counter("Average Operation Execution Time"))
            {
                IContent item;
                // Guid.Empty means the provider assigns the id; any other value is passed through
                // as the new item's id.
                if (id == Guid.Empty)
                    item = this.Provider.CreateContent(mimeType);
                else
                    item = this.Provider.CreateContent(mimeType, id);
                CultureInfo cult = this.GetCurrentCulture();
                // A version for the current culture is stored before the item is returned, so the
                // new item has a staged copy to edit before it is ever saved.
                this.CreateVersion(item, cult);
                return new StagedContent(item); ;
            }
        }
        /// <summary>
        /// Saves changes in content
        /// </summary>
        /// <param name="content">The IContent to save</param>
        public void SaveContent(IContent content)
        {
            // Saving without a status publishes immediately when workflow is off; with workflow on
            // the status argument is ignored.
            SaveContent(content, ContentStatus.Published);
        }
        /// <summary>
        /// Saves changes in content
        /// </summary>
        /// <param name="content">The IContent to save</param>
        /// <param name="status">In case workflow is disabled defines content status</param>
        public void SaveContent(IContent content, ContentStatus status)
        {
            using (new Counter("Average Operation Execution Time"))
            {
                if (content == null)
                    throw new ArgumentNullException("content");

                // Staged items go through the versioning store and, depending on provider
                // settings, the workflow; plain items are written straight to the provider.
                if (content is StagedContent)
                {
                    //It would be better if a staged content is returned by provider GetContent
                    StagedContent staged = (StagedContent)content;
                    CultureInfo cult = this.GetCurrentCulture();

                    // A missing version for the current culture is recreated from the staged data
                    // so there is always a version item to publish into.
                    IVersionItem itm = Version.GetItem(staged.ID, cult);
                    if (itm == null)
                        itm = CreateVersion(staged, cult);
                    
                    // Copies the staged values into the version item before unlocking it; once
                    // unlocked, GetStagedContent treats the next edit as a new version.
                    staged.Publish(itm);
                    itm.Locked = false;
                    this.Version.SaveItem(itm);

                    // With workflow enabled the item is not published here; a new approval
                    // workflow is started and the item's state is left to it.
                    if (this.Provider.AllowWorkflow)
                    {
                        //If content being saved is already in approval process
                        //this instance of StagedContent will not have knowledge for that.
                        //If there is already a workflow for this particular content
                        //we still need to backup the existing content and hash
                        if (staged.WorkflowInstanceId != Guid.Empty)
                            WorkflowRuntime.Instance.TerminateWorkflow(staged.WorkflowInstanceId);

                        // The id is generated here and passed both as a workflow parameter and as
                        // the instance id so the workflow and the item agree on it.
                        Guid instanceId = Guid.NewGuid();
                        Dictionary<string, object> parameters = new Dictionary<string, object>();
                        parameters.Add("WorkflowInstanceId", instanceId);
                        parameters.Add("ItemId", staged.ID);
                        parameters.Add("ProviderName", staged.ProviderName);
                        WorkflowInstance wfInstance = WorkflowRuntime.Instance.CreateWorkflow(
                            typeof(ContentWorkflow),
                            parameters,
                            instanceId);
                        wfInstance.Start();
                        // The new workflow id is stored on the staged item and published into the
                        // version a second time, because the first publish ran before the id
                        // existed.
                        staged.WorkflowInstanceId = instanceId;
                        staged.Publish(itm);
                        this.Version.SaveItem(itm);
                        // An item marked as draft is also written to the provider so the stored
                        // record carries the draft state and workflow id.
                        if (staged.Status == ContentStatus.Draft)
                        {
                            staged.Publish(staged.ContentObject);
                            Provider.SaveContent(staged.ContentObject);
                        }
                    }
                    else
                    {
                        // Without workflow the status argument decides: Draft saves without
                        // publishing, every other value publishes.
                        if (status == ContentStatus.Draft)
                            SavedStagedContent(staged, ContentStatus.Draft);
                        else
                            PublishContent(staged);
                    }
                }
                else
                {
                    Provider.SaveContent(content);
                }
                // Runs for both staged and plain items, after the save, so the cached category
                // counts are cleared only once the new category has been stored.
                if (this.MetaKeys.ContainsKey("Category") &&
                    content.GetMetaData("Category") != null)
                {
                    //In case the content has been assigned to a category(provider level metafield) the category count cache must be cleared
                    InvalidateCategoryCountCache(content.GetMetaData("Category").ToString());
                }
            }
        }

        /// <summary>
        /// Publish a staged content item
        /// </summary>
        /// <param name="id">The guid of the staged content item</param>
        public void PublishContent(Guid id)
        {
            // Uses the version in the current culture; if none exists nothing is published and no
            // error is raised.
            IVersionItem vitem = this.Version.GetItem(id, GetCurrentCulture());
            if (vitem == null)
                return;
            this.PublishContent(new StagedContent(vitem, Provider));
        }

        /// <summary>
        /// Writes the staged values into the stored content item with the given status, creating
        /// the item under the staged id when it does not exist yet.
        /// </summary>
        public void SavedStagedContent(StagedContent staged, ContentStatus status)
        {
            using (new Counter("Average Operation Execution Time"))
            {
                if (staged == null)
                    throw new ArgumentNullException("staged");

                // The staged object may not carry its stored counterpart, so it is loaded by id
                // and created only if the provider has no item with that id.
                IContent content = staged.ContentObject;
                
                if (content == null)
                {
                    content = Provider.GetContent(staged.ID);
                    if (content == null)
                        content = Provider.CreateContent(staged.MimeType, staged.ID);
                }
                staged.Publish(content);
                // Status is set after Publish so the copied staged values cannot overwrite it.
                content.Status = status;
                Provider.SaveContent(content);
                // When versioning is off the version history is only a working copy, so it is
                // committed once the item is stored.
                if (!Provider.AllowVersioning)
                {
                    //Since the item is saved in the database there
                    //is no need to keep it as a version
                    string lang = staged.Language == null ? string.Empty : staged.Language;
                    this.Version.CommitChanges(staged.ID, System.Globalization.CultureInfo.GetCultureInfo(lang));
                }
            }
        }
        
        public void PublishContent(StagedContent staged)
        {
            SavedStagedContent(staged, ContentStatus.Published);
        }

        /// <summary>
        /// The content is removed from the provider before its versions; if the provider call
        /// throws, the versions remain.
        /// </summary>
        public void DeleteContent(Guid id)
        {
            using (new Counter("Average Operation Execution Time"))
            {
                Provider.DeleteContent(id);
                this.Version.DeleteItem(id);
            }
        }

        public void DeleteContent(IContent content)
        {
            using (new Counter("Average Operation Execution Time"))
            {
                Provider.DeleteContent(content);
                this.Version.DeleteItem(content.ID);
            }
        }

        /// <summary>
        /// Gets the IContent with main values matching the given identifier
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IContent GetContent(Guid id)
        {
            using (new Counter("DAL Operations/Sec"))
            {
                return Provider.GetContent(id);
            }
        }
               

        /// <summary>
        /// This GetContentWithLanguage member is used only for file fetcher localization and will be deprecated.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IContent GetContentWithLanguage(Guid id)
        {
            using (new Counter("DAL Operations/Sec"))
            {
                return Provider.GetContentWithCurrentlLanguage(id);
            }
        }
        
        /// <summary>
        /// Gets the IContent with main values matching the given identifier
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IContent GetContent(Guid id, string itemInfo)
        {
            using (new Counter("DAL Operations/Sec"))
            {
                return Provider.GetContent(id, itemInfo);
            }
        }

        /// <summary>
        /// Gets the IContent with meta data in Draft state for the current culture
        /// This method is in close relation with the ContentEditor and is not filled with data
        /// if the requested IContent was only saved as draft.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public StagedContent GetCurrentState(Guid id)
        {
            return GetCurrentState(id, false);
        }

        /// <summary>
        /// Gets the IContent with meta data in Draft state for the current culture
        /// This method is in close relation with the ContentEditor and is not filled with data
        /// if the requested IContent was only saved as draft.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public StagedContent GetCurrentState(Guid id, bool forCurrentCulture)
        {
            return GetCurrentState(id, forCurrentCulture, false);
        }

        /// <summary>
        /// Gets the IContent with meta data in Draft state for the current culture
        /// This method is in close relation with the ContentEditor and is not filled with data
        /// if the requested IContent was only saved as draft.
        /// </summary>
        /// <param name="id">The primary key of the requested IContent</param>
        /// <param name="forCurrentCulture">Loads only the IContent the Draft state in current culture</param>
        /// <param name="lazyLoadContent">Loads only the actual IContent string content</param>
        /// <returns></returns>
        public StagedContent GetCurrentState(Guid id, bool forCurrentCulture, bool lazyLoadContent)
        {
            // Culture is invariant when localization is off or the current culture is the default
            // one.
            CultureInfo cult = this.GetCurrentCulture();
            IVersionItem ver = Version.GetItem(id, cult);
            // Only when the caller asks for the current culture is a missing translation created
            // from the invariant version; otherwise a missing version gives null.
            if (forCurrentCulture && ver == null)
                ver = this.CreateVersion(id, cult, true);

            if (ver != null)
                return new StagedContent(ver, this.Provider, lazyLoadContent);
            return null;
        }

        /// <summary>
        /// Gets the IContent with meta data in Draft state for the current culture
        /// </summary>
        /// <param name="id"></param>
        /// <returns>IContent</returns>
        public IContent GetStagedContent(Guid id)
        {
            // Returns an editable staged item, creating or opening a version as needed, and throws
            // if neither a version nor a stored item exists.
            CultureInfo cult = this.GetCurrentCulture();

            IVersionItem ver = this.Version.GetItem(id, cult);
            if (ver == null)
            {
                // First tries to derive the current culture's version from the invariant one; a
                // version created this way is returned as is, without starting a new version.
                ver = this.CreateVersion(id, cult, true);
                if (ver != null)
                    return new StagedContent(ver, this.Provider);
            }

            // No version in any culture: the stored item is copied into a new version so editing
            // can start from it.
            if (ver == null)
            {//does native IContent with such id exist?
                IContent item = this.Provider.GetContent(id);
                if (item == null)
                    throw new ArgumentException(Resources.Messages.ContentWasNotFound);
                ver = this.CreateVersion(item, cult);
            }
            else if (!ver.Locked)//new version is required
                ver = this.Version.GetNewVersion(id, cult);

            return new StagedContent(ver, this.Provider);
        }

        /// <summary>
        /// Deletes changes for a content item that were not saved. Use this method
        /// if saving content changes was aborted.
        /// </summary>
        /// <param name="id"></param>
        public void CancelChanges(Guid id)
        {
            // Only a locked version holds unsaved changes; an unlocked or missing one means there
            // is nothing to discard.
            CultureInfo cult = this.GetCurrentCulture();
            IVersionItem itm = this.Version.GetItem(id, cult);
            if (itm != null && itm.Locked)//there might not be changes at all
                this.Version.DeleteLastVersion(id, cult);
        }

        /// <summary>
        /// Stores the item's unstructured data as a version: three fixed entries followed by one
        /// entry per provider meta key.
        /// </summary>
        private IVersionItem CreateVersion(IContent cntItem, CultureInfo cult)
        {
            if (cntItem == null)
                throw new ArgumentNullException("cntItem");

            //just backup the unstructured fields(content and meta data)
            VersionData[] verData = new VersionData[Provider.MetaKeys.Count + 3];
            verData[0] = new VersionData("MimeType", cntItem.MimeType);
            verData[1] = new VersionData("Content", cntItem.Content);
            verData[2] = new VersionData("ParentID", cntItem.ParentID);
            int i = 3;
            // Keys are taken from the provider, not the item, so every provider meta key gets an
            // entry, even one the item has never set.
            foreach (string key in Provider.MetaKeys.Keys)
                verData[i++] = new VersionData(key, cntItem.GetMetaData(key));

            return Version.CreateItem(cntItem.ID, cult, verData, true);
        }

        /// <summary>
        /// This method copies the data from native IContent in another version item with correct language
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private IVersionItem CreateVersion(Guid id, CultureInfo cult, bool save)
        {
            // A null culture reads the invariant version; if there is none, null is returned and
            // nothing is created.
            IVersionItem cntItem = this.Version.GetItem(id, (CultureInfo)null);

            if (cntItem != null)
            {
                List<IVersionData> verData = new List<IVersionData>(cntItem.Data.Length);
                for (int i = 0; i < cntItem.Data.Length; i++)
                {
                    IVersionData data = cntItem.Data[i];
                    // The body is cleared so the new language starts with empty content instead of
                    // a copy of the invariant text.
                    if (data.Key == "Content")
                        verData.Add(new VersionData(data.Key, string.Empty));
                    else if (data.Key == "WorkflowInstanceId")
                        continue;
                    else
                    {
                        IMetaInfo meta;
                        if (this.Provider.MetaKeys.TryGetValue(data.Key, out meta))
                        {
                            // Only localizable text fields are blanked; localizable fields of
                            // other types and non-localizable fields keep the invariant value.
                            if (meta.Localizable)
                            {
                                if (meta.ValueType == MetaValueTypes.ShortText ||
                                    meta.ValueType == MetaValueTypes.LongText)
                                {
                                    verData.Add(new VersionData(data.Key, string.Empty));
                                    continue;
                                }
                            }
                            verData.Add(data.Copy());
                        }
                        else
                            verData.Add(data.Copy());
                    }
                } 
                // The save flag decides whether the new version is stored or only built in memory.
                cntItem = this.Version.CreateItem(id, cult, verData.ToArray(), save);
            }
            return cntItem;
        }

        #region NavigationControl's Methods

        /// <summary>
        /// Used by the DataSource object created when you drag the ViewContent on the page with AutoManageDataBinding=true
        /// </summary>
        public IList GetChildItems(Guid parentID)
        {
            // A single parent id is wrapped in an array so the parent-filtering overload can be
            // used.
            return GetContent(0,0, string.Empty, new Guid[] { parentID });
        }
        public IList GetChildItems(int max, int from, Guid parentID)
        {
            return GetContent(from, max, string.Empty, new Guid[] { parentID });
        }

        #endregion

        /// <summary>
        /// Used by the DataSource object created when you drag the ViewContent on the page with AutoManageDataBinding=true
        /// </summary>
        /// <returns></returns>
        public IList GetContent()
        {
            //Return the results filtered for backward compatibility issues
            if (string.IsNullOrEmpty(this.filterExpression))
                return this.Provider.GetContent(0, 0, string.Empty, null, null, null, new IMetaSearchInfo[0]);
            else
                return this.GetContent(0, 0, string.Empty, null, null, this.filterExpression);
        }


        /// <summary>
        /// Used by the DataSource object created when you drag the ViewContent on the page with AutoManageDataBinding=true
        /// </summary>
        /// <returns></returns>
        public IList GetContent(string sortExp)
        {
            //Return the results filtered for backward compatibility issues
            if (string.IsNullOrEmpty(this.filterExpression))
                return this.Provider.GetContent(0, 0, sortExp, null, null, null, new IMetaSearchInfo[0]);
            else
                return this.GetContent(0, 0, sortExp, null, null, this.filterExpression);
        }

        #region Pagable GetContent Methods
        /// <summary>
        /// Used by the DataSource object created when you drag the ViewContent on the page with AutoManageDataBinding=true
        /// </summary>
        /// <param name="from"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public IList GetContent(int from, int max)
        {
            //Return the results filtered for backward compatibility issues
            if (string.IsNullOrEmpty(this.filterExpression))
                return this.Provider.GetContent(from, max, string.Empty, null, null, null, new IMetaSearchInfo[0]);
            else
                return this.GetContent(from, max, string.Empty, null, null, this.filterExpression);

        }


        /// <summary>
        /// Used by the DataSource object created when you drag the ViewContent on the page with AutoManageDataBinding=true
        /// </summary>
        /// <param name="from"></param>
        /// <param name="max"></param>
        /// <param name="sortExpression"></param>
        /// <returns></returns>
        public IList GetContent(int from, int max, string sortExp)
        {
            //Return the results filtered for backward compatibility issues
            if (string.IsNullOrEmpty(this.filterExpression))
                return this.Provider.GetContent(from, max, sortExp, null, null, null, new IMetaSearchInfo[0]);
            else
                return this.GetContent(from, max, sortExp, null, null, this.filterExpression);
        }

        /// <summary>
        /// Used by the DataSource object created when you drag the ViewContent on the page with AutoManageDataBinding=true
        /// </summary>
        /// <param name="from"></param>
        /// <param name="max"></param>
        /// <param name="sortExpression"></param>
        /// <returns></returns>
        public IList GetContent(int from, int max, string sortExp, Guid parentID)
        {
            //Return the results filtered for backward compatibility issues
            if (string.IsNullOrEmpty(this.filterExpression))
                return this.Provider.GetContent(from, max, sortExp, null, null, new Guid[] { parentID }, new IMetaSearchInfo[0]);
            else
                return this.GetContent(from, max, sortExp, null, new Guid[] { parentID }, this.filterExpression);
        }

        /// <summary>
        /// Performs a powerful search based on any number of metainfo field conditions
        /// </summary>
        /// <param name="filter">An array of IMetaSearchInfo describing all the conditions</param>
        /// <returns></returns>
        public IList GetContent(params IMetaSearchInfo[] filter)
        {
            // The empty string in the tag position means no tag filtering.
            return this.Provider.GetContent(0, 0, string.Empty, string.Empty, null, null, filter);
        }

        /// <summary>
        /// Performs a powerful search based on any number of metainfo field conditions
        /// </summary>
        /// <param name="sortExp">A comma-delimited list of field names followed by ordered by ASC or DESC</param>
        /// <param name="filter">An array of IMetaSearchInfo describing all the conditions</param>
        /// <returns></returns>
        public IList GetContent(string sortExp, params IMetaSearchInfo[] filter)
        {
            return this.Provider.GetContent(0, 0, sortExp, string.Empty, null, null, filter);
        }

        /// <summary>
        /// Performs a powerful paged search based on any number of metainfo field conditions
        /// </summary>
        /// <param name="from"></param>
        /// <param name="max"></param>
        /// <param name="filter">An array of IMetaSearchInfo describing all the conditions</param>
        /// <returns></returns>
        public IList GetContent(int from, int max, params IMetaSearchInfo[] filter)
        {
            return this.Provider.GetContent(from, max, string.Empty, string.Empty, null, null, filter);
        }

        /// <summary>
        /// Performs a powerful paged search based on any number of metainfo field conditions
        /// </summary>
        /// <param name="from"></param>
        /// <param name="max"></param>
        /// <param name="sortExp">A comma-delimited list of field names followed by ordered by ASC or DESC</param>
        /// <param name="filter">An array of IMetaSearchInfo describing all the conditions</param>
        /// <returns></returns>
        public IList GetContent(int from, int max, string sortExp, params IMetaSearchInfo[] filter)
        {
            return this.Provider.GetContent(from, max, sortExp, string.Empty, null, null, filter);
        }

        /// <summary>
        /// Performs a powerful paged search based on any number of metainfo field conditions
        /// </summary>
        /// <param name="from"></param>
        /// <param name="max"></param>
        /// <param name="sortExp">A comma-delimited list of field names followed by ordered by ASC or DESC</param>
        /// <param name="status">Status of the content</param>
        /// <param name="filter">An array of IMetaSearchInfo describing all the conditions</param>
        /// <returns></returns>
        public IList GetContent(int from, int max, string sortExp, ContentStatus status, 
            params IMetaSearchInfo[] filter)
        {
            return this.Provider.GetContent(from, max, sortExp, string.Empty, status, null, filter);
        }


        /// <summary>
        /// Performs a powerful paged search based on any number of metainfo field conditions
        /// </summary>
        /// <param name="from"></param>
        /// <param name="max"></param>
        /// <param name="sortExp">A comma-delimited list of field names followed by ordered by ASC or DESC</param>
        /// <param name="status">Status of the content</param>
        /// <param name="parentID"></param>
        /// <param name="filter">An array of IMetaSearchInfo describing all the conditions</param>
        /// <returns></returns>
        public IList GetContent(int from, int max, string sortExp, ContentStatus? status, Guid[] parentIDs, string filterExp)
        {
            using (new Counter("DAL Operations/Sec"))
            {
                // The filter text is parsed here, so an unknown field name or an unsupported value
                // type throws ArgumentException before the provider is called.
                return this.Provider.GetContent(from, max, sortExp, string.Empty, status, parentIDs, GetFilter(filterExp));
            }
        }

        /// <summary>
        /// Performs a powerful paged search based on any number of metainfo field conditions
        /// </summary>
        /// <param name="from"></param>
        /// <param name="max"></param>
        /// <param name="sortExp">A comma-delimited list of field names followed by ordered by ASC or DESC</param>
        /// <param name="status">Status of the content</param>
        /// <param name="parentID"></param>
        /// <param name="filter">An array of IMetaSearchInfo describing all the conditions</param>
        public IList GetContent(int from, int max, string sortExp, ContentStatus? status, Guid[] parentIDs, IMetaSearchInfo[] filter)
        {
            using (new Counter("DAL Operations/Sec"))
            {
                return this.Provider.GetContent(from, max, sortExp, string.Empty, status, parentIDs, filter);
            }
        }

        /// <summary>
        /// Performs a powerful paged search based on any number of metainfo field conditions
        /// </summary>
        /// <param name="from"></param>
        /// <param name="max"></param>
        /// <param name="sortExp">A comma-delimited list of field names followed by ordered by ASC or DESC</param>
        /// <param name="status">Status of the content</param>
        /// <param name="parentID"></param>
        /// <param name="filter">An array of IMetaSearchInfo describing all the conditions</param>
        public IList GetContent(int from, int max, string sortExp, ContentStatus? status, string itemInfo,
            Guid[] parentIDs, IMetaSearchInfo[] filter)
        {
            using (new Counter("DAL Operations/Sec"))
            {
                return this.Provider.GetContent(from, max, sortExp, string.Empty, status, itemInfo,
                    parentIDs, filter);
            }
        }

        /// <summary>
        /// Performs a powerful paged search based on any number of metainfo field conditions
        /// </summary>
        /// <param name="from"></param>
        /// <param name="max"></param>
        /// <param name="sortExp">A comma-delimited list of field names followed by ordered by ASC or DESC</param>
        /// <param name="status">Status of the content</param>
        /// <param name="parentID"></param>
        /// <param name="filter">An array of IMetaSearchInfo describing all the conditions</param>
        public IList GetContent(int from, int max, string sortExp, ContentStatus? status, string itemInfo, SearchCondition itemInfoCondition,
            Guid[] parentIDs, IMetaSearchInfo[] filter)
        {
            using (new Counter("DAL Operations/Sec"))
            {
                return this.Provider.GetContent(from, max, sortExp, string.Empty, status, itemInfo, itemInfoCondition,
                    parentIDs, filter);
            }
        }

        public IList GetContent(int from, int max, string sortExp, Guid[] parentIDs)
        {

            // The instance's sort expression is used only when the caller passes none, so an
            // explicit sort always wins.
            if (!string.IsNullOrEmpty(this.contentSortExpression) && string.IsNullOrEmpty(sortExp))
                sortExp = this.contentSortExpression;

            //Return the results filtered for backward compatibility issues
            if (string.IsNullOrEmpty(this.filterExpression))
                return this.Provider.GetContent(from, max, sortExp, string.Empty, null, parentIDs, null);
            else
                return this.GetContent(from, max, sortExp, null, parentIDs,this.filterExpression);
        }

        public IList GetContent(int from, int max, IMetaSearchInfo[] filter, Guid[] parentIDs)
        {
            using (new Counter("DAL Operations/Sec"))
            {
                return this.Provider.GetContent(from, max, String.Empty, String.Empty, null, parentIDs, filter);
            }
        }

        /// <summary>
        /// Performs a powerful paged search based on any number of metainfo field conditions
        /// </summary>
        /// <param name="from"></param>
        /// <param name="max"></param>
        /// <param name="sortExp">A comma-delimited list of field names followed by ordered by ASC or DESC</param>
        /// <param name="status">Status of the content</param>
        /// <param name="parentID"></param>
        /// <param name="filter">An array of IMetaSearchInfo describing all the conditions</param>
        public IList GetContent(int from, int max, string sortExp, ContentStatus status, Guid[] parentIDs)
        {
            using (new Counter("DAL Operations/Sec"))
            {
                return this.Provider.GetContent(from, max, sortExp, string.Empty, status, parentIDs, null);
            }
        }

        /// <summary>
        /// A string in the fourth position selects this tag-name overload rather than a sort
        /// overload.
        /// </summary>
        public IList GetContent(int from, int max, string sortExp, string tagName)
        {
            return GetContent(from, max, sortExp, tagName, null);
        }

        /// <summary>
        /// Gets a list of content given only the tag name
        /// </summary>
        /// <param name="tagName">A tag name</param>
        public IList GetContent(int from, int max, string sortExp, string tagName, Guid[] parentIDs)
        {
            using (new Counter("DAL Operations/Sec"))
            {
                return this.Provider.GetContent(from, max, sortExp, tagName, null, parentIDs, null);
            }
        }

        /// <summary>
        /// Exact call of the Provider's method adding nale for performances monitoring
        /// </summary>
        /// <param name="from"></param>
        /// <param name="max"></param>
        /// <param name="sortExp"></param>
        /// <param name="tagName"></param>
        /// <param name="status"></param>
        /// <param name="parentIDs"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public IList GetContent(int from, int max, string sortExp, string tagName,
            ContentStatus? status, string itemInfo, Guid[] parentIDs, params IMetaSearchInfo[] filter)
        {
            using (new Counter("DAL Operations/Sec"))
            {
                return this.Provider.GetContent(from, max, sortExp, tagName, status, itemInfo, parentIDs, filter);
            }
        }

        #endregion
        public IList GetMetaData(params IMetaSearchInfo[] filter)
        {
            return this.Provider.GetMetaData(filter);
        }

        #region "Count Methods"
        
        public int ContentCount()
        {
            using (new Counter("DAL Operations/Sec"))
            {
                // The stored filter expression is applied so the count matches the list returned
                // by the parameterless GetContent.
                selectCount = Provider.ContentCount(null, null, this.GetFilter(this.filterExpression));
                return selectCount;
            }
        }


        /// <summary>
        /// Gets the total content count for all documents
        /// </summary>
        /// <param name="parentId">Filter by parent id</param>
        /// <returns></returns>
        public int ContentCount(Guid parentId)
        {
            using (new Counter("DAL Operations/Sec"))
            {
                // Delegates to the parent-array overload, which also updates SelectCount.
                return this.ContentCount(new Guid[] { parentId });
            }
        }
        
        /// <summary>
        /// Gets the total content count for all documents
        /// </summary>
        /// <param name="parentId">Filter by parent id</param>
        /// <returns></returns>
        public int ContentCount(Guid parentId, string filterExp)
        {
            // This overload does not update SelectCount.
            return this.ContentCount(null, new Guid[] { parentId }, GetFilter(filterExp));
        }

        public int ContentCount(Guid[] parentIDs)
        {
            selectCount = Provider.ContentCount(null, parentIDs, this.GetFilter(this.filterExpression));
            return selectCount;
        }

        public int TaggedContentCount(string tagName)
        {
            ITag tag = this.Provider.GetTag(tagName);
            selectCount = tag == null ? 0 : Provider.ContentCount(null, null, tag.ID,this.GetFilter(this.filterExpression));
            return selectCount;
        }

        public int TaggedContentCount(Guid[] parentIDs, string tagName)
        {
            ITag tag = this.Provider.GetTag(tagName);
            selectCount = tag == null ? 0 : Provider.ContentCount(null, parentIDs, tag.ID, this.GetFilter(this.filterExpression));
            return selectCount;
        }

        public int ContentCount(string filterExp)
        {
            selectCount = Provider.ContentCount(null, null, this.GetFilter(filterExp));
            return selectCount;
        }

        public int ContentCount(ContentStatus status, string filterExp)
        {
            selectCount = Provider.ContentCount(status, null, this.GetFilter(filterExp));
            return selectCount;
        }
        public int ContentCount(params IMetaSearchInfo[] filter)
        {
            selectCount = Provider.ContentCount(null, null, filter);
            return selectCount;
        }
        public int ContentCount(ContentStatus? status, Guid[] parentIDs, params IMetaSearchInfo[] filter)
        {
            selectCount = Provider.ContentCount(status, parentIDs, filter);
            return selectCount;
        }
       
        #endregion

        /// <summary>
        /// Content is versioned under the invariant culture whenever localization is off or the
        /// current culture is the default, so these share one version.
        /// </summary>
        private CultureInfo GetCurrentCulture()
        {
            if (!this.Provider.AllowLocalization)
                return CultureInfo.InvariantCulture;
            else
                return LocalizationManager.IsDefaultCulture ?
                    CultureInfo.InvariantCulture : CultureInfo.CurrentUICulture;
        }

        /// <summary>
        /// Parses filter expression to and list of IMetaSearchInfo
        /// </summary>
        public IMetaSearchInfo[] GetFilter(string filterExp)
        {
            List<IMetaSearchInfo> filter = new List<IMetaSearchInfo>();
            if (!string.IsNullOrEmpty(filterExp))
            {
                // A trailing ';' is removed first so the split does not produce an empty last
                // entry, which would make ParseCondition throw.
                filterExp = filterExp.Trim().TrimEnd(new char[] { ';' });
                string[] filters = filterExp.Split(new char[] { ';' });
                int length;
                int i;
                string propName;

                foreach (string exp in filters)
                {
                    // Only the text before the first quote is searched for an operator, so
                    // operator characters inside a quoted value are not mistaken for the
                    // condition.
                    i = exp.IndexOf('\'');
                    propName = i == -1 ? exp : exp.Substring(0, i);

                    SearchCondition cond = ParseCondition(propName, out i, out length);

                    // For "Count>=5", ParseCondition finds ">=" at index 5 with length 2, giving
                    // the name "Count" and the value text from index 7, "5".
                    propName = propName.Substring(0, i).Trim();
                    string propValue = exp.Substring(i + length).Trim(new char[] { ' ', '\'' });

                    // A Category condition ignores the parsed operator and matches the named
                    // category together with its subtree.
                    if (propName == "Category")
                    {
                        AddHierarchicalCategoryFilter(propValue, filter);
                        // The fallback runs only if the list is still empty, so it applies when
                        // Category is the first entry and the tree gave no categories; it uses a
                        // Like match on the raw value.
                        if (filter.Count == 0)
                        {
                            // make it simple for the Category
                            IMetaSearchInfo metaSearchInfo = new MetaSearchInfo(MetaValueTypes.ShortText,
                                propName, propValue, SearchCondition.Like, JoinType.And);
                            filter.Add(metaSearchInfo);
                        }
                        continue;
                    }
                    else
                    {
                        IMetaInfo meta;
                        // Field names are matched against the provider's meta keys; an unknown
                        // name throws instead of being ignored.
                        this.MetaKeys.TryGetValue(propName, out meta);

                        if (meta == null)
                            throw new ArgumentException(
                                string.Format(Resources.Messages.InvalidFieldName, propName)
                            );

                        MetaValueTypes type = meta.ValueType;
                        object value;

                        switch (type)
                        {
                            case MetaValueTypes.ShortText:
                            case MetaValueTypes.LongText:
                                value = propValue;
                                break;
                            case MetaValueTypes.DateTime:
                                // A value that does not parse drops the whole entry silently, so a
                                // mistyped value widens the result instead of failing.
                                try
                                {
                                    value = DateTime.Parse(propValue);
                                }
                                catch
                                {
                                    continue;
                                }
                                break;
                            case MetaValueTypes.Integer:
                                try
                                {
                                    value = int.Parse(propValue);
                                }
                                catch
                                {
                                    continue;
                                }
                                break;
                            case MetaValueTypes.FloatingPoint:
                                try
                                {
                                    value = double.Parse(propValue);
                                }
                                catch
                                {
                                    continue;
                                }
                                break;
                            case MetaValueTypes.Guid:
                                try
                                {
                                    value = new Guid(propValue);
                                }
                                catch
                                {
                                    continue;
                                }
                                break;
                            case MetaValueTypes.Boolean:
                                try
                                {
                                    value = Boolean.Parse(propValue);
                                }
                                catch
                                {
                                    continue;
                                }
                                break;
                            default:
                                throw new ArgumentException("Invalid value type", filterExp);
                        }

                        // A date matches its whole day regardless of the operator: two conditions
                        // are added, from 00:00:00 to 23:59:59 of that date.
                        if (type == MetaValueTypes.DateTime)
                        {
                            DateTime date = (DateTime)value;
                            DateTime startOfDay = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                            DateTime endOfDay = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
                            filter.Add(new MetaSearchInfo(type, propName, startOfDay, SearchCondition.GreaterOrEqual));
                            filter.Add(new MetaSearchInfo(type, propName, endOfDay, SearchCondition.LessOrEqual));
                        }
                        else
                            filter.Add(new MetaSearchInfo(type, propName, value, cond));
                    }
                }
            }
            return filter.ToArray();
        }

        /// <summary>
        /// Adds one equality condition per category in the tree under the named root, so items in
        /// the root or any descendant category match.
        /// </summary>
        private void AddHierarchicalCategoryFilter(string rootCategoryName, List<IMetaSearchInfo> filter)
        {
            IList categories = this.GetCategoriesTree(this.GetCategory(rootCategoryName));
            foreach (ICategory c in categories)
            {
                filter.Add(new MetaSearchInfo(MetaValueTypes.ShortText,
                    "Category", c.CategoryName, SearchCondition.Equal, JoinType.And));
            }
        }

        /// <summary>
        /// Parses an filter expression string and returns the SearchCondition and its index in the string
        /// </summary>
        public SearchCondition ParseCondition(string expression, out int index, out int length)
        {
            if (string.IsNullOrEmpty(expression))
                throw new ArgumentNullException("expression");

            // Two-character operators are checked first; otherwise "a>=b" would be read as "=" at
            // the wrong position and leave ">" in the name.
            index = expression.IndexOf(">=");
            if (index != -1)
            {
                length = 2;
                return SearchCondition.GreaterOrEqual;
            }

            index = expression.IndexOf("<=");
            if (index != -1)
            {
                length = 2;
                return SearchCondition.LessOrEqual;
            }

            // "<>" is tested before "<" and "=" for the same reason; "!=" is an alternative
            // spelling of not equal.
            index = expression.IndexOf("<>");
            if (index != -1)
            {
                length = 2;
                return SearchCondition.NotEqual;
            }

            index = expression.IndexOf("!=");
            if (index != -1)
            {
                length = 2;
                return SearchCondition.NotEqual;
            }

            index = expression.IndexOf("=");
            if (index != -1)
            {
                length = 1;
                return SearchCondition.Equal;
            }

            index = expression.IndexOf(">");
            if (index != -1)
            {
                length = 1;
                return SearchCondition.GreaterThen;
            }

            index = expression.IndexOf("<");
            if (index != -1)
            {
                length = 1;
                return SearchCondition.LessThen;
            }

            // "~" is the only way to ask for a Like condition.
            index = expression.IndexOf("~");
            if (index != -1)
            {
                length = 1;
                return SearchCondition.Like;
            }
            throw new ArgumentException("Invalid expression");
        }
        #region Thumbnail
        public IThumbnail AddThumbnail(IContent content, byte[] thumbData, string mimeType,
            string extension, string name, bool deleteExistingThumbnails)
        {
            return this.Provider.AddThumbnail(content, thumbData, mimeType, extension, name, deleteExistingThumbnails);
        }

        public void SaveThumbnail(IThumbnail thumbnail)
        {
            Provider.SaveThumbnail(thumbnail);
        }
        #endregion

        #region Content Statistics

        public void IncreaseViewCount(IContent content)
        {
            Provider.IncreaseViewCount(content);
        }

        public int GetViewCount(IContent content)
        {
            return Provider.GetViewCount(content);
        }

        #endregion

        #region Comment-Related Methods

        //Client methods
        public IComment CreateComment(IContent item)
        {
            using (new Counter("Average Operation Execution Time"))
            {
                return Provider.CreateComment(item);
            }
        }

        public void DeleteComment(Guid ID)
        {
            using (new Counter("Average Operation Execution Time"))
            {
                Provider.DeleteComment(ID);
            }
        }

        public void DeleteComment(IComment comment)
        {
            using (new Counter("Average Operation Execution Time"))
            {
                Provider.DeleteComment(comment);
            }
        }

        public IComment GetComment(Guid ID)
        {
            using (new Counter("DAL Operations/Sec"))
            {
                return Provider.GetComment(ID);
            }
        }

        /// <summary>
        /// Used by the DataSourceControl's GetCommentsMethod
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public IList GetComments(Guid itemId)
        {
            return GetComments(itemId, false, "");
        }

        public IList GetComments(Guid itemId, bool showVisible, string sortExp)
        {
            using (new Counter("DAL Operations/Sec"))
            {
                if (String.IsNullOrEmpty(sortExp))
                    sortExp = commentsSortExpression;

                IList list = Provider.GetComments(itemId, showVisible, sortExp);
                commentsCount = list.Count;
                // The stored count is the number of rows returned by this call, not a total across
                // pages.
                return list;
            }
        }

        public IList GetComments(Guid itemId, bool showVisible, string sortExp, string userName, out int unreadComments)
        {
            using (new Counter("DAL Operations/Sec"))
            {
                if (String.IsNullOrEmpty(sortExp))
                    sortExp = commentsSortExpression;

                IList list = Provider.GetComments(itemId, showVisible, sortExp, userName, out unreadComments);
                commentsCount = list.Count;
                return list;
            }
        }

        public IList GetComments(string sortExp, string filterExp)
        {
            return GetComments(sortExp, 0, 0, filterExp);
        }

        public IList GetComments(string sortExp, int startRowIndex, int maximumRows, string filterExp)
        {
            using (new Counter("DAL Operations/Sec"))
            {
                if (String.IsNullOrEmpty(sortExp))
                    sortExp = commentsSortExpression;

                // With no filter the unfiltered paged overload runs, which also records the count.
                if (String.IsNullOrEmpty(filterExp))
                    return GetComments(sortExp, startRowIndex, maximumRows);
                else
                {
                    IList list = Provider.GetComments(sortExp, startRowIndex, maximumRows, filterExp);
                    commentsCount = list.Count;
                    return list;
                }
            }
        }

        public IList GetComments(string sortExp, int startRowIndex, int maximumRows)
        {
            using (new Counter("DAL Operations/Sec"))
            {
                if (String.IsNullOrEmpty(sortExp))
                    sortExp = commentsSortExpression;

                IList list = Provider.GetComments(sortExp, startRowIndex, maximumRows);
                commentsCount = list.Count;
                return list;
            }
        }

        public IList GetComments(Guid guid, string userName, out int unreadComments)
        {
            return GetComments(guid, false, "", userName, out unreadComments);
        }

        public void SaveComment(IComment comment)
        {
            using (new Counter("Average Operation Execution Time"))
            {
                Provider.SaveComment(comment);
            }
        }

        /// <summary>
        /// All three overloads return the count from the last GetComments call; their arguments are
        /// not used.
        /// </summary>
        public int SelectCommentsCount()
        {
            return commentsCount;
        }

        public int SelectCommentsCount(string filterExp)
        {
            return commentsCount;
        }

        public int SelectCommentsCount(string filterExp, string sortExp)
        {
            return commentsCount;
        }

        public void MarkCommentAsRead(IComment comment, string userName)
        {
            Provider.MarkCommentAsRead(comment, userName);
        }

        public void MarkCommentsAsRead(IList<IComment> comments, string userName)
        {
            Provider.MarkCommentsAsRead(comments, userName);
        }

        public void MarkCommentAsUnread(IComment comment, string userName)
        {
            Provider.MarkCommentAsUnread(comment, userName);
        }

        public void MarkCommentsAsUnread(IList<IComment> comments, string userName)
        {
            Provider.MarkCommentsAsUnread(comments, userName);
        }
        #endregion

        #region "Category related"
        public ICategory CreateCategory()
        {
            return Provider.CreateCategory();
        }
        public ICategory CreateCategory(string categoryName)
        {
            using (new Counter("Average Operation Execution Time"))
            {
                return Provider.CreateCategory(categoryName);
            }
        }

        public void SaveCategory(ICategory category)
        {
            using (new Counter("Average Operation Execution Time"))
            {
                Provider.SaveCategory(category);
            }
        }

        /// <summary>
        /// Renames the category on every item that carries it, then rewrites category filters in
        /// page controls of this provider and republishes the pages that changed.
        /// </summary>
        public void UpdateContentCategory(string oldCategoryName, string newCategoryName)
        {
            // Providers without a Category meta field have nothing to rename.
            if (!this.MetaKeys.ContainsKey("Category"))
                return;

            IList list = this.GetContent(new IMetaSearchInfo[] { 
                new MetaSearchInfo(MetaValueTypes.ShortText, "Category", oldCategoryName)});
            IContent content;
            foreach (IContent c in list)
            {
                // Each item is reloaded by id so the full stored item is saved, not the search
                // result row.
                content = this.GetContent(c.ID);
                content.SetMetaData("Category", newCategoryName);
                // SaveContent also clears the cached category counts for the new name.
                this.SaveContent(content);
            }

            //reset the var-ctl-detail cache for the related content
            CmsManager cmsManager = new CmsManager();
            IList childs = cmsManager.GetPages();
            bool foundAndSaved = false;
            foreach (IPage page in childs)
            {
                foreach (ICmsWebControl childControl in ((IPageContent)page.Staged).Controls)
                {
                    if (!childControl.IsAscx)
                    {
                        Control child;
                        try
                        {
                            // Controls that fail to load are skipped so one broken control does
                            // not stop the rename on other pages.
                            child = (Control)childControl.LoadControl();
                        }
                        catch
                        {
                            continue;
                        }
                        // Only filterable, categorized controls bound to this manager's provider
                        // have their category filters rewritten.
                        if (child is IFilterableContentControl
                           && child is ICategorizedControl
                           && string.Equals(((ICategorizedControl)child).ProviderName, this.Provider.Name))
                        {
                            ContentFilterBuilder builder = new ContentFilterBuilder(child as IFilterableContentControl);

                            string[] cats = builder.ParseCategories();
                            for (int i = 0; i < cats.Length; i++)
                            {
                                if (cats[i] == oldCategoryName)
                                {
                                    // The whole Category filter is replaced by an In condition
                                    // listing every category of the control, with the old name
                                    // swapped for the new one.
                                    builder.RemoveFilter("Category");
                                    cats[i] = newCategoryName;
                                    string value = builder.GenerateCommaDelimitedString<string>(cats);
                                    ContentFilterStatement newCategoryFilter = new ContentFilterStatement("Category", value, 
                                        ContentFilter.Condition.In, ContentFilter.JoinType.And);
                                    builder.AddFilter(newCategoryFilter);

                                    // save the control
                                    cmsManager.SaveControl(childControl);
                                    foundAndSaved = true;
                                    // Only the first matching entry is replaced, and then the next
                                    // control is examined.
                                    break;
                                }
                            }
                        }
                    }
                }
                // A page is published once after all its controls are processed, and the flag is
                // reset so the next page is republished only if it changed.
                if (foundAndSaved && (page is ICmsPage))
                {
                    ((ICmsPage)page).Publish();
                    foundAndSaved = false;
                }
            }
        }

        /// <summary>
        /// Clears the Category field on every item assigned to the given category or any category
        /// in its subtree.
        /// </summary>
        public void ClearCategoryMetafieldsCascading(ICategory rootCategory)
        {
            if (!this.MetaKeys.ContainsKey("Category"))
                return;

            List<IMetaSearchInfo> filterList = new List<IMetaSearchInfo>();

            IList categories = Provider.GetCategoriesTree(rootCategory);

            foreach (ICategory c in categories)
            {
                filterList.Add(new MetaSearchInfo(MetaValueTypes.ShortText,
                    "Category", c.CategoryName, SearchCondition.Equal, JoinType.And));
            }

            // Conditions are built with JoinType.And; the result depends on how the provider
            // combines several Category conditions.
            IList list = this.GetContent(0, 0, filterList.ToArray());

            IContent content;
            foreach (IContent c in list)
            {
                content = this.GetContent(c.ID);
                // Each item is saved through SaveContent, so category count caches are cleared for
                // the emptied value as well.
                content.SetMetaData("Category", string.Empty);
                this.SaveContent(content);
            }
        }

        /// <summary>
        /// Call once for whole automatic data binding for pagable data
        /// </summary>
        /// <returns></returns>
        public IList GetCategories()
        {
            return GetCategories(0, 0, string.Empty, false);
        }
        public IList GetCategories(bool calculateContentCount, bool includeZeroContentCategoreis )
        {
            using (new Counter("DAL Operations/Sec"))
            {
                return Provider.GetCategories(0,0, string.Empty, calculateContentCount, includeZeroContentCategoreis);
            }
        }
        public IList GetCategories(int from, int to, string sortExpression, bool calculateContentCount)
        {
            using (new Counter("DAL Operations/Sec"))
            {
                return Provider.GetCategories(from, to, sortExpression, calculateContentCount, false);
            }
        }
        
        public IList GetCategories(string owner)
        {
            return Provider.GetCategories(owner);
        }

        public ICategory GetCategory(Guid id)
        {
            return Provider.GetCategory(id);
        }

        public ICategory GetCategory(string categoryName)
        {
            return Provider.GetCategory(categoryName);
        }

        public IList GetCategoriesTree(ICategory rootCategory)
        {
            return Provider.GetCategoriesTree(rootCategory);
        }       

        public IList GetCategories(int from, int max, string sortExp)
        {
            using (new Counter("DAL Operations/Sec"))
            {
                return Provider.GetCategories(from, max, sortExp);
            }
        }

        public void UpdateCategory(Guid ID, string CategoryName)
        {
            using (new Counter("Average Operation Execution Time"))
            {
                Provider.UpdateCategory(ID, CategoryName);
            }
        }

        /// <summary>
        /// Deletes a category by unique ID
        /// </summary>
        /// <param name="ID">The unique identifier of the category</param>
        /// <returns>The name of the deleted category</returns>
        public string DeleteCategory(Guid ID)
        {
            using (new Counter("Average Operation Execution Time"))
            {
                ICategory cat = Provider.GetCategory(ID);
                string name = null;
                if (cat != null)
                {
                    name = cat.CategoryName;
                    Provider.DeleteCategory(cat);
                }

                return name;
            }
        }

        public int CategoriesCount()
        {
            // Counts by loading the full list and records the size in SelectCount.
            selectCount = Provider.GetCategories(0, 0, string.Empty).Count;
            return selectCount;
        }

        /// <summary>
        /// The key combines provider name, category name and the current UI language, so each
        /// language has its own cached count; the string is reduced to its hash code.
        /// </summary>
        public string GenerateCategoryCountCacheKey(string categoryName)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(Provider.Name);
            builder.Append(categoryName);
            builder.Append(Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
            return builder.ToString().GetHashCode().ToString();
        }

        /// <summary>
        /// When an item is added or removed from a category, the cache for this category and its ancestors should be invalidated so that the next
        /// time when the count is needed it should be realculated from database.
        /// </summary>
        /// <param name="categoryName"></param>
        public void InvalidateCategoryCountCache(string categoryName)
        {
            ICategory cat = GetCategory(categoryName);
            IList categories = Provider.GetCategoriesTreeReverse(cat);
            string key;
            foreach (ICategory c in categories)
            {
                key = GenerateCategoryCountCacheKey(c.CategoryName);
                // Uses HttpContext.Current, so this only works during a web request.
                if (!string.IsNullOrEmpty(key) && HttpContext.Current.Cache[key] != null)
                {
                    HttpContext.Current.Cache.Remove(key);
                }
            }
        }

        #endregion

        #region TAG
        public void SaveTags(Guid contentId, List<string> tags)
        {
            Provider.TagContent(contentId, tags);
        }
        /// <summary>
        /// Shows tags saved for specific content object only for specified owner
        /// </summary>
        public void SaveTags(Guid contentId, List<string> tags, string owner)
        {
            Provider.TagContent(contentId, tags, owner);
        }
        public ITag CreateTag()
        {
            using (new Counter("Average Operation Execution Time"))
            {
                return Provider.CreateTag();
            }
        }

        public ITag CreateTag(string tagName)
        {
            using (new Counter("Average Operation Execution Time"))
            {
                return Provider.CreateTag(tagName);
            }
        }

        public void SaveTag(ITag tag)
        {
            Provider.SaveTag(tag);
        }

        public ITag GetTag(Guid tagId)
        {
            return Provider.GetTag(tagId);
        }

        public ITag GetTag(string tagName)
        {
            return Provider.GetTag(tagName);
        }

        public IList GetTags()
        {
            using (new Counter("DAL Operations/Sec"))
            {
                return Provider.GetTags();
            }
        }
        public IList GetTags(Guid contentId)
        {
            return Provider.GetTags(contentId);
        }

        public IList GetTags(string owner)
        {
            return Provider.GetTags(owner, string.Empty, true);
        }

        public IList GetTags(int startIndex, int maximumRows, string sortExpression)
        {
            using (new Counter("DAL Operations/Sec"))
            {

                return Provider.GetTags(startIndex, maximumRows, sortExpression);
            }
        }
        public IList GetTags(string owner, string sortExpression, bool includeZeroContentTags)
        {
            using (new Counter("DAL Operations/Sec"))
            {
                return Provider.GetTags(owner, sortExpression, includeZeroContentTags);
            }
        }

        public void DeleteTag(Guid tagId)
        {
            using (new Counter("Average Operation Execution Time"))
            {
                Provider.DeleteTag(tagId); ;
            }
        }
        #endregion

        #region Nolics

        /// <summary>
        /// Passes through to the provider, which decides whether content bodies are streamed.
        /// </summary>
        public bool StreamingIsEnabled
        {
            get
            {
                return Provider.StreamingIsEnabled;
            }
            set
            {
                Provider.StreamingIsEnabled = value;
            }
        }

        public IStreamingContentProvider StreamingProvider
        {
            get
            {
                return Provider.StreamingProvider;
            }
        }

        public IDictionary<string, IStreamingContentProvider> AvailableStreamingProviders
        {
            get
            {
                return Provider.AvailableStreamingProviders;
            }
        }

        protected string DefaultStreamingProvider
        {
            get
            {
                return Provider.DefaultStreamingProvider;
            }
        }
        #endregion

        #region Ratings

        public IRating CreateRating(Guid itemId)
        {
            return Provider.CreateRating(itemId);
        }

        public void SaveRating(IRating rating)
        {
            Provider.SaveRating(rating);
        }

        public IRating GetRating(Guid itemId)
        {
            return Provider.GetRating(itemId);
        }

        public void DeleteRating(Guid itemId)
        {
            Provider.DeleteRating(itemId);
        }

        public void DeleteRating(IRating rating)
        {
            Provider.DeleteRating(rating);
        }

        #endregion
        /// <summary>
        /// A personalized provider name set in the constructor takes priority over the configured
        /// default.
        /// </summary>
        public override string DefaultProvider
        {
            get
            {
                //if personalized provider is found, return it
                if(!string.IsNullOrEmpty(_personalizedProviderName))
                    return _personalizedProviderName;

                return ConfigHelper.Handler.DefaultProvider;
            }
        }

        protected override System.Configuration.ProviderSettingsCollection ProvidersSettings
        {
            get { return ConfigHelper.Handler.Providers; }
        }

        public override string ModuleName
        {
            get { return "generic_content"; }
        }

        /// <summary>
        /// Runs once providers are loaded: validates RSS providers, assigns configured meta fields
        /// to content providers, notifies the providers, then starts the workflow service.
        /// </summary>
        protected override void OnInitialized()
        {
            //Init RSS Providers
            foreach (ProviderSettings current in Telerik.Cms.Engine.Configuration.ConfigHelper.Handler.RssProviders)
            {
                Telerik.Rss.RssProviderBase provider = null;

                try
                {
                    // An empty or missing type name is turned into an exception so it is reported
                    // below with the configuration file and line of the type attribute.
                    string strType = ((current.Type == null) ? null : current.Type.Trim());
                    if (string.IsNullOrEmpty(strType))
                        throw new ArgumentException("");
                    Type type = Telerik.Utilities.TypeResolutionService.ResolveType(strType, true);
                    provider = (Telerik.Rss.RssProviderBase)Activator.CreateInstance(type);
                    NameValueCollection providerParams = current.Parameters;
                    // Parameters are copied into a new ordinal-keyed collection before Initialize,
                    // so the provider works on its own copy instead of the configuration section.
                    NameValueCollection provConfig = new NameValueCollection(providerParams.Count, StringComparer.Ordinal);
                    foreach (string key in providerParams)
                        provConfig[key] = providerParams[key];
                    provider.Initialize(current.Name, provConfig);
                }
                catch (Exception csEx)
                {
                    // Configuration errors pass through unchanged; any other failure is rewrapped
                    // with the source and line of the type attribute.
                    if (csEx is ConfigurationException)
                        throw;
                    else
                        throw new ConfigurationErrorsException( csEx.Message, current.ElementInformation.Properties["type"].Source, current.ElementInformation.Properties["type"].LineNumber);
                    
                }   
            }

            //Init MetaFields
            foreach (MetaFieldElement elm in Telerik.Cms.Engine.Configuration.ConfigHelper.Handler.MetaFields)
            {
                string providerName = null;
                string key;
                // A key of the form "provider.field" assigns the field to that provider only; the
                // text after the first dot becomes the field name.
                int i = elm.Key.IndexOf('.');
                if (i > -1)
                {
                    key = elm.Key.Substring(i + 1);
                    providerName = elm.Key.Substring(0, i);
                }
                else
                    key = elm.Key;
                IMetaInfo meta = new MetaInfo(key, elm.ValueType, elm.Visible, elm.Searchable, elm.Sortable, elm.Mandatory, elm.DefaultValue, elm.Localizable);
                //check if the meta field is to be assigned to several content providers
                if (string.IsNullOrEmpty(providerName) && !string.IsNullOrEmpty(elm.ProviderNames))
                {
                    // A comma list in ProviderNames assigns the same MetaInfo to each named
                    // provider; blank names are skipped, and an unknown name throws from the
                    // dictionary indexer.
                    if (elm.ProviderNames.IndexOf(',') > -1)
                    {
                        string[] providerNames = elm.ProviderNames.Split(',');
                        foreach (string pName in providerNames)
                        {
                            string pn = pName.Trim();
                            if (pn.Length > 0)
                                Providers[pn].MetaKeys[key] = meta;
                        }
                    }
                    else
                        providerName = elm.ProviderNames;
                }
                // A field with neither a dotted prefix nor ProviderNames is assigned to no
                // provider.
                if (!string.IsNullOrEmpty(providerName))
                {
                    ContentProviderBase contentProv;
                    if (Providers.TryGetValue(providerName, out contentProv))
                        contentProv.MetaKeys[key] = meta;
                    else
                        throw new ConfigurationErrorsException(string.Format("Missing provider: {0}", providerName));
                }
            }

            // Providers are notified only after every meta field has been assigned, so each sees
            // its complete set of fields.
            foreach (ContentProviderBase contentProv in Providers.Values)
                contentProv.OnMetaFieldsInitialized();

            ContentWorkflowService.Initialize();            
        }

        public virtual IUrlRewriterService GetUrlRewriterService(IContent content)
        {
            return Provider.GetUrlRewriterService(content);
        }
    }
}
