<%@ Control Language="C#" %>
<%-- The personal setting of the content module: the provider its admin page opens on. --%>
<p>
    <asp:Label ID="ProviderLabel" runat="server" AssociatedControlID="ProviderDropDownList" Text="Open the content module on the provider" />
    <asp:DropDownList ID="ProviderDropDownList" runat="server" />
    <asp:Button ID="SaveForumButton" runat="server" Text="Save" />
</p>
