<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<div id="divWorkArea" runat="server" class="sf_categoriesView">
    <sf:MessageControl ID="message1" runat="server" />
    <div class="sf_addCategory">
        <h3>Add a category</h3>
        <asp:Label ID="categoryNameLabel" runat="server" AssociatedControlID="categoryName" Text="Name" />
        <asp:TextBox ID="categoryName" runat="server" />
        <asp:RequiredFieldValidator ID="rfvCategoryName" runat="server" ControlToValidate="categoryName" ValidationGroup="addCategory" Text="Enter the name of the category." Display="Dynamic" />
        <asp:Label ID="parentLabel" runat="server" AssociatedControlID="parentCategoriesList" Text="Parent" />
        <telerik:RadComboBox ID="parentCategoriesList" runat="server" />
        <asp:Button ID="addCategory" runat="server" Text="Add" ValidationGroup="addCategory" />
    </div>
    <asp:PlaceHolder ID="emptyWindow" runat="server">
        <p class="sf_empty">There are no categories yet.</p>
    </asp:PlaceHolder>
    <telerik:RadTreeView ID="categoriesTreeView" runat="server" CssClass="sf_categoriesTree">
        <NodeTemplate>
            <asp:LinkButton ID="categoryNameButton" runat="server" CausesValidation="false" CssClass="sf_categoryName" />
            (<asp:Literal ID="itemsCount" runat="server" />)
            <asp:LinkButton ID="popupRenameButton" runat="server" Text="Rename / move" CausesValidation="false" />
            <asp:LinkButton ID="popupSubcategoryButton" runat="server" Text="Add a sub-category" CausesValidation="false" />
            <asp:LinkButton ID="deleteCategoryButton" runat="server" Text="Delete" CausesValidation="false" />
            <div id="renamePopup<%# Container.Value %>" class="sf_popup" style="display:none">
                <asp:TextBox ID="categoryName" runat="server" />
                <asp:RequiredFieldValidator ID="rfvRename" runat="server" ControlToValidate="categoryName" ValidationGroup="rename" Text="Enter the name of the category." Display="Dynamic" />
                Parent: <telerik:RadComboBox ID="parentCategoriesList" runat="server" />
                <asp:Button ID="btnSubmitRename" runat="server" Text="Save" ValidationGroup="rename" />
            </div>
            <div id="subcategoryPopup<%# Container.Value %>" class="sf_popup" style="display:none">
                <asp:TextBox ID="subcategoryName" runat="server" />
                <asp:Button ID="btnSubmitSubcategory" runat="server" Text="Add" ValidationGroup="subcategory" />
            </div>
        </NodeTemplate>
    </telerik:RadTreeView>
</div>
