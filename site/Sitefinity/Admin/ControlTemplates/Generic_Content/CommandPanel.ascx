<%@ Control Language="C#" %>
<asp:Panel ID="providersPanel" runat="server"><asp:DropDownList ID="providersList" runat="server" AutoPostBack="true" /></asp:Panel>
<asp:LinkButton ID="contentViewButton" runat="server" Text="Content" CausesValidation="false" />
<asp:LinkButton ID="commentsLink" runat="server" Text="Comments" CausesValidation="false" />
<asp:LinkButton ID="tagsView" runat="server" Text="Tags" CausesValidation="false" />
<asp:LinkButton ID="categoriesView" runat="server" Text="Categories" CausesValidation="false" />
<asp:LinkButton ID="permissionViewButton" runat="server" Text="Permissions" CausesValidation="false" />
