<%@ Control Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<%-- The template of the archive (ArchiveBase): a list of months, or a drop-down of them grouped by year. --%>
<div class="sf_archive">
    <h2 class="sf_controlTitle"><asp:Literal ID="controlTitle" runat="server" /></h2>
    <asp:BulletedList ID="archiveBulletedList" runat="server" CssClass="sf_archiveList" />
    <sf:OptgroupDropDownList ID="archiveDropDownList" runat="server" />
</div>
