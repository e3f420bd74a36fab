<%@ Control Language="C#" %>
<script runat="server">
    // The trackback RDF of the item that the page shows (the item its URL names): the address
    // that takes trackback pings for it.
    protected override void Render(HtmlTextWriter writer)
    {
        Telerik.Web.IUrlRewriteData data = Context.Items[Telerik.Cms.Engine.ContentUrlRewriterService.Instance.ItemKey] as Telerik.Web.IUrlRewriteData;
        Telerik.Cms.Engine.IContent item = data == null ? null : new Telerik.Cms.Engine.ContentManager(data.ProviderName).GetContent((Guid)data.Data);
        if (item == null)
            return;
        string url = new Uri(Request.Url, Request.RawUrl).AbsoluteUri;
        string ping = new Uri(Request.Url, ResolveUrl("~/Trackback.ashx?appId=" + HttpUtility.UrlEncode(data.ProviderName) + "&itemId=" + item.ID)).AbsoluteUri;
        string title = Convert.ToString(item.GetMetaData("Title"));
        if (title.Length == 0)
            title = Convert.ToString(item.GetMetaData("Name"));
        writer.Write(Telerik.Cms.Engine.Trackback.TrackbackHelper.GetTrackbackScript(url, url, HttpUtility.HtmlAttributeEncode(title), ping));
    }
</script>
