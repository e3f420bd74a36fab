<%@ Control Language="C#" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<div class="tagsManagement">
    <sf:MessageControl ID="message1" runat="server" />
    <telerik:RadTabStrip ID="tagsTabStrip" runat="server" AutoPostBack="true" CausesValidation="false">
        <Tabs>
            <telerik:RadTab Text="All tags" />
            <telerik:RadTab Text="My tags" />
        </Tabs>
    </telerik:RadTabStrip>
    <div id="addTagPanel" runat="server">
        <asp:Label runat="server" AssociatedControlID="newTagName" Text="Add a tag:" />
        <asp:TextBox ID="newTagName" runat="server" ValidationGroup="newTag" />
        <asp:Button ID="addTag" runat="server" Text="Add" ValidationGroup="newTag" />
        <asp:RequiredFieldValidator runat="server" ControlToValidate="newTagName" ValidationGroup="newTag" Text="Type the name of the tag." />
    </div>
    <asp:PlaceHolder ID="emptyWindow" runat="server"><p class="empty">There are no tags yet.</p></asp:PlaceHolder>
    <asp:PlaceHolder ID="viewTagsAsOption" runat="server">
        <p>
            View tags as:
            <asp:LinkButton ID="showAlphabeticalList" runat="server" Text="Alphabetical list" CausesValidation="false" /> |
            <asp:LinkButton ID="showPopularityList" runat="server" Text="Popularity list" CausesValidation="false" /> |
            <asp:LinkButton ID="showTagCloud" runat="server" Text="Tag cloud" CausesValidation="false" />
        </p>
    </asp:PlaceHolder>
    <asp:MultiView ID="mviewTags" runat="server">
        <asp:View ID="viwAlphabeticalList" runat="server">
            <asp:Repeater ID="rptLetters" runat="server">
                <ItemTemplate>
                    <h3><asp:Literal ID="lblLetter" runat="server" /></h3>
                    <ul>
                        <asp:Repeater ID="rptTags" runat="server">
                            <ItemTemplate>
                                <li onmouseover="OnTagContainer_MouseOver(this);" onmouseout="OnTagContainer_MouseOut(this);">
                                    <strong><asp:LinkButton ID="tag" runat="server" CausesValidation="false" /></strong> (<asp:Literal ID="postsTaggedCount" runat="server" />)
                                    <a id="renameTag" runat="server" href="#" onclick="OnShowRename(this); return false;">Rename</a>
                                    <asp:LinkButton ID="deleteTag" runat="server" Text="Delete" CausesValidation="false" />
                                    <div style="display: none;">
                                        <asp:TextBox ID="renameTagText" runat="server" />
                                        <asp:RequiredFieldValidator ID="renameValidator" runat="server" ControlToValidate="renameTagText" Text="Type the new name." />
                                        <asp:Button ID="rename" runat="server" Text="Rename" /> or <a href="#" onclick="OnCancelRenameTag(this); return false;">cancel</a>
                                    </div>
                                </li>
                            </ItemTemplate>
                        </asp:Repeater>
                    </ul>
                </ItemTemplate>
            </asp:Repeater>
        </asp:View>
        <asp:View ID="viwPopularityList" runat="server">
            <ul>
                <asp:Repeater ID="rptPopularityList" runat="server">
                    <ItemTemplate>
                        <li onmouseover="OnTagContainer_MouseOver(this);" onmouseout="OnTagContainer_MouseOut(this);">
                            <strong><asp:LinkButton ID="tag" runat="server" CausesValidation="false" /></strong> (<asp:Literal ID="postsTaggedCount" runat="server" />)
                            <asp:LinkButton ID="deleteTag" runat="server" Text="Delete" CausesValidation="false" />
                        </li>
                    </ItemTemplate>
                </asp:Repeater>
            </ul>
        </asp:View>
        <asp:View ID="viwTagCloud" runat="server">
            <ul>
                <asp:Repeater ID="rptTagCloud" runat="server">
                    <ItemTemplate>
                        <li><asp:LinkButton ID="tag" runat="server" CssClass="tagCloudItem s" CausesValidation="false" /></li>
                    </ItemTemplate>
                </asp:Repeater>
            </ul>
        </asp:View>
    </asp:MultiView>
</div>
