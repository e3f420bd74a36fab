<%@ Page Language="C#" Inherits="Telerik.Cms.Web.CmsPage" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="Telerik.Cms.Engine" %>
<%@ Register TagPrefix="sfTags" Namespace="Telerik.Cms.Engine.WebControls.Tags" Assembly="Telerik.Cms.Engine" %>
<%@ Register TagPrefix="sfCat" Namespace="Telerik.Cms.Engine.WebControls.Categories" Assembly="Telerik.Cms.Engine" %>
<script runat="server">
    // The news page: the published items, newest first, narrowed by the month or year (Year,
    // Month), the tag (CntTagID) or the category (CntCatID) in the query, as the archive, tag and
    // category links give them, or by the first letter of their names; with CntItem, one item and
    // its comments.
    protected void Page_Init(object sender, EventArgs e)
    {
        // The channel of the feed provider Content_Feeds (web.config, rssProviders).
        newsFeed.Channels = new Guid[] { new Guid("6b1f3e2a-9c4d-4e7b-8a15-2d9e0c7f4b31") };
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        Guid id;
        if (Guid.TryParse(Request.QueryString[ContentManager.ContentItemKey], out id))
        {
            itemContent.ContentID = id;
            comments.ParentID = id;
        }
        else
            itemView.Visible = false;
        if (!IsPostBack)
            BindItems(null);
    }

    protected void Letters_Command(object sender, CommandEventArgs e)
    {
        BindItems((string)e.CommandArgument);
    }

    private void BindItems(string letter)
    {
        ContentManager manager = new ContentManager();
        List<IMetaSearchInfo> filter = new List<IMetaSearchInfo>();
        int year, month;
        if (int.TryParse(Request.QueryString["Year"], out year))
        {
            bool oneMonth = int.TryParse(Request.QueryString["Month"], out month) && month > 0;
            DateTime from = new DateTime(year, oneMonth ? month : 1, 1);
            filter.Add(new MetaSearchInfo(MetaValueTypes.DateTime, "Publication_Date", from, SearchCondition.GreaterOrEqual));
            filter.Add(new MetaSearchInfo(MetaValueTypes.DateTime, "Publication_Date", oneMonth ? from.AddMonths(1) : from.AddYears(1), SearchCondition.LessThen));
        }
        Guid id;
        ICategory category = Guid.TryParse(Request.QueryString[ContentManager.CategoryKey], out id) ? manager.GetCategory(id) : null;
        if (category != null)
            filter.AddRange(manager.GetFilter("Category=" + category.CategoryName));
        // One letter narrows the list; the last link ("All") shows every item again.
        if (letter != null && letter.Length == 1)
            filter.Add(new MetaSearchInfo(MetaValueTypes.ShortText, "Name", letter + "%", SearchCondition.Like));
        ITag tag = Guid.TryParse(Request.QueryString[ContentManager.TagKey], out id) ? manager.GetTag(id) : null;
        items.DataSource = manager.GetContent(0, 0, "Publication_Date DESC", tag == null ? null : tag.TagName,
            ContentStatus.Published, null, null, filter.ToArray());
        items.DataBind();
    }

    protected string ItemUrl(object item)
    {
        return "News.aspx?" + ContentManager.ContentItemKey + "=" + ((IContent)item).ID;
    }

    protected string ItemText(object item, string format)
    {
        return HttpUtility.HtmlEncode(string.Format(format, ((IContent)item).GetMetaData("Name"), ((IContent)item).GetMetaData("Publication_Date")));
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>News</title>
</head>
<body>
    <form id="form1" runat="server">
        <sfGc:HeaderLinks ID="headerLinks" runat="server" />
        <h1>News</h1>
        <p><sfGc:RssContent ID="newsFeed" runat="server" Text="News feed" SortExpression="Publication_Date DESC"
            ChannelTitle="Harbour news" ChannelDescription="The latest news of the harbour" /></p>
        <div id="letters"><sfGc:ContentAlphabetLinks ID="letters" runat="server" OnLetterCommand="Letters_Command" /></div>
        <div id="items">
            <asp:Repeater ID="items" runat="server">
                <HeaderTemplate><ul class="newsItems"></HeaderTemplate>
                <ItemTemplate><li><a href="<%# ItemUrl(Container.DataItem) %>"><%# ItemText(Container.DataItem, "{0}") %></a> <%# ItemText(Container.DataItem, "{1:d MMM yyyy}") %></li></ItemTemplate>
                <FooterTemplate></ul></FooterTemplate>
            </asp:Repeater>
        </div>
        <asp:PlaceHolder ID="itemView" runat="server">
            <div id="item"><sfGc:GenericContent ID="itemContent" runat="server" /></div>
            <div id="comments"><sfGc:CommentsList ID="comments" runat="server" /></div>
        </asp:PlaceHolder>
        <div id="archiveTree"><sfGc:ContentArchive ID="archiveTree" runat="server" ControlTitle="Archive" DisplayContentCount="true" IsExpandedList="false" /></div>
        <div id="archiveList"><sfGc:ContentArchive ID="archiveList" runat="server" ArchiveMode="DropDownList" DisplayContentCount="true" /></div>
        <div id="oldArchive"><sfGc:ArchiveBase ID="oldArchive" runat="server" DisplayContentCount="true" /></div>
        <div id="tagsList"><sfTags:TagsList ID="tagsList" runat="server" ControlTitle="Tags" DefaultDisplayMode="List" TaggedContentUrl="~/News.aspx" /></div>
        <div id="tagsCloud"><sfTags:TagsList ID="tagsCloud" runat="server" DefaultDisplayMode="Cloud" TaggedContentUrl="~/News.aspx" /></div>
        <div id="categoriesTree"><sfCat:CategoriesTree ID="categoriesTree" runat="server" Title="Categories" CategoryContentUrl="~/News.aspx" /></div>
        <div id="categoriesList"><sfCat:CategoriesList ID="categoriesList" runat="server" CategoryContentUrl="~/News.aspx" /></div>
    </form>
</body>
</html>
