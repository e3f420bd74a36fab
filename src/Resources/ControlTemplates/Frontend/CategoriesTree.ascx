<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<div class="sf_categories">
    <h2 class="sf_controlTitle"><asp:Literal ID="controlTitle" runat="server" /></h2>
    <telerik:RadTreeView ID="categoriesTreeView" runat="server" CssClass="sf_categoriesTree" />
</div>
