<%@ Control Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<%@ Register TagPrefix="security" Namespace="Telerik.Security.WebControls" Assembly="Telerik.Framework" %>
<div class="controlPanelPermissions">
    <div id="divFaq" runat="server" class="faq">
        <p>Grant or deny each role the rights on the items of this provider.</p>
    </div>
    <div id="divWorkArea" runat="server" class="workArea">
        <sf:MessageControl ID="message" runat="server" />
        <h2>Permissions</h2>
        <security:PermissionSet ID="PermissionSet1" runat="server" />
    </div>
</div>
