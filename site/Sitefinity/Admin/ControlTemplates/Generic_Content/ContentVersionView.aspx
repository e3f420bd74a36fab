<%@ Page Language="C#" %>
<%@ Import Namespace="System.Globalization" %>
<%@ Import Namespace="Telerik.Versioning" %>
<script runat="server">
    // The host's view of one version of an item, linked from the version list of the item's history
    // (query: provider, id, culture, version): its content and the other values it keeps.
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        Guid id;
        int number = 0;
        IVersionItem version = null;
        if (Guid.TryParse(Request.QueryString["id"], out id) && int.TryParse(Request.QueryString["version"], NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            version = new VersionManager(Request.QueryString["provider"]).GetItem(id, CultureInfo.GetCultureInfo(Request.QueryString["culture"] ?? string.Empty), number);
        if (version == null)
            throw new HttpException(404, "No such version.");
        VersionTitle.Text = "Version " + number.ToString(CultureInfo.InvariantCulture) + ", by " + Server.HtmlEncode(version.Modifier);
        foreach (IVersionData data in version.NonBinaryData)
        {
            if (data.Key == "Content")
                Content.Text = Convert.ToString(data.Data);
            else if (data.Data != null && !(data.Data is Guid))
                Values.Controls.Add(new LiteralControl("<dt>" + Server.HtmlEncode(data.Key.Replace('_', ' ')) + "</dt><dd>"
                    + Server.HtmlEncode(Convert.ToString(data.Data, CultureInfo.CurrentCulture)) + "</dd>"));
        }
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Version</title>
</head>
<body>
    <h1><asp:Literal ID="VersionTitle" runat="server" /></h1>
    <div class="sf_content"><asp:Literal ID="Content" runat="server" /></div>
    <dl><asp:PlaceHolder ID="Values" runat="server" /></dl>
</body>
</html>
