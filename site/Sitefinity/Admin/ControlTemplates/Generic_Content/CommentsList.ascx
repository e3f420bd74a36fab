<%@ Control Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<%@ Register TagPrefix="site" Namespace="Site" %>
<div class="commentsList">
    <sf:MessageControl ID="messageCtrl" runat="server" />
    <h2>Comments</h2>
    <asp:PlaceHolder ID="emptyWindow" runat="server"><p class="empty">There are no comments.</p></asp:PlaceHolder>
    <asp:PlaceHolder ID="fullWindow" runat="server">
        <p>
            <asp:DropDownList ID="searchField" runat="server">
                <asp:ListItem Value="Author" Text="Author" />
                <asp:ListItem Value="Text" Text="Text" />
            </asp:DropDownList>
            <asp:TextBox ID="searchWords" runat="server" />
            <asp:Button ID="searchButton" runat="server" Text="Search" />
        </p>
        <p>
            Selected comments:
            <asp:LinkButton ID="markAsReadBulk" runat="server" Text="Mark as read" />
            <asp:LinkButton ID="hideBulk" runat="server" Text="Hide" />
            <asp:LinkButton ID="makeVisibleBulk" runat="server" Text="Show" />
            <asp:LinkButton ID="reportAsSpam" runat="server" Text="Report as spam" />
            <asp:LinkButton ID="deleteBulk" runat="server" Text="Delete" />
        </p>
        <site:KeyedGridView ID="commentsGrid" runat="server" AutoGenerateColumns="false" DataKeyNames="ID" CssClass="commentsGrid">
            <Columns>
                <asp:TemplateField>
                    <ItemTemplate>
                        <asp:CheckBox ID="rowCheck" runat="server" />
                        <asp:LinkButton ID="editComment" runat="server" CommandName="Select" Text="Edit" />
                        <span id="emHide" runat="server">
                            <asp:LinkButton ID="hide" runat="server" Text="Hide" Visible="false" />
                            <asp:LinkButton ID="makeVisible" runat="server" Text="Show" Visible="false" />
                        </span>
                    </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <ItemTemplate><asp:LinkButton ID="deleteComment" runat="server" CommandName="Delete" Text="Delete" /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Comment">
                    <ItemTemplate>
                        <em id="emStart" runat="server">New:</em>
                        <asp:Literal ID="cmntText" runat="server" Mode="Encode" />
                        <asp:LinkButton ID="readComment" runat="server" Text="Mark as read" />
                    </ItemTemplate>
                </asp:TemplateField>
                <asp:BoundField HeaderText="Author" DataField="Author" />
                <asp:TemplateField HeaderText="On">
                    <ItemTemplate><asp:LinkButton ID="parentItemLink" runat="server" CommandName="SelectParent" Text="Item" /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Status">
                    <ItemTemplate><asp:Literal ID="visStatus" runat="server" /></ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </site:KeyedGridView>
    </asp:PlaceHolder>
</div>
