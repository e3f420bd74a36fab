/*
 * Serves stored content items over HTTP. GetContentItem maps the app-relative request URL to an
 * item, and GetContentData picks how to deliver it. Thumbnail requests return the first
 * thumbnail's bytes. Plain byte-array content goes through ProcessContentItem. Streaming-capable
 * content is wrapped in a CustomResponseDataWriter that later copies the provider's download
 * stream to the response. On each path, images are resized when both width and height query values
 * are present. SetResponseSettings then answers 304 or 200 with cache headers and a
 * content-disposition built from the settings object that GetContentData produced.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Security.Permissions;
using System.Web;
using System.Web.Hosting;
using Telerik.Caching;
using Telerik.Cms.Engine.Streaming;
using Telerik.Cms.Engine.Resources;
using Telerik.Cms.Web;
using Telerik.Cms.Engine.Configuration;
using Telerik.Utilities;

namespace Telerik.Cms.Engine
{
	public class ContentHttpHandler : CmsHttpHandlerBase {
		/// <summary>
		/// Number of leading characters of the request path taken up by the application virtual
		/// path. It is 0 when the app runs at the site root. Example: for "/site", 5 characters are
		/// skipped, so "/site/files/a.pdf" becomes "/files/a.pdf".
		/// </summary>
		private static int appRootIndex;
		/// <summary>
		/// Checked in StreamingResponseWriter: response buffering is turned off only when this
		/// permission reports IsUnrestricted.
		/// </summary>
		private static volatile SecurityPermission unmanagedPermission;
		static ContentHttpHandler() {
			unmanagedPermission = new SecurityPermission( SecurityPermissionFlag.UnmanagedCode );
			string appRoot = string.Empty;
			// For an app at the site root, appRoot stays empty, so the whole path is passed to the
			// rewriter.
			if ( HostingEnvironment.ApplicationVirtualPath != "/" ) {
				appRoot = VirtualPathUtility.RemoveTrailingSlash( HostingEnvironment.ApplicationVirtualPath );
			}
			appRootIndex = appRoot.Length;
		}
		/// <summary>
		/// Gets the content item for the current request.
		/// </summary>
		/// <param name="httpContext"></param>
		/// <returns></returns>
		protected override object GetContentItem( HttpContext httpContext ) {
			return GetContentItem( httpContext.Request );
		}
		protected override object GetContentData( HttpContext httpContext, string extension, object item, out ResponseSettings responseSettings ) {
			HttpRequest request = httpContext.Request;
			IContent content = ( IContent )item;
			ContentProviderBase provider = ContentManager.Providers[ content.ProviderName ];
			bool usesOriginalExtensionMapping = false;
			// The flag comes from the request's Items, if present. It travels in the response
			// settings, where a true value stops Firefox requests from being forced to download as
			// attachments.
			if ( httpContext.Items.Contains( "usesOriginalExtensionMapping" ) ) {
				usesOriginalExtensionMapping = Convert.ToBoolean( httpContext.Items[ "usesOriginalExtensionMapping" ] );
			}
			object data;
			string fileName;
			// Set to true only on the non-thumbnail path. Later it is combined with a video MIME
			// type and byte[] data to choose chunked media writing.
			bool streamCachableChanged = false;
			if ( extension.Equals( provider.ThumbnailExtension, StringComparison.OrdinalIgnoreCase ) ) {
				data = ProcessThumbnail( content, httpContext.Request, out fileName );
			}
			else {
				// The Name metadata is preferred and Title is the fallback. The Extension metadata
				// is appended further down.
				fileName = content.GetMetaData( "Name" ) as string;
				if ( string.IsNullOrEmpty( fileName ) ) {
					fileName = content.GetMetaData( "Title" ) as string;
				}
				IStreamingContentProvider p;
				// The branches are tried in order. Byte-array content that fails the streaming
				// check with true goes straight to ProcessContentItem. Otherwise streaming is
				// tried with true, then with false, each passing on the provider p found by the
				// successful check. Anything left falls back to ProcessContentItem.
				if ( StreamHelper.IsStreamingCapable( content, true ) == false &&
					 content.Content != null &&
					 content.Content.GetType() == typeof( byte[] ) )
				{
					data = ProcessContentItem( content, request );
				}
				else if ( StreamHelper.IsStreamingCapable( content, true, out p ) ) {
					data = ProcessStreamingContentItem( ( IStreamableContent )content, request, p );
				}
				else if ( StreamHelper.IsStreamingCapable( content, false, out p ) ) {
					data = ProcessStreamingContentItem( ( IStreamableContent )content, request, p );
				}
				else {
					data = ProcessContentItem( content, request );
				}
				streamCachableChanged = true;
			}
			string extensionSuffix = content.GetMetaData("Extension") as string;
			string mimeType = content.MimeType;
			DateTime lastModified = content.DateModified;
			BrowserCache itemCache = provider.RetrieveContentCache(content);
			// Example: Name "report" plus Extension ".pdf" gives "report.pdf". A null name
			// contributes nothing to the concatenation, leaving only the extension.
			fileName += extensionSuffix;
			// For Firefox, the file name is URL-encoded, so "my file.pdf" is sent as
			// "my+file.pdf".
			if(request.Browser.Browser == "Firefox")
				fileName = HttpUtility.UrlEncode(fileName);
			responseSettings = new ContentResponseSettings(lastModified, mimeType, fileName, itemCache, usesOriginalExtensionMapping);
			// Non-thumbnail video held fully in memory is written by DoMediaStreaming rather than
			// returned as raw data. The Content-Type header is added here directly.
			if(streamCachableChanged && mimeType.StartsWith("video", true, CultureInfo.InvariantCulture) && data is byte[])
			{
				httpContext.Response.AddHeader("Content-Type", mimeType);
				return new CustomResponseDataWriter(data, DoMediaStreaming);
			}

			return data;
		}

		/// <summary>
		/// Sends the byte array in 32 KB pieces with buffering off, flushing after each piece. It
		/// stops as soon as the client disconnects. Content-Length is set first from the full
		/// length. Example: 100,000 bytes go out as three 32,768-byte chunks and a final 1,696-byte
		/// chunk.
		/// </summary>
		protected virtual void DoMediaStreaming(HttpResponse response, object data)
		{
			int chunkSize = 1024 * 32;
			byte[] buffer = new byte[chunkSize];
			byte[] source = (byte[])data;
			response.AddHeader("Content-Length", source.Length.ToString());
			MemoryStream ms = new MemoryStream(source);

			try
			{
				response.Buffer = false;
				if (response.IsClientConnected)
				{
					int read;
					while ((read = ms.Read(buffer, 0, buffer.Length)) > 0)
					{
						// Only the last read can be short. Because the write uses buffer.Length,
						// the read bytes are copied into an exact-size array so the stale tail of
						// the old buffer is not sent.
						if (read != buffer.Length)
						{
							byte[] lastChunk = new byte[read];
							Array.Copy(buffer, lastChunk, lastChunk.Length);
							buffer = lastChunk;
						}
						if (response.IsClientConnected)
						{
							response.OutputStream.Write(buffer, 0, buffer.Length);
							response.Flush();
						}
						else
							break;
					}
				}
			}
			finally
			{
				// The memory stream is closed even if writing to the client throws.
				ms.Close();
			}
		}

		protected override void SetResponseSettings( HttpContext context, ResponseSettings settings ) {
			HttpResponse response = context.Response;
			HttpRequest request = context.Request;
			ContentResponseSettings contentSettings = settings as ContentResponseSettings;
			// Other settings types leave the response untouched.
			if ( contentSettings == null ) {
				return;
			}
			// MaxValue means no conditional request, which blocks the 304 test. An
			// If-Modified-Since value that cannot be parsed becomes MinValue, which never passes
			// the test, so the full content is sent.
			DateTime userLastModified = DateTime.MaxValue;
			DateTime contentLastModified = DateTime.MaxValue;
			string userAgentLM = request.Headers[ "If-Modified-Since" ];
			if ( !string.IsNullOrEmpty( userAgentLM ) ) {
				try {
					userLastModified = DateTime.Parse( userAgentLM );
				}
				catch {
					userLastModified = DateTime.MinValue;
				}
				contentLastModified = contentSettings.LastModified;
			}
			// Clears any earlier output before the cache policy and status are set.
			response.Clear();
			SetCacheability( response.Cache, contentSettings.CacheSettings, contentSettings.LastModified );
			// Answers 304 when the content date minus one second is not later than the client's
			// date. The one-second slack absorbs the fractional seconds that HTTP dates lack.
			// Example: content at 10:00:00.700 and a header of 10:00:00 give 09:59:59.700 <=
			// 10:00:00, so the result is 304. Content with a MinValue date is always sent in full.
			if ( contentSettings.LastModified != DateTime.MinValue && userLastModified != DateTime.MaxValue && contentLastModified != DateTime.MaxValue && contentLastModified.AddSeconds( -1 ) <= userLastModified ) {
				response.StatusCode = 304;
				response.StatusDescription = "Not Modified";
			}
			else {
				response.Buffer = true;
				response.ContentType = contentSettings.MimeType;
				response.StatusCode = 200;
				response.StatusDescription = "OK";
				// Because && binds tighter than ||, the attachment disposition applies when
				// download=true, or when the browser is Firefox and the MIME type is neither video
				// nor image and the original extension mapping is not used. All other cases are
				// served inline.
				if ( "true".Equals( request.QueryString[ "download" ], StringComparison.OrdinalIgnoreCase ) ||
					request.Browser.Browser == "Firefox" &&
					!contentSettings.MimeType.StartsWith( "video", true, CultureInfo.InvariantCulture ) &&
					!contentSettings.MimeType.StartsWith( "image", true, CultureInfo.InvariantCulture ) &&
					!contentSettings.UsesOriginalExtensionMapping )
				{
					response.AddHeader( "content-disposition", "attachment; filename=" + contentSettings.FileName );
				}
				else {
					response.AddHeader( "content-disposition", "inline; filename=" + contentSettings.FileName );
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="content"></param>
		/// <param name="request"></param>
		/// <returns></returns>
		protected virtual byte[] ProcessThumbnail( IContent content, HttpRequest request, out string fileName ) {
			// An item without thumbnails yields a 404. Otherwise only the first thumbnail is used,
			// and its Title becomes the file name.
			if ( content.Thumbnails.Count == 0 ) {
				throw new HttpException( 404, Messages.ItemNotFound );
			}
			IThumbnail thumbnail = ( IThumbnail )content.Thumbnails[ 0 ];
			fileName = thumbnail.Title;
			byte[] data = thumbnail.Content;
			// A resize failure is only logged, and the unresized thumbnail bytes are returned.
			if ( !String.IsNullOrEmpty( request.QueryString[ "width" ] ) && !String.IsNullOrEmpty( request.QueryString[ "height" ] ) ) {
				try {
					data = ResizeImage( data, content.MimeType, request );
				}
				catch ( Exception err
) 				{
					Log.Exception( err );
				}
			}
			return data;
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="content"></param>
		/// <param name="request"></param>
		/// <returns></returns>
		protected virtual object ProcessContentItem( IContent content, HttpRequest request ) {
			object data = content.Content;
			if ( !String.IsNullOrEmpty( request.QueryString[ "width" ] ) && !String.IsNullOrEmpty( request.QueryString[ "height" ] ) ) {
				try {
					// Content that is not a byte array is returned unchanged even when a size is
					// requested.
					if ( data is byte[] ) {
						data = ResizeImage( ( byte[] )data, content.MimeType, request );
					}
				}
				catch ( Exception err
) 				{
					Log.Exception( err );
				}
			}
			return data;
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		public static IContent GetContentItem( HttpRequest request ) {
			// The query string stays in the path handed to the rewriter service.
			string path = request.Url.PathAndQuery.Substring( appRootIndex );
			return ContentUrlRewriterService.Instance.GetContentItem( path );
		}
		/// <summary>
		/// Public caching is set first. If neither the last-modified date nor expiration is
		/// enabled, it is replaced by no-cache with minimum dates and zero max-age.
		/// </summary>
		protected virtual void SetCacheability( HttpCachePolicy cachePolicy, BrowserCache itemCache, DateTime dateModified ) {
			cachePolicy.SetCacheability( HttpCacheability.Public );
			if(itemCache.LastModifiedDateEnabled || itemCache.Expiration.Enabled) {
				if(itemCache.LastModifiedDateEnabled)
					cachePolicy.SetLastModified(dateModified);
				if(itemCache.Expiration.Enabled) {
					// For options other than ExpireOn, Value is a number of seconds: 3600 gives
					// max-age one hour and Expires one hour from now. For ExpireOn, Value is an
					// absolute date: max-age is set only if that date is still ahead, but Expires
					// is always set to it.
					if(itemCache.Expiration.Option != ExpirationOptions.ExpireOn) {
						TimeSpan ts = TimeSpan.FromSeconds((int)itemCache.Expiration.Value);
						cachePolicy.SetMaxAge(ts);
						cachePolicy.SetExpires(DateTime.Now.Add(ts));
					} else {
						DateTime now = DateTime.Now;
						if((DateTime)itemCache.Expiration.Value > now) {
							TimeSpan ts = ((DateTime)itemCache.Expiration.Value).Subtract(now);
							cachePolicy.SetMaxAge(ts);
						}
						cachePolicy.SetExpires((DateTime)itemCache.Expiration.Value);
					}
					cachePolicy.AppendCacheExtension("must-revalidate, proxy-revalidate");
				}
			} else {
				cachePolicy.SetCacheability(HttpCacheability.NoCache);
				cachePolicy.SetLastModified(DateTime.MinValue);
				cachePolicy.SetExpires(DateTime.MinValue);
				cachePolicy.SetMaxAge(TimeSpan.Zero);
			}
		}
		
		/// <summary>
		/// resize image to given with and height
		/// </summary>
		/// <param name="mimeType">MIME of the image</param>
		/// <param name="request">Request to taake the query strings fro</param>
		/// <returns>Resized image as byte[]</returns>
		protected virtual byte[] ResizeImage( byte[] imageData, string mimeType, HttpRequest request ) {
			// The decoded source is disposed in finally. The result image is disposed only if it
			// is a different object, because GenerateThumbnail may return the source itself.
			System.Drawing.Image sourceImage = Image.FromStream( new MemoryStream( imageData ) );
			Image newImage = null;
			try {
				// int.Parse throws on non-numeric sizes. Every caller catches the exception, logs
				// it and keeps the original data.
				int width = int.Parse( request.QueryString[ "width" ] );
				int height = int.Parse( request.QueryString[ "height" ] );
				MemoryStream ms = new MemoryStream();
				// decreaseOnly turns on only for "true", and proportional turns off only for
				// "false". Any other value keeps the defaults.
				bool decreaseOnly = false ;
				if ( "true".Equals( request.QueryString[ "decreaseOnly" ], StringComparison.OrdinalIgnoreCase ) )
				{
					decreaseOnly = true;
				}
				bool proportional = true;
				if ( "false".Equals( request.QueryString[ "proportional" ], StringComparison.OrdinalIgnoreCase ) )
				{
					proportional = false;
				}
				newImage = ImagesHelper.GenerateThumbnail( width, height, sourceImage, proportional, decreaseOnly );
				// The resized image is encoded in the format of the original MIME type.
				ImagesHelper.SaveImageToStream( newImage, ms, mimeType );
				return ms.ToArray();
			}
			finally {
				if ( newImage != null && newImage != sourceImage ) {
					newImage.Dispose();
				}
				sourceImage.Dispose();
			}
		}

		/// <summary>
		/// Expects the two-element array built in ProcessStreamingContentItem, with the content at
		/// index 0 and the provider at index 1. It opens a fresh download stream, sends its length
		/// as Content-Length and copies it to the output.
		/// </summary>
		private void StreamingResponseWriter( HttpResponse response, object data ) {
			object[] content = ( object[] )data;
			IStreamableContent streamable = ( IStreamableContent )content[ 0 ];
			IStreamingContentProvider p = ( IStreamingContentProvider )content[ 1 ];
			using ( DownloadStream ds = p.GetDownloadStream( streamable ) ) {
				response.AddHeader("Content-Length", ds.Length.ToString());
				if (unmanagedPermission.IsUnrestricted())
				{
					response.Buffer = false;
				}
				StreamHelper.CopyStream( ds, response.OutputStream, false );
			}
		}

		protected virtual object ProcessStreamingContentItem( IStreamableContent content, HttpRequest request, IStreamingContentProvider provider ) {
			object data = content.Content;
			// With a size requested, the whole stream is read into memory and resized, and a byte
			// array is returned. If that fails, the raw content value is returned. Without a size,
			// writing is deferred to StreamingResponseWriter.
			if ( !String.IsNullOrEmpty( request.QueryString[ "width" ] ) && !String.IsNullOrEmpty( request.QueryString[ "height" ] ) ) {
				try {
					using ( DownloadStream ds = provider.GetDownloadStream( content ) ) {
						byte[] imgbin = StreamHelper.ReadToEnd( ds, false );
						data = ResizeImage( imgbin, content.MimeType, request );
					}
				}
				catch ( Exception err) {
					Log.Exception( err );
				}
			}
			else {
				data = new CustomResponseDataWriter(new object[] { content, provider }, StreamingResponseWriter);
			}
			return data;
		}

	}
}
