<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<div class="sf_contentItemsList">
    <sf:MessageControl ID="message" runat="server" />
    <div class="sf_toolbar">
        <asp:HyperLink ID="createNewButton" runat="server" CssClass="sf_createNew"><asp:Literal ID="createNewButtonText" runat="server" /></asp:HyperLink>
        <asp:LinkButton ID="groupOperationsLink" runat="server" CssClass="sf_groupOperations" OnClientClick="return false;">Group operations</asp:LinkButton>
        <asp:LinkButton ID="btnDeleteGroupGrid" runat="server" CssClass="sf_deleteGroup" OnClientClick="return false;">Delete selected</asp:LinkButton>
    </div>
    <div class="sf_search">
        <asp:Label ID="searchFieldLabel" runat="server" AssociatedControlID="searchField" />
        <asp:DropDownList ID="searchField" runat="server" />
        <asp:Label ID="searchWordsLabel" runat="server" AssociatedControlID="searchWords" Text="for" />
        <asp:TextBox ID="searchWords" runat="server" />
        <asp:Button ID="searchButton" runat="server" />
    </div>
    <asp:TextBox ID="FilterExpressionField" runat="server" style="display:none" />
    <asp:HiddenField ID="cultureInfoField" runat="server" />
    <telerik:RadGrid ID="ItemsGrid" runat="server" CssClass="sf_itemsGrid" />
    <asp:PlaceHolder ID="emptyWindow" runat="server">
        <p class="sf_empty">There are no items yet. <asp:HyperLink ID="createNewEmpty" runat="server" Text="Create the first one" /></p>
    </asp:PlaceHolder>
</div>
