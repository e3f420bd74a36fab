<%@ Control Language="C#" %>
<%-- The template of ParentSelector: the items of the provider, to choose the parents from. --%>
<asp:ObjectDataSource ID="parentsSource" runat="server" TypeName="Telerik.Cms.Engine.ContentManager" SelectMethod="GetContent" />
<asp:Repeater ID="repeater" runat="server" DataSourceID="parentsSource">
    <HeaderTemplate><ul class="sf_parentSelector"></HeaderTemplate>
    <ItemTemplate><li><asp:CheckBox ID="selectedCheckbox" runat="server" Text='<%# Server.HtmlEncode(Convert.ToString(((Telerik.Cms.Engine.IContent)Container.DataItem).GetMetaData("Name"))) %>' /></li></ItemTemplate>
    <FooterTemplate></ul></FooterTemplate>
</asp:Repeater>
