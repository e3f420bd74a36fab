<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="sfGc" Namespace="Telerik.Cms.Engine.WebControls" Assembly="Telerik.Cms.Engine" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="sfCat" Namespace="Telerik.Cms.Engine.WebControls.Categories" Assembly="Telerik.Cms.Engine" %>
<div class="sf_newContent">
    <h3>Share this content</h3>
    <p><asp:LinkButton ID="backButton" runat="server" Text="&laquo; Back" CausesValidation="false" /></p>
    <asp:DropDownList ID="providersList" runat="server" />
    <sfGc:ContentMetaFields ID="contentMetaFields" runat="server">
        <ItemTemplate>
            <ul class="sf_metaFields">
                <li>
                    <asp:Label runat="server" AssociatedControlID="Name" Text="Name*" />
                    <asp:TextBox ID="Name" runat="server" MaxLength="256" />
                    <asp:RequiredFieldValidator runat="server" ControlToValidate="Name" ValidationGroup="shareContent" Display="Dynamic" Text="The name is required." />
                </li>
                <li><asp:Label runat="server" AssociatedControlID="Title" Text="Title" /> <asp:TextBox ID="Title" runat="server" MaxLength="256" /></li>
                <li><asp:Label runat="server" AssociatedControlID="Author" Text="Author" /> <asp:TextBox ID="Author" runat="server" MaxLength="256" /></li>
                <li><asp:Label runat="server" AssociatedControlID="Publication_Date" Text="Publication date" /> <telerik:RadDatePicker ID="Publication_Date" runat="server" /></li>
                <li>Category <sfCat:CategoriesField ID="Category" runat="server" TemplatePath="" /></li>
            </ul>
        </ItemTemplate>
    </sfGc:ContentMetaFields>
    <p class="sf_buttons">
        <asp:Button ID="saveButton" runat="server" Text="Share" ValidationGroup="shareContent" />
        <span id="separator1" runat="server">or</span>
        <asp:LinkButton ID="cancelButton" runat="server" Text="Cancel" CausesValidation="false" />
    </p>
</div>
