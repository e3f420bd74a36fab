<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<%@ Register TagPrefix="sfSec" Namespace="Telerik.Security.WebControls" Assembly="Telerik.Framework" %>
<div id="divWorkArea" runat="server" class="sf_permissionsView">
    <sf:MessageControl ID="message" runat="server" />
    <h3>Permissions of the roles in this module</h3>
    <p>Check what each role may do with the items of this module (grant), or what it may not do
        whatever its other roles grant (deny).</p>
    <sfSec:PermissionSet ID="PermissionSet1" runat="server" />
</div>
