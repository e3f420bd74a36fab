<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<%@ Register TagPrefix="sfGc" Namespace="Telerik.Cms.Engine.WebControls" Assembly="Telerik.Cms.Engine" %>
<%@ Register TagPrefix="sfGcAdmin" Namespace="Telerik.Cms.Engine.WebControls.Admin" Assembly="Telerik.Cms.Engine" %>
<div class="sf_contentNew">
    <p class="sf_breadcrumb">&laquo; <asp:HyperLink ID="BackButton1" runat="server" Text="All items" /></p>
    <h2>New item</h2>
    <div id="divWorkArea" runat="server" class="sf_workArea">
        <p class="sf_buttons">
            <asp:Button ID="SaveButton1" runat="server" Text="Save" />
            <asp:LinkButton ID="CancelButton1" runat="server" Text="Cancel" CausesValidation="false" />
        </p>
        <sfGc:ContentMetaFields ID="MetaFields" runat="server">
            <ItemTemplate>
                <ul class="sf_metaFields">
                    <li>
                        <sf:FieldLabel runat="server" TargetID="Name" Text="Name*" />
                        <asp:TextBox ID="Name" runat="server" MaxLength="256" />
                        <asp:RequiredFieldValidator runat="server" ControlToValidate="Name" Display="Dynamic"
                            ErrorMessage="The name is required." Text="The name is required." />
                    </li>
                    <li runat="server"><sf:FieldLabel runat="server" TargetID="Title" Text="Title" /> <asp:TextBox ID="Title" runat="server" MaxLength="256" /></li>
                    <li runat="server"><sf:FieldLabel runat="server" TargetID="Author" Text="Author" /> <asp:TextBox ID="Author" runat="server" MaxLength="256" /></li>
                    <li runat="server"><sf:FieldLabel runat="server" TargetID="Publication_Date" Text="Publication date" /> <telerik:RadDatePicker ID="Publication_Date" runat="server" /></li>
                    <li runat="server"><sf:FieldLabel runat="server" TargetID="Expiration_Date" Text="Expiration date" /> <telerik:RadDatePicker ID="Expiration_Date" runat="server" /></li>
                    <li runat="server"><sf:FieldLabel runat="server" Text="Category" /> <sfGcAdmin:ContentCategoriesField ID="Category" runat="server" /></li>
                </ul>
            </ItemTemplate>
        </sfGc:ContentMetaFields>
        <telerik:RadEditor ID="Editor" runat="server" rows="15" cols="80" />
        <p class="sf_buttons">
            <asp:Button ID="SaveButton2" runat="server" Text="Save" />
            <asp:LinkButton ID="CancelButton2" runat="server" Text="Cancel" CausesValidation="false" />
        </p>
        <%-- The tag editor comes last, after the controls that the view looks up by ID: it reads the
             item's tags when its controls are first needed. --%>
        <div class="sf_tags">
            <h3>Tags</h3>
            <sfGcAdmin:ContentTagEditor ID="tagsControl" runat="server" />
        </div>
    </div>
    <div id="divFaq" runat="server" class="sf_faq">
        <h3>What can I do here?</h3>
        <p>Give the item a name (required), its other properties and its content, then save it. Tags and a
        category help visitors find it.</p>
    </div>
</div>
