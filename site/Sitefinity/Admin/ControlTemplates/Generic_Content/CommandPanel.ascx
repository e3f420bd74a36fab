<%@ Control Language="C#" %><div id="commands" runat="server">
    <asp:Panel ID="providersPanel" runat="server"><asp:DropDownList ID="providersList" runat="server" AutoPostBack="true" /></asp:Panel>
    <asp:LinkButton ID="contentViewButton" runat="server" Text="Content" />
    <asp:LinkButton ID="commentsLink" runat="server" Text="Comments" />
    <asp:LinkButton ID="tagsView" runat="server" Text="Tags" />
    <asp:LinkButton ID="categoriesView" runat="server" Text="Categories" />
    <asp:LinkButton ID="permissionViewButton" runat="server" Text="Permissions" />
</div>
