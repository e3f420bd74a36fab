<%@ Control Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<div class="archive">
    <h2><asp:Literal ID="controlTitle" runat="server" /></h2>
    <asp:BulletedList ID="archiveBulletedList" runat="server" />
    <sf:OptgroupDropDownList ID="archiveDropDownList" runat="server" />
</div>
