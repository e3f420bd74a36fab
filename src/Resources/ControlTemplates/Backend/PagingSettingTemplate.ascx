<%@ Control Language="C#" LinePragmas="false" %>
<div class="sf_pagingSetting">
    <asp:Panel ID="listPagingPanel" runat="server">
        <asp:CheckBox ID="allowPagingCheckbox" runat="server" Text="Divide the list into pages of" />
        <asp:TextBox ID="pageCount" runat="server" Columns="4" /> items
    </asp:Panel>
    <asp:Panel ID="listLimitPanel" runat="server">
        <asp:CheckBox ID="limitListCheckbox" runat="server" Text="Show at most" />
        <asp:TextBox ID="maximumCount" runat="server" Columns="4" /> items
    </asp:Panel>
</div>
