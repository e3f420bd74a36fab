<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="sfVer" Namespace="Telerik.Versioning.WebControls" Assembly="Telerik.Framework" %>
<div class="sf_contentHistory">
    <p class="sf_breadcrumb">&laquo; <asp:HyperLink ID="backButton" runat="server" Text="All items" /></p>
    <telerik:RadTabStrip ID="tabStrip" runat="server" CssClass="sf_tabs">
        <Tabs>
            <telerik:RadTab Text="Preview" />
            <telerik:RadTab Text="Edit" />
            <telerik:RadTab Text="History" />
        </Tabs>
    </telerik:RadTabStrip>
    <asp:Label ID="lockedWarning" runat="server" Visible="false" CssClass="sf_lockedWarning" Text="This item is being edited by {0}." />
    <h3>Versions</h3>
    <sfVer:VersionList ID="versionListControl" runat="server" CssClass="sf_versions" />
    <p class="sf_hint">Rolling back stores the chosen version's content and properties as the newest version.</p>
</div>
