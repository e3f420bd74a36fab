<%@ Page Language="C#" %>
<script runat="server">
    // The host's search page: the index named by "index" (by default the module's "Content"), its
    // view control, and the items that contain every word of the query "q".
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        Telerik.Framework.Search.SearchIndex index = Telerik.Framework.Search.SearchService.GetIndex(Request.QueryString["index"] ?? "Content");
        if (index == null)
            throw new HttpException(404, "No such index.");
        View.Controls.Add(index.CreateView());
        Results.DataSource = index.Search(Request.QueryString["q"] ?? string.Empty);
        Results.DataBind();
    }
</script>
<!DOCTYPE html>
<html>
<head>
    <title>Search</title>
</head>
<body>
    <h1>Search</h1>
    <form action="Search.aspx" method="get">
        <input type="text" name="q" value="<%= Server.HtmlEncode(Request.QueryString["q"]) %>" />
        <input type="submit" value="Search" />
    </form>
    <asp:PlaceHolder ID="View" runat="server" />
    <ul class="results">
        <asp:Repeater ID="Results" runat="server">
            <ItemTemplate>
                <li><a href="<%# ResolveUrl((string)Eval("Path")) %>"><%# Server.HtmlEncode((string)Eval("Text")) %></a></li>
            </ItemTemplate>
        </asp:Repeater>
    </ul>
</body>
</html>
