<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="Telerik.Framework" %>
<script runat="server">
    // The host's export and import of the modules' data: each module that can export gives a
    // DataSet, downloaded as XML with its schema; an uploaded file of that kind is imported.
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        foreach (SecuredModule module in ModuleManager.Modules)
            if (module is IExporterModule)
                Modules.Items.Add(new ListItem(module.Title, module.Name));
    }

    private IExporterModule SelectedModule
    {
        get { return (IExporterModule)ModuleManager.GetModule(Modules.SelectedValue); }
    }

    void Download_Click(object sender, EventArgs e)
    {
        IExporterModule module = SelectedModule;
        DataSet data = module.Export();
        Response.Clear();
        Response.ContentType = "text/xml";
        Response.AddHeader("Content-Disposition", "attachment; filename=" + module.Name + ".xml");
        data.WriteXml(Response.OutputStream, XmlWriteMode.WriteSchema);
        Response.End();
    }

    void Upload_Click(object sender, EventArgs e)
    {
        if (!File.HasFile)
        {
            Message.Text = "Choose the file to import.";
            return;
        }
        DataSet data = new DataSet();
        data.ReadXml(File.PostedFile.InputStream, XmlReadMode.ReadSchema);
        SelectedModule.Import(data);
        Message.Text = "The data was imported.";
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Export and import</title>
</head>
<body>
    <form id="form1" runat="server" enctype="multipart/form-data">
        <p>Signed in as <asp:LoginName runat="server" /> | <asp:LoginStatus runat="server" /></p>
        <h1>Export and import</h1>
        <p><asp:Label ID="Message" runat="server" CssClass="sf_message" EnableViewState="false" /></p>
        <p><asp:Label ID="ModulesLabel" runat="server" AssociatedControlID="Modules" Text="Module" />
            <asp:DropDownList ID="Modules" runat="server" /></p>
        <p><asp:Button ID="Download" runat="server" Text="Download its data" OnClick="Download_Click" /></p>
        <p><asp:Label ID="FileLabel" runat="server" AssociatedControlID="File" Text="Data to import" />
            <asp:FileUpload ID="File" runat="server" />
            <asp:Button ID="Upload" runat="server" Text="Import" OnClick="Upload_Click" /></p>
    </form>
</body>
</html>
