<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="sfGc" Namespace="Telerik.Cms.Engine.WebControls" Assembly="Telerik.Cms.Engine" %>
<script runat="server">
    // The editor's tools and modules, shown by the options dialog.
    void EditorOptions_Click(object sender, EventArgs e)
    {
        editorOptions.Show(textEditor);
    }
</script>
<div class="sf_genericContentDesigner">
    <div id="warningConainer" runat="server" class="sf_warning">
        <asp:Literal ID="warning" runat="server" />
        <asp:LinkButton ID="editSharedContent" runat="server" CausesValidation="false" Visible="false" />
    </div>
    <telerik:RadEditor ID="textEditor" runat="server" rows="15" cols="80" ToolsFile="~/Sitefinity/Admin/ControlTemplates/EditorToolsFile.xml" />
    <p class="sf_commands">
        <asp:LinkButton ID="shareContent" runat="server" CausesValidation="false" />
        <asp:LinkButton ID="selectContent" runat="server" CausesValidation="false" />
        <asp:LinkButton ID="editorOptionsButton" runat="server" Text="Editor tools" CausesValidation="false" OnClick="EditorOptions_Click" />
    </p>
    <sfGc:EditorOptionsDialog ID="editorOptions" runat="server" />
</div>
