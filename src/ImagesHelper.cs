using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web.Hosting;
using System.Web;

using Telerik.Cms.Engine.Configuration;

namespace Telerik.Cms.Engine
{
    /// <summary>
    /// Collection of image helper methods.
    /// </summary>
    public static class ImagesHelper
    {
        /// <summary>Generates a thumbnail image.</summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="image">The image.</param>
        /// <returns>The thumbnail.</returns>
        public static Image GenerateThumbnail(int width, int height, Image image)
        {
            return ImagesHelper.GenerateThumbnail(width, height, image, true, false);
        }

        /// <summary>Generates a thumbnail image.</summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="image">The image.</param>
        /// <param name="keepProportions">if set to <c>true</c> [keep proportions].</param>
        /// <returns>The thumbnail.</returns>
        public static Image GenerateThumbnail(int width, int height, Image image, bool keepProportions)
        {
            return ImagesHelper.GenerateThumbnail(width, height, image, keepProportions, false);
        }

        /// <summary>
        /// Generates the thumbnail.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="image">The image.</param>
        /// <param name="keepProportions">if set to <c>true</c> [keep proportions].</param>
        /// <param name="decreaseOnly">if set to <c>true</c> [decrease only].</param>
        /// <returns>The thumbnail.</returns>
        public static Image GenerateThumbnail(int width,
                                                int height,
                                                Image image,
                                                bool keepProportions,
                                                bool decreaseOnly)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            // When the image already fits and decreaseOnly is set, the same instance is returned;
            // the caller must not dispose it twice.
            if (decreaseOnly && width >= image.Width && height >= image.Height)
            {
                return image;
            }

            Image thumb = null;

            int actualWidth = width;
            int actualHeight = height;
            // A zero width, height or image size leads to a division giving Infinity or NaN below,
            // which casts to an undefined int.
            double aspectRatio = (double)image.Width / (double)image.Height;

            // The larger shrink factor wins so the result fits inside the box. Example: 800x400
            // into 200x200 gives factors 4 and 2, so 200x100.
            if (keepProportions)
            {
                double wAspectRatio = (double)image.Width / (double)width;
                double hAspectRatio = (double)image.Height / (double)height;

                if (wAspectRatio > hAspectRatio)
                {
                    actualWidth = (int)(image.Width / wAspectRatio);
                    actualHeight = (int)(actualWidth / aspectRatio);
                }
                else
                {
                    actualHeight = (int)(image.Height / hAspectRatio);
                    actualWidth = (int)(actualHeight * aspectRatio);
                }
            }

            // Rounding down can give 0 for very thin images; Bitmap needs at least 1 pixel.
            if (actualWidth == 0)
            {
                actualWidth = 1;
            }
            if (actualHeight == 0)
            {
                actualHeight = 1;
            }

            try
            {
                // The source pixel format is kept; indexed formats cannot get a Graphics, which
                // throws and drops to the fallback.
                thumb = new Bitmap(actualWidth, actualHeight, image.PixelFormat);

                SectionHandler handler = ConfigHelper.Handler;
                using (Graphics graphics = Graphics.FromImage(thumb))
                {
                    // The quality modes are enum names read from configuration; an invalid name
                    // throws here and also leads to the fallback.
                    graphics.CompositingQuality = (System.Drawing.Drawing2D.CompositingQuality)Enum.Parse(typeof(System.Drawing.Drawing2D.CompositingQuality), handler.ThumbnailResizeSettings.CompositingQualityThumbnail);
                    graphics.SmoothingMode = (System.Drawing.Drawing2D.SmoothingMode)Enum.Parse(typeof(System.Drawing.Drawing2D.SmoothingMode), handler.ThumbnailResizeSettings.SmoothingModeThumbnail);
                    graphics.InterpolationMode = (System.Drawing.Drawing2D.InterpolationMode)Enum.Parse(typeof(System.Drawing.Drawing2D.InterpolationMode), handler.ThumbnailResizeSettings.InterpolationModeThumbnail);
                    // White fill shows through transparent source pixels instead of an undefined
                    // background.
                    graphics.FillRectangle(Brushes.White, 0, 0, actualWidth, actualHeight);
                    graphics.DrawImage(image,
                                        0,
                                        0,
                                        actualWidth,
                                        actualHeight);
                }
            }
            catch
            {
                // If the fallback also fails, null is returned instead of throwing.
                try
                {
                    thumb = image.GetThumbnailImage(actualWidth,
                                                    actualHeight,
                                                    delegate
                                                    {
                                                        return true;
                                                    },
                                                    IntPtr.Zero);
                }
                catch
                {
                }
            }

            return thumb;
        }

        /// <summary>
        /// Saves the image to stream.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="mimeType">Type of the MIME.</param>
        public static void SaveImageToStream(Image image, Stream stream, string mimeType)
        {
            //image/gif
            string type = mimeType.Substring(mimeType.IndexOf('/'));
            // Jpeg is the default for any MIME subtype not matched below.
            ImageFormat format = ImageFormat.Jpeg;
            if (type.Contains("bmp"))
            {
                format = ImageFormat.Bmp;
            }
            else if (type.Contains("gif"))
            {
                format = ImageFormat.Gif;
            }
            else if (type.Contains("jpeg"))
            {
                format = ImageFormat.Jpeg;
            }
            else if (type.Contains("png"))
            {
                format = ImageFormat.Png;
            }

            image.Save(stream, format);
        }

        /// <summary>
        /// Determines whether the specified content is browser image.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <returns>
        /// 	<c>true</c> if the specified content is browser image; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsBrowserImage(IContent content)
        {
            // The metadata value is cast to string, so a non-string Extension throws
            // InvalidCastException.
            string extension = (string)content.GetMetaData("Extension");
            if (!String.IsNullOrEmpty(extension))
            {
                return IsBrowserImage(extension);
            }
            return false;
        }

        /// <summary>
        /// Determines whether the specified thumbnail is browser image.
        /// </summary>
        /// <param name="thumbnail">The thumbnail.</param>
        /// <returns>
        /// 	<c>true</c> if the specified thumbnail is browser image; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsBrowserImage(IThumbnail thumbnail)
        {
            return IsBrowserImage(thumbnail.Extension);
        }

        /// <summary>
        /// Determines whether the specified extension is browser image.
        /// </summary>
        /// <param name="extension">The extension.</param>
        /// <returns>
        /// 	<c>true</c> if the specified extension is browser image; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsBrowserImage(string extension)
        {
            if (!String.IsNullOrEmpty(extension))
            {
                // The match needs the leading dot; "jpg" without it gives false.
                switch (extension.ToLower())
                {
                    case ".jpg":
                    case ".jpeg":
                    case ".gif":
                    case ".png":
                        return true;
                    case ".bmp":
                        // Bitmaps count as browser images outside a hosted app, or when the
                        // current request's browser is reported as IE.
                        if (!HostingEnvironment.IsHosted || HttpContext.Current.Request.Browser.Browser.Equals("IE"))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    default:
                        break;

                }
            }
            return false;
        }

    }
}
