<%@ Control Language="C#" LinePragmas="false" %>
<%@ Import Namespace="Telerik.Cms.Engine" %>
<%@ Import Namespace="Telerik.Cms.Engine.WebControls.Admin" %>
<script runat="server">
    // Shows the comment whose id is in the query string ("Param"), read through the manager of the
    // comments view that holds this preview.
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        Control host = Parent;
        while (host != null && !(host is IGenericContentHost))
            host = host.Parent;
        string id = Request.QueryString["Param"];
        IComment comment = null;
        if (host != null && !string.IsNullOrEmpty(id))
            comment = ((IGenericContentHost)host).Manager.GetComment(new Guid(id));
        System.Collections.Specialized.NameValueCollection query = HttpUtility.ParseQueryString(Request.QueryString.ToString());
        query.Remove("View1");
        query.Remove("Param");
        backLink.NavigateUrl = Request.Path + "?" + query.ToString();
        commentPanel.Visible = comment != null;
        if (comment == null)
            return;
        query["View1"] = "CommentsEdit";
        query["Param"] = id;
        editLink.NavigateUrl = Request.Path + "?" + query.ToString();
        author.Text = comment.Author;
        email.Text = comment.Email;
        webSite.Text = comment.WebSite;
        date.Text = comment.GetCreationDate().ToString("g");
        status.Text = comment.Visible ? "visible" : "hidden";
        text.Text = comment.Text;
    }
</script>
<div class="sf_commentsPreview">
    <p><asp:HyperLink ID="backLink" runat="server" Text="Back to the comments" /></p>
    <asp:PlaceHolder ID="commentPanel" runat="server">
        <p class="sf_commentInfo"><asp:Literal ID="author" runat="server" Mode="Encode" />
            (<asp:Literal ID="email" runat="server" Mode="Encode" />, <asp:Literal ID="webSite" runat="server" Mode="Encode" />)
            on <asp:Literal ID="date" runat="server" />, <asp:Literal ID="status" runat="server" /></p>
        <div class="sf_commentText"><asp:Literal ID="text" runat="server" /></div>
        <p><asp:HyperLink ID="editLink" runat="server" Text="Edit" /></p>
    </asp:PlaceHolder>
</div>
