<%@ Control Language="C#" LinePragmas="false" %>
<div class="sf_contentSetting">
    <asp:RadioButton ID="contentRadio" runat="server" GroupName="display" Text="Full content" />
    <asp:RadioButton ID="summaryRadio" runat="server" GroupName="display" Text="Summary" />
    <asp:HyperLink ID="showButton" runat="server" NavigateUrl="#" Text="Summary options" />
    <div id="divContainer" runat="server" class="sf_options">
        <p>
            <asp:Label runat="server" AssociatedControlID="numberOfItems" Text="The first" />
            <asp:TextBox ID="numberOfItems" runat="server" Columns="4" />
            <asp:DropDownList ID="itemType" runat="server">
                <asp:ListItem Text="Sentences" Value="Sentences" />
                <asp:ListItem Text="Paragraphs" Value="Paragraphs" />
            </asp:DropDownList>
        </p>
        <ul>
            <li><asp:RadioButton ID="listOptionRadio1" runat="server" Text="Keep the formatting" /></li>
            <li><asp:RadioButton ID="listOptionRadio2" runat="server" Text="Remove all formatting" /></li>
            <li><asp:RadioButton ID="listOptionRadio3" runat="server" Text="Remove these tags:" /> <asp:TextBox ID="tagsToStrip" runat="server" /></li>
        </ul>
        <asp:HyperLink ID="hideButton" runat="server" NavigateUrl="#" Text="Done" />
    </div>
</div>
