<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<div class="sf_commentsEdit">
    <sf:MessageControl ID="messageCtrl" runat="server" />
    <p><asp:HyperLink ID="backButton" runat="server" Text="Back to the comments" /></p>
    <h3>Edit the comment on <asp:HyperLink ID="parentLink" runat="server" Text="the item" /></h3>
    <p><asp:Label ID="commentLabel" runat="server" AssociatedControlID="commentTxt" Text="Comment" /></p>
    <telerik:RadEditor ID="commentTxt" runat="server" />
    <p><asp:Label ID="authorLabel" runat="server" AssociatedControlID="authorTxt" Text="Author" />
        <asp:TextBox ID="authorTxt" runat="server" /></p>
    <p><asp:Label ID="emailLabel" runat="server" AssociatedControlID="emailTxt" Text="E-mail" />
        <asp:TextBox ID="emailTxt" runat="server" /></p>
    <p><asp:Label ID="webSiteLabel" runat="server" AssociatedControlID="webSiteTxt" Text="Web site" />
        <asp:TextBox ID="webSiteTxt" runat="server" /></p>
    <asp:RadioButtonList ID="visibleComment" runat="server" RepeatDirection="Horizontal">
        <asp:ListItem Value="Visible" Text="Visible" />
        <asp:ListItem Value="Hidden" Text="Hidden" />
    </asp:RadioButtonList>
    <p><asp:Button ID="saveBtn" runat="server" Text="Save" /> or <asp:HyperLink ID="cancelBtn" runat="server" Text="cancel" /></p>
</div>
