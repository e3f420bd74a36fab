<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<div class="sf_archive">
    <h2 class="sf_controlTitle"><asp:Literal ID="controlTitle" runat="server" /></h2>
    <telerik:RadTreeView ID="archiveTreeView" runat="server" CssClass="sf_archiveTree" />
    <sf:OptgroupDropDownList ID="dropDownList" runat="server" CssClass="sf_archiveList" />
</div>
