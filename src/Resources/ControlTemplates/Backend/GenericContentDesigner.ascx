<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<div class="sf_genericContentDesigner">
    <div id="warningConainer" runat="server" class="sf_warning">
        <asp:Literal ID="warning" runat="server" />
        <asp:LinkButton ID="editSharedContent" runat="server" CausesValidation="false" Visible="false" />
    </div>
    <telerik:RadEditor ID="textEditor" runat="server" rows="15" cols="80" />
    <p class="sf_commands">
        <asp:LinkButton ID="shareContent" runat="server" CausesValidation="false" />
        <asp:LinkButton ID="selectContent" runat="server" CausesValidation="false" />
    </p>
</div>
