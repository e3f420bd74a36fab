<%@ Control Language="C#" %>
<%-- A list template of ContentView (the designer's mode "Titles only"): the items' titles. --%>
<asp:Repeater ID="contentList" runat="server">
    <HeaderTemplate><ul class="sf_titles"></HeaderTemplate>
    <ItemTemplate><li><asp:HyperLink ID="Title" runat="server" /></li></ItemTemplate>
    <FooterTemplate></ul></FooterTemplate>
</asp:Repeater>
<div class="sf_pager"><asp:PlaceHolder ID="pager" runat="server" /></div>
