<%@ Control Language="C#" LinePragmas="false" %>
<div class="sf_singleItem">
    <h2><asp:Literal ID="Title" runat="server" /></h2>
    <p class="sf_postDate"><asp:Literal ID="Publication_Date" runat="server" /> <asp:Literal ID="Author" runat="server" /></p>
    <div class="sf_content"><asp:Literal ID="Content" runat="server" /></div>
</div>
