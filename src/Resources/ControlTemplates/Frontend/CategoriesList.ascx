<%@ Control Language="C#" LinePragmas="false" %>
<div class="sf_categories">
    <h2 class="sf_controlTitle"><asp:Literal ID="controlTitle" runat="server" /></h2>
    <asp:Repeater ID="categoriesRepeater" runat="server">
        <HeaderTemplate><ul class="sf_categoriesList"></HeaderTemplate>
        <ItemTemplate><li><asp:HyperLink ID="categoryLink" runat="server" /> (<asp:Literal ID="categoryContentCount" runat="server" />)</li></ItemTemplate>
        <FooterTemplate></ul></FooterTemplate>
    </asp:Repeater>
</div>
