<%@ Control Language="C#" LinePragmas="false" %>
<div class="sf_categoriesSelector">
    <asp:GridView ID="categoriesList" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="20" GridLines="None" CssClass="sf_listItems">
        <Columns>
            <asp:TemplateField>
                <ItemTemplate><asp:CheckBox ID="categorySelectedCheckbox" runat="server" /></ItemTemplate>
            </asp:TemplateField>
            <asp:BoundField HeaderText="Category" DataField="CategoryName" />
        </Columns>
        <EmptyDataTemplate>There are no categories.</EmptyDataTemplate>
    </asp:GridView>
</div>
