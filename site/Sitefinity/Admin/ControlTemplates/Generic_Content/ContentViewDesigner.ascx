<%@ Control Language="C#" %>
<%@ Register TagPrefix="sfDesign" Namespace="Telerik.Cms.Engine.WebControls.Design" Assembly="Telerik.Cms.Engine" %>
<%@ Register TagPrefix="sfSettings" Namespace="Telerik.Cms.Engine.WebControls.Design.Settings" Assembly="Telerik.Cms.Engine" %>
<%@ Register TagPrefix="sfSelectors" Namespace="Telerik.Cms.Engine.WebControls.Design.Selectors" Assembly="Telerik.Cms.Engine" %>
<%-- The designer of ContentView (ContentViewDesignerBase): the presentation modes, each with its
     settings of the list (master) and of the single item (detail), and the filters. --%>
<div class="sf_contentViewDesigner">
    <asp:HiddenField ID="selectedModeIdField" runat="server" />
    <asp:HiddenField ID="selectedModeClientIdField" runat="server" />
    <asp:HiddenField ID="designerIsDirty" runat="server" />
    <h3>Presentation</h3>
    <ul class="sf_modes">
        <sfDesign:PresentationModes ID="presentationModes" runat="server">
            <sfDesign:PresentationMode ID="summaries" ModeTitle="Titles, dates and summaries" ModeSettingsId="summariesSettings"
                CssClass="sf_mode" SelectedCssClass="sf_mode sf_selected" />
            <sfDesign:PresentationMode ID="titles" ModeTitle="Titles only" ModeSettingsId="titlesSettings"
                MasterTemplatePath="~/Sitefinity/ControlTemplates/Generic_Content/ContentViewTitles.ascx"
                CssClass="sf_mode" SelectedCssClass="sf_mode sf_selected" />
        </sfDesign:PresentationModes>
    </ul>
    <sfDesign:PresentationModeSettings ID="summariesSettings" runat="server">
        <MasterHeaderTemplate>
            <h4>The list</h4>
            <sfSettings:PagingSetting ID="paging" runat="server" AllowPagingSetting="true" AllowListLimitSetting="true" DefaultPageCount="3" />
            <sfSettings:BehaviorSetting ID="behavior" runat="server" />
        </MasterHeaderTemplate>
        <MasterSettings>
            <sfSettings:TextSetting ID="listDate" TargetID="Publication_Date" SettingTitle="Date" FormatType="DateTime"
                AllowVisibilitySetting="true" TargetVisibleByDefault="true" AllowLabelSetting="true" AllowFormatSetting="true" />
            <sfSettings:ContentSetting ID="listContent" TargetID="Content" />
            <sfSettings:MaxWidthSetting ID="listTitle" TargetID="Title" SettingTitle="Title"
                AllowVisibilitySetting="true" TargetControlVisibleByDefault="true" />
        </MasterSettings>
        <DetailHeaderTemplate><h4>The item</h4></DetailHeaderTemplate>
        <DetailSettings>
            <sfSettings:TextSetting ID="itemDate" TargetID="Publication_Date" SettingTitle="Date" FormatType="DateTime"
                AllowVisibilitySetting="true" TargetVisibleByDefault="true" AllowLabelSetting="true" AllowFormatSetting="true" />
            <sfSettings:TextSetting ID="itemAuthor" TargetID="Author" SettingTitle="Author" FormatType="String"
                AllowVisibilitySetting="true" TargetVisibleByDefault="true" AllowLabelSetting="true" AllowFormatSetting="true" />
        </DetailSettings>
    </sfDesign:PresentationModeSettings>
    <sfDesign:PresentationModeSettings ID="titlesSettings" runat="server">
        <MasterHeaderTemplate>
            <h4>The list</h4>
            <sfSettings:PagingSetting ID="paging" runat="server" AllowPagingSetting="true" AllowListLimitSetting="true" DefaultPageCount="10" />
            <sfSettings:BehaviorSetting ID="behavior" runat="server" />
        </MasterHeaderTemplate>
        <MasterSettings>
            <sfSettings:MaxWidthSetting ID="titlesListTitle" TargetID="Title" SettingTitle="Title"
                AllowVisibilitySetting="true" TargetControlVisibleByDefault="true" />
        </MasterSettings>
        <DetailHeaderTemplate><h4>The item</h4></DetailHeaderTemplate>
        <DetailSettings>
            <sfSettings:TextSetting ID="titlesItemDate" TargetID="Publication_Date" SettingTitle="Date" FormatType="DateTime"
                AllowVisibilitySetting="true" TargetVisibleByDefault="true" AllowLabelSetting="true" AllowFormatSetting="true" />
        </DetailSettings>
    </sfDesign:PresentationModeSettings>
    <h3>Only the items of</h3>
    <sfSelectors:ParentSelector ID="parentSelector" runat="server" TypeName="Telerik.Cms.Engine.ContentManager, Telerik.Cms.Engine" DataKey="ID" />
    <h3>Only the items in the categories</h3>
    <sfSelectors:CategorySelector ID="categorySelector" runat="server" />
</div>
