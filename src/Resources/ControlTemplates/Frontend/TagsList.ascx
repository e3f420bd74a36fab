<%@ Control Language="C#" LinePragmas="false" %>
<div class="sf_tags">
    <h2 class="sf_controlTitle"><asp:Literal ID="controlTitle" runat="server" /></h2>
    <p class="sf_tagsViews">
        <asp:LinkButton ID="displayListLink" runat="server" Text="All tags" />
        <asp:LinkButton ID="displayCloudLink" runat="server" Text="Tag cloud" />
    </p>
    <asp:Repeater ID="tagsRepeaterList" runat="server">
        <HeaderTemplate><ul class="sf_tagsList"></HeaderTemplate>
        <ItemTemplate><li><asp:HyperLink ID="tagLink" runat="server" /> (<asp:Literal ID="taggedContentCount" runat="server" />)</li></ItemTemplate>
        <FooterTemplate></ul></FooterTemplate>
    </asp:Repeater>
    <asp:Repeater ID="tagsRepeaterCloud" runat="server">
        <HeaderTemplate><p class="sf_tagsCloud"></HeaderTemplate>
        <ItemTemplate><asp:HyperLink ID="tagLink" runat="server" /></ItemTemplate>
        <SeparatorTemplate> </SeparatorTemplate>
        <FooterTemplate></p></FooterTemplate>
    </asp:Repeater>
</div>
