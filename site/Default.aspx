<%@ Page Language="C#" Inherits="Telerik.Cms.Web.CmsPage" %>
<%@ Register TagPrefix="sfSettings" Namespace="Telerik.Cms.Engine.WebControls.Design.Settings" Assembly="Telerik.Cms.Engine" %>
<%@ Register TagPrefix="site" TagName="TrackbackRdf" Src="~/TrackbackRdf.ascx" %>
<%@ Register TagPrefix="site" Namespace="Site" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Public page</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Public page</h1>
        <div id="inline">
            <sfGc:GenericContent ID="inlineContent" runat="server"
                Content="&lt;p&gt;Welcome to the &lt;strong&gt;harbour&lt;/strong&gt; site.&lt;/p&gt;" />
        </div>
        <div id="shared">
            <sfGc:GenericContent ID="sharedContent" runat="server" Content="2f7a9d5c-3b1e-4c8a-9f00-5d6e7a8b9c01" />
        </div>
        <div id="notice">
            <site:HtmlBlock ID="noticeBlock" runat="server" Content="&lt;p&gt;The harbour office opens at nine.&lt;/p&gt;" />
        </div>
        <div id="news">
            <%-- The item list (3 a page; ?CntTagID, ?CntCatID, ?Year&Month&Day narrow it) and, on an
                 item's URL, the item; the breadcrumb shows the item's node. The settings format the
                 date and cut the content to a summary in the list. --%>
            <asp:SiteMapPath ID="breadcrumb" runat="server" />
            <sfGc:ContentView ID="contentView" runat="server" ItemsPerPage="3">
                <MasterSettings>
                    <sfSettings:TextSettingValue TargetControlId="Publication_Date" TargetControlVisible="true" LabelText="Posted "
                        PerformFormatting="true" FormatType="DateTime" FormatExpression="d MMMM yyyy" />
                    <sfSettings:ContentSettingValue TargetControlId="Content" SummaryItemCount="12" SummaryItemType="Words" HtmlStripMode="StripAll" />
                </MasterSettings>
                <DetailSettings>
                    <sfSettings:TextSettingValue TargetControlId="Publication_Date" TargetControlVisible="true"
                        PerformFormatting="true" FormatType="DateTime" FormatExpression="d MMMM yyyy" />
                </DetailSettings>
            </sfGc:ContentView>
        </div>
        <div id="itemLinks">
            <%-- Links to an item and an image by [provider]guid. --%>
            <sfGc:DynamicHyperLink ID="dynamicItemLink" runat="server" NavigateUrl="[Generic_Content]6b1f4c2e-8d3a-4e5b-9c70-1a2b3c4d5e01">Harbour opening hours</sfGc:DynamicHyperLink>
            <sfGc:SitefinityHyperLink ID="itemLink" runat="server" NavigateUrl="[Generic_Content]6b1f4c2e-8d3a-4e5b-9c70-1a2b3c4d5e01" Text="Opening hours" />
            <sfGc:SitefinityImage ID="itemImage" runat="server" ImageUrl="[Files]6b1f4c2e-8d3a-4e5b-9c70-1a2b3c4d5e02" />
        </div>
    </form>
    <site:TrackbackRdf runat="server" />
</body>
</html>
