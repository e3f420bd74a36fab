<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Guestbook</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Guestbook</h1>
        <%-- The entries are comments on the item with this id; new ones wait for approval. --%>
        <sfGc:CommentsList ID="entries" runat="server" ParentID="5e0c1d2b-7a3f-4b6e-9d81-3c4b5a6f7e02" Moderation="true" />
    </form>
</body>
</html>
