<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<div id="divWorkArea" runat="server" class="sf_tagsView">
    <sf:MessageControl ID="message1" runat="server" />
    <telerik:RadTabStrip ID="tagsTabStrip" runat="server" AutoPostBack="true" CausesValidation="false">
        <Tabs>
            <telerik:RadTab Text="All tags" />
            <telerik:RadTab Text="My tags" />
        </Tabs>
    </telerik:RadTabStrip>
    <div id="addTagPanel" runat="server" class="sf_addTag">
        <asp:Label ID="newTagLabel" runat="server" AssociatedControlID="newTagName" Text="Add a new tag" />
        <asp:TextBox ID="newTagName" runat="server" />
        <asp:RequiredFieldValidator ID="newTagValidator" runat="server" ControlToValidate="newTagName" ValidationGroup="addTag" Text="Enter the name of the tag." Display="Dynamic" />
        <asp:Button ID="addTag" runat="server" Text="Add" ValidationGroup="addTag" />
    </div>
    <asp:PlaceHolder ID="viewTagsAsOption" runat="server">
        <p class="sf_viewTagsAs">View tags as:
            <asp:LinkButton ID="showAlphabeticalList" runat="server" Text="alphabetical list" CausesValidation="false" /> |
            <asp:LinkButton ID="showPopularityList" runat="server" Text="by popularity" CausesValidation="false" /> |
            <asp:LinkButton ID="showTagCloud" runat="server" Text="tag cloud" CausesValidation="false" />
        </p>
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="emptyWindow" runat="server">
        <p class="sf_empty">There are no tags yet.</p>
    </asp:PlaceHolder>
    <asp:MultiView ID="mviewTags" runat="server">
        <asp:View ID="alphabeticalView" runat="server">
            <asp:Repeater ID="rptLetters" runat="server">
                <ItemTemplate>
                    <h3 class="sf_letter"><asp:Literal ID="lblLetter" runat="server" /></h3>
                    <ul class="sf_tags">
                        <asp:Repeater ID="rptTags" runat="server">
                            <ItemTemplate>
                                <li onmouseover="OnTagContainer_MouseOver(this);" onmouseout="OnTagContainer_MouseOut(this);">
                                    <strong><asp:LinkButton ID="tag" runat="server" CausesValidation="false" /></strong>
                                    (<asp:Literal ID="postsTaggedCount" runat="server" />)
                                    <a id="renameTag" runat="server" href="#" onclick="OnShowRename(this); return false;">Rename</a>
                                    <asp:LinkButton ID="deleteTag" runat="server" Text="Delete" CausesValidation="false" />
                                    <div style="display:none">
                                        <asp:TextBox ID="renameTagText" runat="server" />
                                        <asp:RequiredFieldValidator ID="renameValidator" runat="server" ControlToValidate="renameTagText" Text="Enter the new name of the tag." Display="Dynamic" />
                                        <asp:Button ID="rename" runat="server" Text="Rename" />
                                        or <a href="#" onclick="OnCancelRenameTag(this); return false;">cancel</a>
                                    </div>
                                </li>
                            </ItemTemplate>
                        </asp:Repeater>
                    </ul>
                </ItemTemplate>
            </asp:Repeater>
        </asp:View>
        <asp:View ID="popularityView" runat="server">
            <ul class="sf_tags">
                <asp:Repeater ID="rptPopularityList" runat="server">
                    <ItemTemplate>
                        <li onmouseover="OnTagContainer_MouseOver(this);" onmouseout="OnTagContainer_MouseOut(this);">
                            <strong><asp:LinkButton ID="tag" runat="server" CausesValidation="false" /></strong>
                            (<asp:Literal ID="postsTaggedCount" runat="server" />)
                            <a id="renameTag" runat="server" href="#" onclick="OnShowRename(this); return false;">Rename</a>
                            <asp:LinkButton ID="deleteTag" runat="server" Text="Delete" CausesValidation="false" />
                            <div style="display:none">
                                <asp:TextBox ID="renameTagText" runat="server" />
                                <asp:RequiredFieldValidator ID="renameValidator" runat="server" ControlToValidate="renameTagText" Text="Enter the new name of the tag." Display="Dynamic" />
                                <asp:Button ID="rename" runat="server" Text="Rename" />
                                or <a href="#" onclick="OnCancelRenameTag(this); return false;">cancel</a>
                            </div>
                        </li>
                    </ItemTemplate>
                </asp:Repeater>
            </ul>
        </asp:View>
        <asp:View ID="cloudView" runat="server">
            <ul class="sf_tagCloud">
                <asp:Repeater ID="rptTagCloud" runat="server">
                    <ItemTemplate>
                        <li onmouseover="OnTagContainer_MouseOver(this);" onmouseout="OnTagContainer_MouseOut(this);">
                            <strong><asp:LinkButton ID="tag" runat="server" CausesValidation="false" /></strong>
                            (<asp:Literal ID="postsTaggedCount" runat="server" />)
                            <a id="renameTag" runat="server" href="#" onclick="OnShowRename(this); return false;">Rename</a>
                            <asp:LinkButton ID="deleteTag" runat="server" Text="Delete" CausesValidation="false" />
                            <div style="display:none">
                                <asp:TextBox ID="renameTagText" runat="server" />
                                <asp:RequiredFieldValidator ID="renameValidator" runat="server" ControlToValidate="renameTagText" Text="Enter the new name of the tag." Display="Dynamic" />
                                <asp:Button ID="rename" runat="server" Text="Rename" />
                                or <a href="#" onclick="OnCancelRenameTag(this); return false;">cancel</a>
                            </div>
                        </li>
                    </ItemTemplate>
                </asp:Repeater>
            </ul>
        </asp:View>
    </asp:MultiView>
</div>
