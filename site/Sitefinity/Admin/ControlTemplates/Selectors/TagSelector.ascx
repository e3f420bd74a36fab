<%@ Control Language="C#" %>
<%-- The template of TagSelector: the tags of the provider, each with its check box. --%>
<asp:Panel ID="repeaterPanel" runat="server" CssClass="sf_tagSelector">
    <asp:Repeater ID="repeater" runat="server">
        <HeaderTemplate><ul></HeaderTemplate>
        <ItemTemplate><li><asp:CheckBox ID="selectedCheckbox" runat="server" /> <asp:Label ID="tagName" runat="server" /></li></ItemTemplate>
        <FooterTemplate></ul></FooterTemplate>
    </asp:Repeater>
</asp:Panel>
