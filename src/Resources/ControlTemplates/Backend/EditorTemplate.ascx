<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<div class="sf_htmlContentEditor">
    <p><asp:Label ID="SharedContentInfo" runat="server" CssClass="sf_warning" /></p>
    <p><asp:Label ID="lockedWarning" runat="server" CssClass="sf_lockedWarning" Text="This item is being edited by {0}." /></p>
    <telerik:RadEditor ID="RadEditor1" runat="server" rows="15" cols="80" />
    <p class="sf_commands">
        <asp:LinkButton ID="ShareContent" runat="server" CausesValidation="false" />
        <asp:LinkButton ID="SelectContent" runat="server" Text="Select shared content" CausesValidation="false" />
    </p>
</div>
