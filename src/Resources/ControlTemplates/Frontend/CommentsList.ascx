<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<%@ Register TagPrefix="sfGc" Namespace="Telerik.Cms.Engine.WebControls" Assembly="Telerik.Cms.Engine" %>
<%@ Register TagPrefix="spam" Namespace="Telerik.Web.UI.SpamProtection" Assembly="Telerik.Web.UI" %>
<asp:Repeater ID="commentsRepeater" runat="server">
    <HeaderTemplate>
        <asp:PlaceHolder ID="headerHolder" runat="server"><h2 class="sf_commentsTitle">Comments (<asp:Literal ID="commentsCount" runat="server" />)</h2></asp:PlaceHolder>
        <ol class="sf_commentsList">
    </HeaderTemplate>
    <ItemTemplate>
        <sfGc:CommentItem ID="anonCommentContainer" runat="server" CssClass="sf_comment">
            <Template>
                <p class="sf_commentAuthor">
                    <asp:HyperLink ID="webSiteLink" runat="server" Visible="false" rel="nofollow" /><asp:Literal ID="authorName" runat="server" Visible="false" />,
                    <sf:DateTimeLiteral ID="commentDateLiteral" runat="server" DateFormatString="dd MMM yyyy HH:mm" />
                </p>
                <p class="sf_commentText"><asp:Literal ID="text" runat="server" /></p>
            </Template>
        </sfGc:CommentItem>
    </ItemTemplate>
    <FooterTemplate></ol></FooterTemplate>
</asp:Repeater>
<asp:PlaceHolder ID="moderationHolder" runat="server" Visible="false">
    <p class="sf_commentModeration">Thank you. Your comment will be shown after it is approved.</p>
</asp:PlaceHolder>
<fieldset class="sf_commentForm">
    <legend>Post a comment</legend>
    <p>
        <asp:Label ID="authorLbl" runat="server" AssociatedControlID="authorTxt" Text="Your name" />
        <asp:TextBox ID="authorTxt" runat="server" />
        <asp:RequiredFieldValidator ID="authorVal" runat="server" ControlToValidate="authorTxt" Display="Dynamic" ErrorMessage="Please enter your name." />
    </p>
    <p>
        <asp:Label ID="emailLbl" runat="server" AssociatedControlID="emailTxt" Text="Email" />
        <asp:TextBox ID="emailTxt" runat="server" />
        <asp:RegularExpressionValidator ID="emailVal" runat="server" ControlToValidate="emailTxt" Display="Dynamic"
            ValidationExpression="[^@\s]+@[^@\s]+\.[^@\s]+" ErrorMessage="Please enter a valid email address." />
    </p>
    <p>
        <asp:Label ID="webSiteLbl" runat="server" AssociatedControlID="webSiteTxt" Text="Website" />
        <asp:TextBox ID="webSiteTxt" runat="server" />
    </p>
    <p>
        <asp:Label ID="commentLbl" runat="server" AssociatedControlID="commentTxt" Text="Comment" />
        <telerik:RadEditor ID="commentTxt" runat="server" rows="6" cols="60" />
        <asp:RequiredFieldValidator ID="contentVal" runat="server" ControlToValidate="commentTxt" Display="Dynamic" ErrorMessage="Please enter a comment." />
    </p>
    <p><spam:SpamProtector ID="spamProtector" runat="server" /></p>
    <p><asp:Button ID="submitBtn" runat="server" Text="Post this comment" /></p>
</fieldset>
