<%@ Control Language="C#" LinePragmas="false" %>
<ul id="tagsList" runat="server" class="sf_tagsList"></ul>
<asp:HiddenField ID="selectedTags" runat="server" />
<asp:HiddenField ID="allTagsAutoComplete" runat="server" />
<p class="sf_tagCommands">
    <asp:LinkButton ID="showNewTagPanel" runat="server" Text="Add tags" />
    <asp:LinkButton ID="showYourTags" runat="server" Text="Your tags" />
    <asp:LinkButton ID="showAllTags" runat="server" Text="All tags" />
</p>
<asp:Panel ID="newTagPanel" runat="server" CssClass="sf_newTag">
    <asp:TextBox ID="tagName" runat="server" />
    <asp:Button ID="addTag" runat="server" Text="Add" />
    <asp:LinkButton ID="closeNewTagPanel" runat="server" Text="Close" />
    <span class="sf_hint">Separate several tags with commas.</span>
</asp:Panel>
<asp:Panel ID="yourTagsPanel" runat="server" CssClass="sf_tagChoice"><ul id="yourTagsList" runat="server"></ul></asp:Panel>
<asp:Panel ID="allTagsPanel" runat="server" CssClass="sf_tagChoice"><ul id="allTagsList" runat="server"></ul></asp:Panel>
