using System.Web.UI;

// The scripts that the module's controls register with ClientScript.RegisterClientScriptResource.
[assembly: WebResource("Telerik.Cms.Engine.Resources.CategoriesManagement.js", "text/javascript")]
[assembly: WebResource("Telerik.Cms.Engine.Resources.TagManagement.js", "text/javascript")]
[assembly: WebResource("Telerik.Cms.Engine.Resources.ContentViewDesignerBase.js", "text/javascript")]
[assembly: WebResource("Telerik.Cms.Engine.Resources.Designers.js", "text/javascript")]
