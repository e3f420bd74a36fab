<%@ Page Language="C#" %>
<%@ Register TagPrefix="site" TagName="TrackbackRdf" Src="~/TrackbackRdf.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Public page</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Public page</h1>
        <div id="inline">
            <sfGc:GenericContent ID="inlineContent" runat="server"
                Content="&lt;p&gt;Welcome to the &lt;strong&gt;harbour&lt;/strong&gt; site.&lt;/p&gt;" />
        </div>
        <div id="shared">
            <sfGc:GenericContent ID="sharedContent" runat="server" Content="2f7a9d5c-3b1e-4c8a-9f00-5d6e7a8b9c01" />
        </div>
    </form>
    <site:TrackbackRdf runat="server" />
</body>
</html>
