<%@ Page Language="C#" %>
<script runat="server">
    // The site's sign-in: the users and passwords are in web.config.
    void SignIn_Click(object sender, EventArgs e)
    {
        if (FormsAuthentication.Authenticate(UserName.Text, Password.Text))
            FormsAuthentication.RedirectFromLoginPage(UserName.Text, false);
        else
            Message.Text = "Wrong user name or password.";
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Sign in</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Sign in</h1>
        <p><asp:Label ID="Message" runat="server" /></p>
        <p>User name: <asp:TextBox ID="UserName" runat="server" /></p>
        <p>Password: <asp:TextBox ID="Password" runat="server" TextMode="Password" /></p>
        <p><asp:Button ID="SignIn" runat="server" Text="Sign in" OnClick="SignIn_Click" /></p>
    </form>
</body>
</html>
