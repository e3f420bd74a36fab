<%@ Control Language="C#" LinePragmas="false" %>
<div class="sf_textSetting">
    <asp:CheckBox ID="visibilityCheckBox" runat="server" />
    <asp:LinkButton ID="showOptionsButton" runat="server" CausesValidation="false" />
    <div id="optionsPanel" runat="server" class="sf_options" style="display:none">
        <asp:Panel ID="labelSettingsPanel" runat="server">
            <asp:Label runat="server" AssociatedControlID="fieldLabel" Text="Label:" /> <asp:TextBox ID="fieldLabel" runat="server" />
        </asp:Panel>
        <asp:Panel ID="dateTimeFormatPanel" runat="server">
            <asp:Label runat="server" AssociatedControlID="dateTimeFieldFormat" Text="Date format:" /> <asp:DropDownList ID="dateTimeFieldFormat" runat="server" />
        </asp:Panel>
        <asp:Panel ID="numberFormatPanel" runat="server">
            <asp:Label runat="server" AssociatedControlID="numberFieldFormat" Text="Number format:" /> <asp:DropDownList ID="numberFieldFormat" runat="server" />
        </asp:Panel>
        <asp:Panel ID="stringFormatPanel" runat="server">
            <asp:Label runat="server" AssociatedControlID="stringFieldFormat" Text="Format ({0} is the text):" /> <asp:TextBox ID="stringFieldFormat" runat="server" />
        </asp:Panel>
        <asp:LinkButton ID="hideOptionsButton" runat="server" Text="Done" CausesValidation="false" />
    </div>
</div>
