// Stand-in for the host: Telerik.Web.UI tree view (RadTreeView, RadTreeNode and their events).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>
    /// Represents the method that handles the node events of a <see cref="RadTreeView"/>.
    /// </summary>
    public delegate void RadTreeViewEventHandler(object sender, RadTreeNodeEventArgs e);

    /// <summary>
    /// Carries the node an event of a <see cref="RadTreeView"/> is about.
    /// </summary>
    public class RadTreeNodeEventArgs : EventArgs
    {
        private readonly RadTreeNode node;

        public RadTreeNodeEventArgs(RadTreeNode node)
        {
            this.node = node;
        }

        public RadTreeNode Node
        {
            get { return this.node; }
        }
    }

    /// <summary>
    /// A tree rendered as nested HTML lists. Nodes are added in code or bound from a flat data
    /// source, where <see cref="DataFieldID"/> and <see cref="DataFieldParentID"/> link each record
    /// to its parent. An optional <see cref="NodeTemplate"/> is instantiated in every node. The node
    /// hierarchy is kept in view state and rebuilt on postback (raising <see cref="NodeCreated"/>
    /// again) when the page has not filled the tree itself, so controls in node templates keep
    /// their state and raise their events.
    /// </summary>
    [ParseChildren(true), PersistChildren(false)]
    public class RadTreeView : DataBoundControl, INamingContainer
    {
        private static readonly object EventNodeCreated = new object();
        private static readonly object EventNodeDataBound = new object();

        private RadTreeNodeCollection nodes;
        private ITemplate nodeTemplate;
        private object[] savedNodes;

        public RadTreeView()
        {
            this.nodes = new RadTreeNodeCollection(this, null);
        }

        /// <summary>Raised when a node has been added to the tree and its template instantiated.</summary>
        public event RadTreeViewEventHandler NodeCreated
        {
            add { this.Events.AddHandler(EventNodeCreated, value); }
            remove { this.Events.RemoveHandler(EventNodeCreated, value); }
        }

        /// <summary>Raised after a node was created from a data item and data-bound.</summary>
        public event RadTreeViewEventHandler NodeDataBound
        {
            add { this.Events.AddHandler(EventNodeDataBound, value); }
            remove { this.Events.RemoveHandler(EventNodeDataBound, value); }
        }

        /// <summary>The root nodes.</summary>
        [Browsable(false), PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public RadTreeNodeCollection Nodes
        {
            get { return this.nodes; }
        }

        /// <summary>The template instantiated in every node; its container is the node.</summary>
        [Browsable(false), PersistenceMode(PersistenceMode.InnerProperty)]
        [TemplateContainer(typeof(RadTreeNode))]
        public ITemplate NodeTemplate
        {
            get { return this.nodeTemplate; }
            set { this.nodeTemplate = value; }
        }

        /// <summary>The data field giving the text of bound nodes.</summary>
        public string DataTextField
        {
            get { return this.GetString("DataTextField"); }
            set { this.SetDataProperty("DataTextField", value); }
        }

        /// <summary>The data field giving the value of bound nodes.</summary>
        public string DataValueField
        {
            get { return this.GetString("DataValueField"); }
            set { this.SetDataProperty("DataValueField", value); }
        }

        /// <summary>The data field identifying a record; parents are matched on it.</summary>
        public string DataFieldID
        {
            get { return this.GetString("DataFieldID"); }
            set { this.SetDataProperty("DataFieldID", value); }
        }

        /// <summary>
        /// The data field holding the id of a record's parent. Records whose parent is empty or not
        /// in the data become root nodes.
        /// </summary>
        public string DataFieldParentID
        {
            get { return this.GetString("DataFieldParentID"); }
            set { this.SetDataProperty("DataFieldParentID", value); }
        }

        /// <summary>When true, data binding keeps the nodes already in the tree.</summary>
        public bool AppendDataBoundItems
        {
            get { object value = this.ViewState["AppendDataBoundItems"]; return value != null && (bool)value; }
            set { this.ViewState["AppendDataBoundItems"] = value; }
        }

        /// <summary>
        /// How many levels data binding creates: 1 binds only root nodes, a negative value (the
        /// default) binds every level.
        /// </summary>
        public int MaxDataBindDepth
        {
            get { object value = this.ViewState["MaxDataBindDepth"]; return value == null ? -1 : (int)value; }
            set { this.SetDataProperty("MaxDataBindDepth", value); }
        }

        /// <summary>When true, the tree is marked to draw the connecting lines between nodes.</summary>
        public bool ShowLineImages
        {
            get { object value = this.ViewState["ShowLineImages"]; return value == null || (bool)value; }
            set { this.ViewState["ShowLineImages"] = value; }
        }

        /// <summary>
        /// Name of a client-side function called with the tree's element once the tree is loaded
        /// in the browser.
        /// </summary>
        public string OnClientLoad
        {
            get { return this.GetString("OnClientLoad"); }
            set { this.ViewState["OnClientLoad"] = value; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        /// <summary>All nodes of the tree, depth first, as a list taken at the time of the call.</summary>
        public IList<RadTreeNode> GetAllNodes()
        {
            this.EnsureNodesRestored();
            List<RadTreeNode> list = new List<RadTreeNode>();
            CollectNodes(this.nodes, list);
            return list;
        }

        /// <summary>The first node, depth first, with the given value, or null.</summary>
        public RadTreeNode FindNodeByValue(string value)
        {
            foreach (RadTreeNode node in this.GetAllNodes())
            {
                if (node.Value == value)
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// The first node, depth first, whose NavigateUrl (as given, or made absolute when it is
        /// application-relative) equals the given URL, ignoring case; or null.
        /// </summary>
        public RadTreeNode FindNodeByUrl(string url)
        {
            if (String.IsNullOrEmpty(url))
            {
                return null;
            }
            foreach (RadTreeNode node in this.GetAllNodes())
            {
                string nodeUrl = node.NavigateUrl;
                if (String.IsNullOrEmpty(nodeUrl))
                {
                    continue;
                }
                if (String.Equals(nodeUrl, url, StringComparison.OrdinalIgnoreCase) ||
                    String.Equals(ToAbsoluteUrl(nodeUrl), url, StringComparison.OrdinalIgnoreCase))
                {
                    return node;
                }
            }
            return null;
        }

        private static string ToAbsoluteUrl(string url)
        {
            if (!url.StartsWith("~", StringComparison.Ordinal))
            {
                return url;
            }
            int queryStart = url.IndexOfAny(new char[] { '?', '#' });
            string path = queryStart < 0 ? url : url.Substring(0, queryStart);
            return VirtualPathUtility.ToAbsolute(path) + (queryStart < 0 ? String.Empty : url.Substring(queryStart));
        }

        /// <summary>Expands every node.</summary>
        public void ExpandAllNodes()
        {
            foreach (RadTreeNode node in this.GetAllNodes())
            {
                node.Expanded = true;
            }
        }

        /// <summary>Collapses every node.</summary>
        public void CollapseAllNodes()
        {
            foreach (RadTreeNode node in this.GetAllNodes())
            {
                node.Expanded = false;
            }
        }

        protected virtual void OnNodeCreated(RadTreeNodeEventArgs e)
        {
            RadTreeViewEventHandler handler = (RadTreeViewEventHandler)this.Events[EventNodeCreated];
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnNodeDataBound(RadTreeNodeEventArgs e)
        {
            RadTreeViewEventHandler handler = (RadTreeViewEventHandler)this.Events[EventNodeDataBound];
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Called by the node collections when a node (with its subtree) joins the tree: the node
        /// template is instantiated in it and NodeCreated is raised, once per node.
        /// </summary>
        internal void InitializeNode(RadTreeNode node)
        {
            if (!node.IsCreated)
            {
                node.IsCreated = true;
                if (this.nodeTemplate != null)
                {
                    node.InstantiateTemplate(this.nodeTemplate);
                }
                this.OnNodeCreated(new RadTreeNodeEventArgs(node));
            }
            foreach (RadTreeNode child in node.Nodes)
            {
                this.InitializeNode(child);
            }
        }

        protected override void PerformDataBinding(IEnumerable data)
        {
            base.PerformDataBinding(data);
            if (data == null)
            {
                return;
            }

            this.savedNodes = null;
            if (!this.AppendDataBoundItems)
            {
                this.nodes.Clear();
            }

            string idField = this.DataFieldID;
            string parentField = this.DataFieldParentID;

            List<object> items = new List<object>();
            foreach (object item in data)
            {
                items.Add(item);
            }

            // Records are grouped under their parent id; a record whose parent is empty or not
            // among the ids is a root.
            HashSet<object> ids = new HashSet<object>();
            if (!String.IsNullOrEmpty(idField))
            {
                foreach (object item in items)
                {
                    object id = GetFieldValue(item, idField);
                    if (id != null)
                    {
                        ids.Add(id);
                    }
                }
            }

            List<object> roots = new List<object>();
            Dictionary<object, List<object>> children = new Dictionary<object, List<object>>();
            foreach (object item in items)
            {
                object parentId = String.IsNullOrEmpty(parentField) ? null : GetFieldValue(item, parentField);
                if (parentId == null || !ids.Contains(parentId))
                {
                    roots.Add(item);
                }
                else
                {
                    List<object> list;
                    if (!children.TryGetValue(parentId, out list))
                    {
                        list = new List<object>();
                        children.Add(parentId, list);
                    }
                    list.Add(item);
                }
            }

            this.BindLevel(this.nodes, roots, children, idField, 1, new HashSet<object>());
        }

        private void BindLevel(RadTreeNodeCollection target, List<object> items, Dictionary<object, List<object>> children,
            string idField, int depth, HashSet<object> bound)
        {
            int maxDepth = this.MaxDataBindDepth;
            if (maxDepth >= 0 && depth > maxDepth)
            {
                return;
            }

            foreach (object item in items)
            {
                object id = String.IsNullOrEmpty(idField) ? null : GetFieldValue(item, idField);
                if (id != null && !bound.Add(id))
                {
                    // A record reached twice (a cycle in the parent links) is bound only once.
                    continue;
                }

                RadTreeNode node = new RadTreeNode();
                node.DataItem = item;
                node.Text = String.IsNullOrEmpty(this.DataTextField)
                    ? Convert.ToString(item, CultureInfo.CurrentCulture)
                    : DataBinder.GetPropertyValue(item, this.DataTextField, null);
                node.Value = String.IsNullOrEmpty(this.DataValueField)
                    ? node.Text
                    : DataBinder.GetPropertyValue(item, this.DataValueField, null);
                target.Add(node);
                node.DataBind();
                this.OnNodeDataBound(new RadTreeNodeEventArgs(node));

                List<object> childItems;
                if (id != null && children.TryGetValue(id, out childItems))
                {
                    this.BindLevel(node.Nodes, childItems, children, idField, depth + 1, bound);
                }
            }
        }

        private static object GetFieldValue(object item, string field)
        {
            object value = DataBinder.GetPropertyValue(item, field);
            return value == DBNull.Value ? null : value;
        }

        protected override void CreateChildControls()
        {
            this.EnsureNodesRestored();
        }

        protected override Control FindControl(string id, int pathOffset)
        {
            this.EnsureNodesRestored();
            return base.FindControl(id, pathOffset);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            this.EnsureNodesRestored();

            string onClientLoad = this.OnClientLoad;
            if (this.Page != null && !String.IsNullOrEmpty(onClientLoad))
            {
                string script = String.Format(CultureInfo.InvariantCulture,
                    "if (typeof({0}) == 'function') {{ {0}(document.getElementById('{1}')); }}",
                    onClientLoad, this.ClientID);
                this.Page.ClientScript.RegisterStartupScript(typeof(RadTreeView), this.ClientID, script, true);
            }
        }

        /// <summary>
        /// Rebuilds the nodes saved in view state, unless the page has already put nodes in the tree
        /// in this request (then the saved ones are dropped).
        /// </summary>
        private void EnsureNodesRestored()
        {
            object[] saved = this.savedNodes;
            if (saved == null)
            {
                return;
            }
            this.savedNodes = null;
            if (this.nodes.Count == 0)
            {
                RestoreNodes(this.nodes, saved);
            }
        }

        private static void RestoreNodes(RadTreeNodeCollection target, object[] saved)
        {
            foreach (object[] state in saved)
            {
                RadTreeNode node = new RadTreeNode();
                node.ID = (string)state[0];
                node.Text = (string)state[1];
                node.Value = (string)state[2];
                node.NavigateUrl = (string)state[3];
                node.Expanded = (bool)state[4];
                node.Selected = (bool)state[5];
                node.Visible = (bool)state[6];
                target.Add(node);
                RestoreNodes(node.Nodes, (object[])state[7]);
            }
        }

        private static object[] SaveNodes(RadTreeNodeCollection source)
        {
            object[] saved = new object[source.Count];
            for (int i = 0; i < source.Count; i++)
            {
                RadTreeNode node = source[i];
                saved[i] = new object[]
                {
                    node.ID, node.Text, node.Value, node.NavigateUrl, node.Expanded, node.Selected,
                    node.OwnVisible, SaveNodes(node.Nodes)
                };
            }
            return saved;
        }

        private static void CollectNodes(RadTreeNodeCollection source, List<RadTreeNode> list)
        {
            foreach (RadTreeNode node in source)
            {
                list.Add(node);
                CollectNodes(node.Nodes, list);
            }
        }

        protected override object SaveViewState()
        {
            object baseState = base.SaveViewState();
            object nodeState = this.nodes.Count > 0 ? SaveNodes(this.nodes) : this.savedNodes;
            if (baseState == null && nodeState == null)
            {
                return null;
            }
            return new Pair(baseState, nodeState);
        }

        protected override void LoadViewState(object savedState)
        {
            Pair pair = savedState as Pair;
            if (pair == null)
            {
                base.LoadViewState(savedState);
                return;
            }
            base.LoadViewState(pair.First);
            this.savedNodes = (object[])pair.Second;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, this.ShowLineImages ? "rtUL rtLines" : "rtUL");
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (RadTreeNode node in this.nodes)
            {
                node.RenderControl(writer);
            }
            writer.RenderEndTag();
        }

        private string GetString(string key)
        {
            return (string)this.ViewState[key] ?? String.Empty;
        }

        private void SetDataProperty(string key, object value)
        {
            this.ViewState[key] = value;
            if (this.Initialized)
            {
                this.OnDataPropertyChanged();
            }
        }
    }

    /// <summary>
    /// A node of a <see cref="RadTreeView"/>: a naming container holding the instantiated node
    /// template (if any) followed by its child nodes. Renders a list item with its text (a link
    /// when <see cref="NavigateUrl"/> is set) and, when it has children, a nested list that
    /// <see cref="Expanded"/> shows or hides.
    /// </summary>
    [ParseChildren(true), PersistChildren(false)]
    public class RadTreeNode : Control, INamingContainer
    {
        private readonly RadTreeNodeCollection nodes;
        private string text = String.Empty;
        private string value = String.Empty;
        private string navigateUrl = String.Empty;
        private bool expanded;
        private bool selected;
        private bool ownVisible = true;
        private object dataItem;
        private Control templateHolder;

        public RadTreeNode()
        {
            this.nodes = new RadTreeNodeCollection(null, this);
        }

        public RadTreeNode(string text, string value)
            : this()
        {
            this.Text = text;
            this.Value = value;
        }

        /// <summary>The text shown for the node.</summary>
        public string Text
        {
            get { return this.text; }
            set { this.text = value ?? String.Empty; }
        }

        /// <summary>The value of the node, not shown.</summary>
        public string Value
        {
            get { return this.value; }
            set { this.value = value ?? String.Empty; }
        }

        /// <summary>The URL the node's text links to; no link when empty.</summary>
        public string NavigateUrl
        {
            get { return this.navigateUrl; }
            set { this.navigateUrl = value ?? String.Empty; }
        }

        /// <summary>Whether the child nodes are shown.</summary>
        public bool Expanded
        {
            get { return this.expanded; }
            set { this.expanded = value; }
        }

        /// <summary>Whether the node is marked as the selected one.</summary>
        public bool Selected
        {
            get { return this.selected; }
            set { this.selected = value; }
        }

        public override bool Visible
        {
            get { return base.Visible; }
            set
            {
                base.Visible = value;
                this.ownVisible = value;
            }
        }

        /// <summary>The data item the node was bound from, during data binding only.</summary>
        [Browsable(false)]
        public object DataItem
        {
            get { return this.dataItem; }
            internal set { this.dataItem = value; }
        }

        /// <summary>The child nodes.</summary>
        [Browsable(false), PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public RadTreeNodeCollection Nodes
        {
            get { return this.nodes; }
        }

        /// <summary>The parent node, or null for a root node.</summary>
        [Browsable(false)]
        public RadTreeNode ParentNode
        {
            get { return this.Collection == null ? null : this.Collection.OwnerNode; }
        }

        /// <summary>The collection the node belongs to.</summary>
        internal RadTreeNodeCollection Collection { get; set; }

        /// <summary>Set once the tree has instantiated its template and raised NodeCreated.</summary>
        internal bool IsCreated { get; set; }

        /// <summary>The node's own visibility, whatever its parents'.</summary>
        internal bool OwnVisible
        {
            get { return this.ownVisible; }
        }

        /// <summary>The node's template content sits in a holder kept first among its controls.</summary>
        internal int ChildNodesOffset
        {
            get { return this.templateHolder == null ? 0 : 1; }
        }

        /// <summary>The tree the node is in, or null.</summary>
        internal RadTreeView TreeView
        {
            get { return this.Collection == null ? null : this.Collection.Tree; }
        }

        internal void InstantiateTemplate(ITemplate template)
        {
            this.templateHolder = new Control();
            this.Controls.AddAt(0, this.templateHolder);
            template.InstantiateIn(this.templateHolder);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, this.selected ? "rtLI rtSelected" : "rtLI");
            writer.RenderBeginTag(HtmlTextWriterTag.Li);

            bool hasVisibleChildren = false;
            foreach (RadTreeNode child in this.nodes)
            {
                hasVisibleChildren |= child.OwnVisible;
            }

            if (hasVisibleChildren)
            {
                // The toggle shows or hides the nested list, which is the item's last element.
                writer.AddAttribute(HtmlTextWriterAttribute.Class, this.expanded ? "rtMinus" : "rtPlus");
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick,
                    "var u=this.parentNode.lastChild;while(u.nodeType!=1){u=u.previousSibling;}" +
                    "var show=u.style.display=='none';" +
                    "u.style.display=show?'':'none';this.className=show?'rtMinus':'rtPlus';");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.RenderEndTag();
            }

            if (this.templateHolder != null)
            {
                this.templateHolder.RenderControl(writer);
            }
            else
            {
                if (!String.IsNullOrEmpty(this.navigateUrl))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, this.ResolveClientUrl(this.navigateUrl));
                }
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "rtIn");
                writer.RenderBeginTag(String.IsNullOrEmpty(this.navigateUrl) ? HtmlTextWriterTag.Span : HtmlTextWriterTag.A);
                writer.WriteEncodedText(this.text);
                writer.RenderEndTag();
            }

            if (hasVisibleChildren)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "rtUL");
                if (!this.expanded)
                {
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
                }
                writer.RenderBeginTag(HtmlTextWriterTag.Ul);
                foreach (RadTreeNode child in this.nodes)
                {
                    child.RenderControl(writer);
                }
                writer.RenderEndTag();
            }

            writer.RenderEndTag();
        }
    }

    /// <summary>
    /// The nodes of a tree or of a node. Adding a node also adds it to the owner's controls and,
    /// once the owner is in a tree, lets the tree set the node up.
    /// </summary>
    public class RadTreeNodeCollection : Collection<RadTreeNode>
    {
        private readonly RadTreeView ownerTree;
        private readonly RadTreeNode ownerNode;

        internal RadTreeNodeCollection(RadTreeView ownerTree, RadTreeNode ownerNode)
        {
            this.ownerTree = ownerTree;
            this.ownerNode = ownerNode;
        }

        internal RadTreeNode OwnerNode
        {
            get { return this.ownerNode; }
        }

        internal RadTreeView Tree
        {
            get { return this.ownerTree ?? this.ownerNode.TreeView; }
        }

        private Control Owner
        {
            get { return (Control)this.ownerTree ?? this.ownerNode; }
        }

        private int Offset
        {
            get { return this.ownerNode == null ? 0 : this.ownerNode.ChildNodesOffset; }
        }

        /// <summary>The first node in this collection (not its descendants) with the given value, or null.</summary>
        public RadTreeNode FindNodeByValue(string value)
        {
            foreach (RadTreeNode node in this)
            {
                if (node.Value == value)
                {
                    return node;
                }
            }
            return null;
        }

        protected override void InsertItem(int index, RadTreeNode item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (item.Collection != null)
            {
                item.Collection.Remove(item);
            }

            if (String.IsNullOrEmpty(item.ID))
            {
                item.ID = this.NewNodeId();
            }

            base.InsertItem(index, item);
            item.Collection = this;
            this.Owner.Controls.AddAt(this.Offset + index, item);

            RadTreeView tree = this.Tree;
            if (tree != null)
            {
                tree.InitializeNode(item);
            }
        }

        protected override void RemoveItem(int index)
        {
            RadTreeNode item = this[index];
            base.RemoveItem(index);
            item.Collection = null;
            this.Owner.Controls.Remove(item);
        }

        protected override void SetItem(int index, RadTreeNode item)
        {
            this.RemoveItem(index);
            this.InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            while (this.Count > 0)
            {
                this.RemoveItem(this.Count - 1);
            }
        }

        /// <summary>Node ids are unique among siblings and saved with the nodes, so postbacks find them again.</summary>
        private string NewNodeId()
        {
            int number = this.Count;
            while (true)
            {
                string id = "n" + number.ToString(CultureInfo.InvariantCulture);
                bool used = false;
                foreach (RadTreeNode node in this)
                {
                    if (node.ID == id)
                    {
                        used = true;
                        break;
                    }
                }
                if (!used)
                {
                    return id;
                }
                number++;
            }
        }
    }
}
