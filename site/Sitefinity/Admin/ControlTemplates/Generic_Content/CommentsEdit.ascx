<%@ Control Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<div class="commentsEdit">
    <sf:MessageControl ID="messageCtrl" runat="server" />
    <p><asp:LinkButton ID="backButton" runat="server" Text="Back to the comments" CausesValidation="false" /></p>
    <h2>Comment on <asp:LinkButton ID="parentLink" runat="server" CausesValidation="false" /></h2>
    <telerik:RadEditor ID="commentTxt" runat="server" />
    <ul>
        <li><asp:Label runat="server" AssociatedControlID="authorTxt" Text="Author:" /> <asp:TextBox ID="authorTxt" runat="server" /></li>
        <li><asp:Label runat="server" AssociatedControlID="emailTxt" Text="E-mail:" /> <asp:TextBox ID="emailTxt" runat="server" /></li>
        <li><asp:Label runat="server" AssociatedControlID="webSiteTxt" Text="Web site:" /> <asp:TextBox ID="webSiteTxt" runat="server" /></li>
        <li>
            <asp:RadioButtonList ID="visibleComment" runat="server" RepeatLayout="Flow" RepeatDirection="Horizontal">
                <asp:ListItem Value="Visible" Text="Visible" />
                <asp:ListItem Value="Hidden" Text="Hidden" />
            </asp:RadioButtonList>
        </li>
    </ul>
    <p>
        <asp:Button ID="saveBtn" runat="server" Text="Save" />
        <asp:LinkButton ID="cancelBtn" runat="server" Text="Cancel" CausesValidation="false" />
    </p>
</div>
