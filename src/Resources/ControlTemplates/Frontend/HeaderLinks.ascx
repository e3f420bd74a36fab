<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="html" Namespace="System.Web.UI.HtmlControls" Assembly="System.Web" %>
<asp:PlaceHolder ID="headerPlaceHolder" runat="server">
    <html:HtmlLink runat="server" rel="stylesheet" type="text/css" Href="~/Sitefinity/ControlTemplates/Generic_Content/Content.css" />
    <html:HtmlLink runat="server" rel="stylesheet" type="text/css" media="print" Href="~/Sitefinity/ControlTemplates/Generic_Content/ContentPrint.css" />
</asp:PlaceHolder>
