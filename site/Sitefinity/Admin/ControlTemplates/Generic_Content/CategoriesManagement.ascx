<%@ Control Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<div class="categoriesManagement">
    <sf:MessageControl ID="message1" runat="server" />
    <h2>Categories</h2>
    <p>
        <asp:Label runat="server" AssociatedControlID="newCategoryName" Text="Add a category:" />
        <asp:TextBox ID="newCategoryName" runat="server" />
        <asp:Label runat="server" AssociatedControlID="newCategoryParent" Text="under" />
        <asp:DropDownList ID="newCategoryParent" runat="server" />
        <asp:Button ID="addCategory" runat="server" Text="Add" CausesValidation="false" />
    </p>
    <asp:PlaceHolder ID="emptyWindow" runat="server"><p class="empty">There are no categories yet.</p></asp:PlaceHolder>
    <ul>
        <asp:Repeater ID="rptCategories" runat="server">
            <ItemTemplate>
                <li>
                    <asp:LinkButton ID="category" runat="server" CausesValidation="false" /> (<asp:Literal ID="itemsCount" runat="server" />)
                    <asp:TextBox ID="categoryName" runat="server" />
                    <asp:DropDownList ID="parentCategory" runat="server" />
                    <asp:Button ID="saveCategory" runat="server" Text="Rename / move" />
                    <asp:LinkButton ID="deleteCategory" runat="server" Text="Delete" />
                </li>
            </ItemTemplate>
        </asp:Repeater>
    </ul>
</div>
