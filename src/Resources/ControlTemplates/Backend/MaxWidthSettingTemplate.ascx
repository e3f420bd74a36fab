<%@ Control Language="C#" LinePragmas="false" %>
<div class="sf_maxWidthSetting">
    <asp:CheckBox ID="visibilityCheckBox" runat="server" />
    <asp:Label ID="settingTitle" runat="server" />
    <asp:Panel ID="container" runat="server">
        <asp:Label runat="server" AssociatedControlID="MaxWidth" Text="Width (pixels):" /> <asp:TextBox ID="MaxWidth" runat="server" Columns="5" />
    </asp:Panel>
</div>
