<%@ Page Language="C#" %>
<script runat="server">
    // The host's page of the module's older control panel: the ControlPanel and, beside it, the
    // command panels it brings. The query value "provider" chooses the provider.
    private Telerik.Cms.Engine.WebControls.Admin.ControlPanel controlPanel;

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        controlPanel = new Telerik.Cms.Engine.WebControls.Admin.ControlPanel();
        controlPanel.ID = "controlPanel";
        foreach (Telerik.Web.CommandPanelBase commandPanel in controlPanel.CommandPanels)
            Commands.Controls.Add(commandPanel);
        Panel.Controls.Add(controlPanel);
    }

    protected override void OnPreRenderComplete(EventArgs e)
    {
        base.OnPreRenderComplete(e);
        PanelTitle.Text = Server.HtmlEncode(controlPanel.Title);
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Control panel</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>Signed in as <asp:LoginName runat="server" /> | <asp:LoginStatus runat="server" /></p>
        <h1><asp:Literal ID="PanelTitle" runat="server" /></h1>
        <div class="commandPanel"><asp:PlaceHolder ID="Commands" runat="server" /></div>
        <div class="controlPanel"><asp:PlaceHolder ID="Panel" runat="server" /></div>
    </form>
</body>
</html>
