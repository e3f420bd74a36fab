<%@ Control Language="C#" LinePragmas="false" %>
<div class="sf_contentSelector">
    <p><asp:Label runat="server" AssociatedControlID="providersList" Text="Provider:" /> <asp:DropDownList ID="providersList" runat="server" /></p>
    <p><asp:LinkButton ID="cancelButton" runat="server" Text="Keep the current item" CausesValidation="false" /></p>
    <%-- The grid comes last: the controls that the selector looks up by ID are found before it.
         Its second column shows the item's default meta field. --%>
    <asp:GridView ID="itemsGrid" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="10" GridLines="None" CssClass="sf_listItems">
        <Columns>
            <asp:ButtonField CommandName="Select" Text="Select" />
            <asp:BoundField HeaderText="Item" DataField="ID" />
            <asp:BoundField HeaderText="Modified" DataField="DateModified" DataFormatString="{0:g}" />
        </Columns>
        <EmptyDataTemplate>There are no items.</EmptyDataTemplate>
    </asp:GridView>
</div>
