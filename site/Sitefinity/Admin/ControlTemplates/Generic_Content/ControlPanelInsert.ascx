<%@ Control Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<%@ Register TagPrefix="categories" Namespace="Telerik.Cms.Engine.WebControls.Categories" Assembly="Telerik.Cms.Engine" %>
<%@ Register TagPrefix="tags" Namespace="Telerik.Cms.Engine.WebControls.Tags" Assembly="Telerik.Cms.Engine" %>
<div class="controlPanelInsert">
    <sf:MessageControl ID="message1" runat="server" />
    <p><asp:LinkButton ID="backButton" runat="server" Text="Back to the list" CausesValidation="false" /></p>
    <h2>New item</h2>
    <telerik:RadEditor ID="contentEditor" runat="server" />
    <sfGc:ContentMetaFields ID="editMetaFields" runat="server">
        <ItemTemplate>
            <fieldset>
                <legend>Metadata</legend>
                <ul>
                    <li><asp:Label runat="server" AssociatedControlID="Title" Text="Title:" /> <asp:TextBox ID="Title" runat="server" MaxLength="256" /></li>
                    <li><asp:Label runat="server" AssociatedControlID="Name" Text="Name*:" /> <asp:TextBox ID="Name" runat="server" MaxLength="256" />
                        <asp:RequiredFieldValidator runat="server" ControlToValidate="Name" Text="The name is required." /></li>
                    <li><asp:Label runat="server" AssociatedControlID="Author" Text="Author:" /> <asp:TextBox ID="Author" runat="server" MaxLength="256" /></li>
                    <li><asp:Label runat="server" AssociatedControlID="Publication_Date" Text="Publication date:" /> <telerik:RadDatePicker ID="Publication_Date" runat="server" /></li>
                    <li>Category: <categories:CategoriesField ID="Category" runat="server" TemplatePath="" /></li>
                    <li><asp:Label runat="server" AssociatedControlID="Expiration_Date" Text="Expiration date:" /> <telerik:RadDatePicker ID="Expiration_Date" runat="server" /></li>
                    <li>Tags: <tags:TagEditor ID="tagsControl" runat="server" /></li>
                </ul>
            </fieldset>
        </ItemTemplate>
    </sfGc:ContentMetaFields>
    <p>
        <asp:Button ID="saveButton1" runat="server" Text="Save" />
        <asp:LinkButton ID="cancelButton1" runat="server" Text="Cancel" CausesValidation="false" />
    </p>
</div>
