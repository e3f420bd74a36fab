<%@ Page Language="C#" %>
<script runat="server">
    // The host's admin page of a module: the module named in the query, its title and the control
    // panel it creates.
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        Telerik.Framework.SecuredModule module = Telerik.Framework.ModuleManager.GetModule(Request.QueryString["module"]);
        if (module == null)
            throw new HttpException(404, "No such module.");
        ModuleTitle.Text = Server.HtmlEncode(module.Title);
        Panel.Controls.Add(module.CreateControlPanel(this));
    }

    // A button that validates is refused when the page is not valid, as the browser's validation
    // refuses it: the page is shown again with the validators' messages.
    protected override void RaisePostBackEvent(IPostBackEventHandler sourceControl, string eventArgument)
    {
        IButtonControl button = sourceControl as IButtonControl;
        if (button != null && button.CausesValidation)
        {
            Validate(button.ValidationGroup);
            if (!IsValid)
                return;
        }
        base.RaisePostBackEvent(sourceControl, eventArgument);
    }

    // A right that the user lacks (the module demands it and throws): 403 and a short page.
    protected override void OnError(EventArgs e)
    {
        Exception error = Server.GetLastError();
        if (error is HttpUnhandledException && error.InnerException != null)
            error = error.InnerException;
        if (error is System.Security.SecurityException)
        {
            Server.ClearError();
            Response.Clear();
            Response.StatusCode = 403;
            Response.Write("<!DOCTYPE html><html><body><h1>Access denied</h1><p>" + Server.HtmlEncode(error.Message) + "</p></body></html>");
            Context.ApplicationInstance.CompleteRequest();
            return;
        }
        base.OnError(e);
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Modules</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <p>Signed in as <asp:LoginName runat="server" /> | <asp:LoginStatus runat="server" /></p>
        <h1><asp:Literal ID="ModuleTitle" runat="server" /></h1>
        <asp:PlaceHolder ID="Panel" runat="server" />
    </form>
</body>
</html>
