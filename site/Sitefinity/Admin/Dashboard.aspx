<%@ Page Language="C#" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="Telerik.Framework" %>
<%@ Import Namespace="Telerik.Personalization" %>
<script runat="server">
    // The host's dashboard of the signed-in user: the items that the modules offer for it, the
    // items the user changed lately, and the modules' personal settings.
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        List<PersonalizationSettingPanel> panels = new List<PersonalizationSettingPanel>();
        foreach (SecuredModule module in ModuleManager.Modules)
        {
            IPersonalizedDashboard dashboard = module as IPersonalizedDashboard;
            if (dashboard != null)
            {
                foreach (KeyValuePair<string, string> setting in dashboard.DashboardSettings)
                {
                    CheckBox box = new CheckBox();
                    box.ID = "show_" + setting.Key;
                    box.Text = setting.Value;
                    Shown.Controls.Add(box);
                }
                foreach (IPersonalizedDashboardItem item in dashboard.DashboardItems)
                    Items.Controls.Add((Control)item);
            }
            IPersonalizationRecentItemProvider recent = module as IPersonalizationRecentItemProvider;
            if (recent != null)
                foreach (PersonalizationRecentItem item in recent.GetRecentItems(10))
                    RecentItems.Controls.Add(new LiteralControl(string.Format("<li><a href=\"{0}\">{1}</a> ({2}, {3:g})</li>",
                        HttpUtility.HtmlAttributeEncode(ResolveUrl(item.Url)), Server.HtmlEncode(item.Title), Server.HtmlEncode(item.Type), item.LastModified)));
            IPersonalizedModule personalized = module as IPersonalizedModule;
            if (personalized != null)
            {
                PersonalizationSettingPanel panel = (PersonalizationSettingPanel)personalized.CreateSettingPanel();
                if (panel.CanBecomeVisible)
                    panels.Add(panel);
            }
        }
        panels.Sort(delegate(PersonalizationSettingPanel a, PersonalizationSettingPanel b) { return a.SettingOrder.CompareTo(b.SettingOrder); });
        foreach (PersonalizationSettingPanel panel in panels)
        {
            Settings.Controls.Add(new LiteralControl("<h3>" + Server.HtmlEncode(panel.SettingText) + "</h3>"));
            panel.SaveClicked += delegate(object sender, PersonalizationSettingSaveEventArgs args) { Message.Text = Server.HtmlEncode(args.Message); };
            Settings.Controls.Add(panel);
        }
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (!IsPostBack)
            foreach (Control control in Shown.Controls)
            {
                CheckBox box = control as CheckBox;
                if (box != null)
                    box.Checked = PersonalizationManager.DefaultInstance.GetGlobalValue<bool>(box.ID.Substring(5), true);
            }
    }

    void SaveShown_Click(object sender, EventArgs e)
    {
        foreach (Control control in Shown.Controls)
        {
            CheckBox box = control as CheckBox;
            if (box != null)
                PersonalizationManager.DefaultInstance.SaveGlobalValue<bool>(box.ID.Substring(5), box.Checked);
        }
        Response.Redirect(Request.RawUrl);
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Dashboard</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>Signed in as <asp:LoginName runat="server" /> | <asp:LoginStatus runat="server" /></p>
        <h1>Dashboard</h1>
        <p><asp:Label ID="Message" runat="server" CssClass="sf_message" EnableViewState="false" /></p>
        <asp:PlaceHolder ID="Items" runat="server" />
        <h2>My recent items</h2>
        <ul class="sf_recentItems"><asp:PlaceHolder ID="RecentItems" runat="server" /></ul>
        <h2>Shown on the dashboard</h2>
        <p><asp:PlaceHolder ID="Shown" runat="server" />
            <asp:Button ID="SaveShown" runat="server" Text="Save" OnClick="SaveShown_Click" /></p>
        <h2>My settings</h2>
        <asp:PlaceHolder ID="Settings" runat="server" />
    </form>
</body>
</html>
