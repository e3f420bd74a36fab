<%@ WebService Language="C#" Class="Telerik.Cms.Engine.Services.ContentService, Telerik.Cms.Engine" %>
