<%@ Control Language="C#" %>
<%-- The dashboard item of the content module: the items modified last (the provider column shows
     when there are several providers). --%>
<h2><asp:Literal ID="title" runat="server" /></h2>
<asp:GridView ID="itemsGrid" runat="server" AutoGenerateColumns="false" CssClass="sf_modifiedContent" GridLines="None"
    EmptyDataText="No items were modified yet.">
    <Columns>
        <asp:HyperLinkField HeaderText="Name" DataTextField="Name" DataNavigateUrlFields="ID,Provider"
            DataNavigateUrlFormatString="~/Sitefinity/Admin/Modules.aspx?module=generic_content&amp;View=all&amp;View1=ContentItemPreview&amp;Param={0}&amp;DataProvider={1}" />
        <asp:BoundField HeaderText="Provider" DataField="Provider" />
        <asp:BoundField HeaderText="Author" DataField="Author" />
        <asp:BoundField HeaderText="Owner" DataField="Owner" />
        <asp:BoundField HeaderText="Modified" DataField="DateModified" DataFormatString="{0:g}" />
    </Columns>
</asp:GridView>
<p>
    <asp:Label ID="rowPerPageLabel" runat="server" AssociatedControlID="rowPerPage" Text="Items to show" />
    <asp:TextBox ID="rowPerPage" runat="server" Columns="3" />
    <asp:Button ID="saveButton" runat="server" Text="Save" CausesValidation="false" />
    <asp:Button ID="closeButton" runat="server" Text="Close" CausesValidation="false" />
</p>
