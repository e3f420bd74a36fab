<%@ Control Language="C#" LinePragmas="false" %>
<div class="sf_selectContent">
    <h3>Select shared content</h3>
    <p><asp:LinkButton ID="backButton" runat="server" Text="&laquo; Back" CausesValidation="false" /></p>
    <p><asp:Label runat="server" AssociatedControlID="providersList" Text="Provider:" /> <asp:DropDownList ID="providersList" runat="server" /></p>
    <p>
        <asp:DropDownList ID="searchField" runat="server" />
        <asp:TextBox ID="searchWords" runat="server" />
        <asp:Button ID="searchButton" runat="server" Text="Search" CausesValidation="false" />
    </p>
    <p><asp:Label ID="searchResult" runat="server" Visible="false" CssClass="sf_message" Text="No items match {0}." /></p>
    <p><asp:LinkButton ID="cancelButton" runat="server" Text="Cancel" CausesValidation="false" /></p>
    <%-- The grid comes last: the controls that the dialog looks up by ID are found before it. --%>
    <asp:GridView ID="contentList" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="10" GridLines="None" CssClass="sf_listItems">
        <Columns>
            <asp:CommandField ShowSelectButton="true" SelectText="Select" />
            <asp:TemplateField HeaderText="Name">
                <ItemTemplate><%# Server.HtmlEncode(Convert.ToString(((Telerik.Cms.Engine.IContent)Container.DataItem).GetMetaData("Name"))) %></ItemTemplate>
            </asp:TemplateField>
            <asp:BoundField HeaderText="Modified" DataField="DateModified" DataFormatString="{0:g}" />
        </Columns>
        <EmptyDataTemplate>There are no items.</EmptyDataTemplate>
    </asp:GridView>
</div>
