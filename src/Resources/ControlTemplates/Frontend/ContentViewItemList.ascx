<%@ Control Language="C#" LinePragmas="false" %>
<asp:Repeater ID="contentList" runat="server">
    <HeaderTemplate><ul class="sf_contentList"></HeaderTemplate>
    <ItemTemplate>
        <li>
            <h3><asp:HyperLink ID="Title" runat="server" /></h3>
            <p class="sf_postDate"><asp:Literal ID="Publication_Date" runat="server" /></p>
            <div class="sf_summary"><asp:Literal ID="Content" runat="server" /></div>
        </li>
    </ItemTemplate>
    <FooterTemplate></ul></FooterTemplate>
</asp:Repeater>
<div class="sf_pager"><asp:PlaceHolder ID="pager" runat="server" /></div>
