<%@ Control Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<%@ Register TagPrefix="categories" Namespace="Telerik.Cms.Engine.WebControls.Categories" Assembly="Telerik.Cms.Engine" %>
<%@ Register TagPrefix="workflow" Namespace="Telerik.Workflow.WebControls" Assembly="Telerik.Framework" %>
<%@ Register TagPrefix="versioning" Namespace="Telerik.Versioning.WebControls" Assembly="Telerik.Framework" %>
<div class="controlPanelEdit">
    <p><asp:LinkButton ID="backButton" runat="server" Text="Back to the list" CausesValidation="false" /></p>
    <telerik:RadTabStrip ID="tabStrip" runat="server" MultiPageID="multiPage" CausesValidation="false">
        <Tabs>
            <telerik:RadTab Text="Preview" />
            <telerik:RadTab Text="Edit" />
            <telerik:RadTab Text="History" />
        </Tabs>
    </telerik:RadTabStrip>
    <asp:Label ID="lockedWarning" runat="server" CssClass="locked" Text="This item is being edited by {0}." />
    <telerik:RadMultiPage ID="multiPage" runat="server">
        <telerik:RadPageView ID="viewPage" runat="server">
            <sf:MessageControl ID="message1" runat="server" />
            <h2><asp:Literal ID="lblItemName" runat="server" /></h2>
            <p>
                <asp:LinkButton ID="editCommand1" runat="server" Text="Edit this item" />
                | Comments: <asp:LinkButton ID="linkCommentsCount" runat="server" />
            </p>
            <workflow:WorkflowMenu ID="workflowMenu" runat="server" />
            <div class="content"><sfGc:GenericContent ID="contentView" runat="server" /></div>
            <dl class="metaData">
                <asp:Repeater ID="repeaterItemMetaData" runat="server">
                    <ItemTemplate><dt><asp:Literal ID="lblKey" runat="server" /></dt><dd><asp:Literal ID="lblValue" runat="server" /></dd></ItemTemplate>
                </asp:Repeater>
            </dl>
        </telerik:RadPageView>
        <telerik:RadPageView ID="editPage" runat="server">
            <sf:MessageControl ID="message2" runat="server" />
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
                        </ul>
                    </fieldset>
                </ItemTemplate>
            </sfGc:ContentMetaFields>
            <p>
                <asp:Button ID="saveButton1" runat="server" Text="Save" />
                <asp:LinkButton ID="cancelButton1" runat="server" Text="Cancel" CausesValidation="false" />
            </p>
        </telerik:RadPageView>
        <telerik:RadPageView ID="historyPage" runat="server">
            <sf:MessageControl ID="message3" runat="server" />
            <versioning:VersionList ID="versionList" runat="server" />
        </telerik:RadPageView>
    </telerik:RadMultiPage>
</div>
