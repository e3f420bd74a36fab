<%@ Control Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<%@ Register TagPrefix="site" Namespace="Site" %>
<div class="controlPanelList">
    <sf:MessageControl ID="message" runat="server" />
    <h2 id="gridTitle" runat="server" visible="false"><asp:Literal ID="title" runat="server" /></h2>
    <asp:PlaceHolder ID="emptyWindow" runat="server">
        <p class="empty">There are no items yet. <asp:LinkButton ID="createNewEmpty" runat="server" Text="Create the first one" /></p>
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="fullWindow" runat="server">
        <p><asp:LinkButton ID="createNewButton" runat="server" Text="Create a new item" /></p>
        <p>
            <asp:DropDownList ID="searchField" runat="server" />
            <asp:TextBox ID="searchWords" runat="server" />
            <asp:Button ID="searchButton" runat="server" Text="Search" />
        </p>
        <site:KeyedGridView ID="itemsGrid" runat="server" AutoGenerateColumns="false" AllowPaging="true" AllowSorting="true" PageSize="20" CssClass="itemsGrid">
            <Columns>
                <asp:ButtonField CommandName="Select" Text="Edit" />
                <asp:TemplateField>
                    <ItemTemplate><asp:LinkButton ID="cmdDelete" runat="server" CommandName="Delete" Text="Delete" CssClass="gridActions delete" /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Name" SortExpression="Name">
                    <ItemTemplate><asp:LinkButton ID="viewItem" runat="server" CommandName="View" CommandArgument="<%# Container.DisplayIndex %>" Text='<%# Server.HtmlEncode(Convert.ToString(((Telerik.Cms.Engine.IContent)Container.DataItem).GetMetaData("Name"))) %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Author" SortExpression="Author">
                    <ItemTemplate><%# Server.HtmlEncode(Convert.ToString(((Telerik.Cms.Engine.IContent)Container.DataItem).GetMetaData("Author"))) %></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Status">
                    <ItemTemplate><asp:Literal ID="statusMessage" runat="server" /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Comments">
                    <ItemTemplate><asp:LinkButton ID="showComments" runat="server" CommandName="ShowComments" CommandArgument='<%# ((Telerik.Cms.Engine.IContent)Container.DataItem).ID %>' Text="Comments" /></ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </site:KeyedGridView>
    </asp:PlaceHolder>
</div>
