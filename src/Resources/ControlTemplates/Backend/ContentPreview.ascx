<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="sfGc" Namespace="Telerik.Cms.Engine.WebControls" Assembly="Telerik.Cms.Engine" %>
<%@ Register TagPrefix="sfLoc" Namespace="Telerik.Localization.WebControls" Assembly="Telerik.Framework" %>
<%@ Register TagPrefix="sfWf" Namespace="Telerik.Workflow.WebControls" Assembly="Telerik.Framework" %>
<div class="sf_contentPreview">
    <p class="sf_breadcrumb">&laquo; <asp:HyperLink ID="BackButton1" runat="server" Text="All items" /></p>
    <h2><asp:Literal ID="itemName" runat="server" Mode="Encode" /></h2>
    <telerik:RadTabStrip ID="tabStrip" runat="server" CssClass="sf_tabs">
        <Tabs>
            <telerik:RadTab Text="Preview" />
            <telerik:RadTab Text="Edit" />
            <telerik:RadTab Text="History" />
        </Tabs>
    </telerik:RadTabStrip>
    <asp:Label ID="lockedWarning" runat="server" Visible="false" CssClass="sf_lockedWarning" Text="This item is being edited by {0}." />
    <div id="divWorkArea" runat="server" class="sf_workArea">
        <div class="sf_commands">
            <asp:HyperLink ID="EditCommand1" runat="server" Text="Edit this item" />
            <sfWf:WorkflowMenu ID="workflowMenu" runat="server" CssClass="sf_workflowMenu" />
        </div>
        <div class="sf_content">
            <sfGc:GenericContent ID="contentPreview" runat="server" />
        </div>
        <div class="sf_metaData">
            <h3>Properties</h3>
            <asp:Repeater ID="repeaterItemMetaData" runat="server">
                <HeaderTemplate><dl></HeaderTemplate>
                <ItemTemplate><dt><asp:Literal ID="lblKey" runat="server" Mode="Encode" /></dt><dd><asp:Literal ID="lblValue" runat="server" Mode="Encode" /></dd></ItemTemplate>
                <FooterTemplate></dl></FooterTemplate>
            </asp:Repeater>
        </div>
        <div id="languagePanel" runat="server" class="sf_languages">
            Languages: <sfLoc:LanguageBar ID="languageBar" runat="server" />
        </div>
        <p><asp:HyperLink ID="EditCommand2" runat="server" Text="Edit this item" /></p>
    </div>
    <div id="divViewFaq" runat="server" class="sf_faq">
        <h3>What can I do here?</h3>
        <p>This is the item as the site shows it. Open the Edit tab to change it, or the History tab to see
        its earlier versions. Where items need approval, the commands above send it on its way.</p>
    </div>
</div>
