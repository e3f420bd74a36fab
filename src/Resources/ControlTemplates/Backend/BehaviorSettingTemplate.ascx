<%@ Control Language="C#" LinePragmas="false" %>
<div class="sf_behaviorSetting">
    <p>When an item is opened:</p>
    <ul>
        <li><asp:RadioButton ID="autoModeRadio" runat="server" Text="show it on this page" /></li>
        <li>
            <asp:RadioButton ID="listModeRadio" runat="server" Text="show it on the page" />
            <asp:TextBox ID="singleItemUrl" runat="server" Columns="40" />
            <asp:LinkButton ID="picker" runat="server" Text="Choose a page" CausesValidation="false" />
        </li>
    </ul>
</div>
