<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<script runat="server">
    // The address of a comment's preview: this page with the comments view showing the preview.
    protected string PreviewUrl(object id)
    {
        System.Collections.Specialized.NameValueCollection query = HttpUtility.ParseQueryString(Request.QueryString.ToString());
        query["View1"] = "CommentsPreview";
        query["Param"] = id.ToString();
        return Request.Path + "?" + query.ToString();
    }
</script>
<div class="sf_commentsList">
    <sf:MessageControl ID="messageCtrl" runat="server" />
    <div class="sf_search">
        Search comments by
        <asp:DropDownList ID="searchField" runat="server">
            <asp:ListItem Value="Text" Text="text" />
            <asp:ListItem Value="Author" Text="author" />
            <asp:ListItem Value="Email" Text="e-mail" />
            <asp:ListItem Value="WebSite" Text="web site" />
            <asp:ListItem Value="IpAddress" Text="IP address" />
        </asp:DropDownList>
        for <asp:TextBox ID="searchWords" runat="server" />
        <asp:Button ID="searchButton" runat="server" Text="Search" />
    </div>
    <asp:PlaceHolder ID="fullWindow" runat="server">
        <div class="sf_toolbar">
            With the selected comments:
            <asp:LinkButton ID="markAsReadBulk" runat="server" Text="Mark as read" />
            <asp:LinkButton ID="hideBulk" runat="server" Text="Hide" />
            <asp:LinkButton ID="makeVisibleBulk" runat="server" Text="Show" />
            <asp:LinkButton ID="reportAsSpam" runat="server" Text="Report as spam" />
            <asp:LinkButton ID="deleteBulk" runat="server" Text="Delete" />
        </div>
    </asp:PlaceHolder>
    <asp:GridView ID="commentsGrid" runat="server" DataKeyNames="ID" AutoGenerateColumns="false" AllowPaging="true" PageSize="20" CssClass="sf_commentsGrid" GridLines="None">
        <Columns>
            <asp:TemplateField HeaderText="Status">
                <ItemTemplate>
                    <asp:Literal ID="visStatus" runat="server" />
                    <em id="emHide" runat="server">
                        <asp:LinkButton ID="hide" runat="server" Text="Hide" Visible="false" />
                        <asp:LinkButton ID="makeVisible" runat="server" Text="Show" Visible="false" />
                    </em>
                </ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <ItemTemplate>
                    <asp:LinkButton ID="deleteComment" runat="server" CommandName="Delete" Text="Delete" />
                </ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <ItemTemplate>
                    <asp:CheckBox ID="rowCheck" runat="server" />
                </ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField HeaderText="Comment">
                <ItemTemplate>
                    <asp:PlaceHolder ID="emStart" runat="server"><strong></asp:PlaceHolder><asp:Literal ID="cmntText" runat="server" Mode="Encode" /><asp:PlaceHolder ID="emEnd" runat="server"></strong></asp:PlaceHolder>
                    <br />
                    <asp:HyperLink ID="previewComment" runat="server" Text="View" NavigateUrl='<%# PreviewUrl(Eval("ID")) %>' />
                    <asp:HyperLink ID="editComment" runat="server" Text="Edit" />
                    <asp:LinkButton ID="readComment" runat="server" Text="Mark as read" />
                </ItemTemplate>
            </asp:TemplateField>
            <asp:BoundField HeaderText="Author" DataField="Author" />
            <asp:TemplateField HeaderText="On">
                <ItemTemplate>
                    <asp:HyperLink ID="parentItemLink" runat="server" />
                </ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField HeaderText="Date">
                <ItemTemplate><%# ((Telerik.Cms.Engine.IComment)Container.DataItem).GetCreationDate().ToString("g") %></ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
    <asp:PlaceHolder ID="emptyWindow" runat="server">
        <p class="sf_empty">There are no comments.</p>
    </asp:PlaceHolder>
</div>
