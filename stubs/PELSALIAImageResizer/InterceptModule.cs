/*
 * Replacement for the resizer library's HTTP module: a request for an image with w and/or h in its
 * query is answered with the image scaled to fit that box (aspect kept, never enlarged), read from
 * the first installed virtual image provider that has the file.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using PELSALIAImageResizer.Configuration;

namespace PELSALIAImageResizer
{
    public class InterceptModule : IHttpModule
    {
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };

        public void Init(HttpApplication context)
        {
            context.PostAuthorizeRequest += (sender, e) => Intercept(((HttpApplication)sender).Context);
        }

        public void Dispose()
        {
        }

        private static void Intercept(HttpContext context)
        {
            var request = context.Request;
            var extension = Path.GetExtension(request.Path).ToLowerInvariant();
            int width, height;
            var hasWidth = int.TryParse(request.QueryString["w"], NumberStyles.None, CultureInfo.InvariantCulture, out width);
            var hasHeight = int.TryParse(request.QueryString["h"], NumberStyles.None, CultureInfo.InvariantCulture, out height);
            if (!ImageExtensions.Contains(extension) || !(hasWidth || hasHeight))
            {
                return;
            }
            var provider = Config.Current.Plugins.VirtualProviders.FirstOrDefault(p => p.FileExists(request.Path, request.QueryString));
            if (provider == null)
            {
                return;
            }
            using (var source = provider.GetFile(request.Path, request.QueryString).Open())
            using (var original = Image.FromStream(source))
            {
                var scale = Math.Min(hasWidth ? (double)width / original.Width : double.MaxValue, hasHeight ? (double)height / original.Height : double.MaxValue);
                scale = Math.Min(scale, 1d);
                var size = new Size(Math.Max(1, (int)Math.Round(original.Width * scale)), Math.Max(1, (int)Math.Round(original.Height * scale)));
                using (var resized = new Bitmap(size.Width, size.Height))
                {
                    using (var graphics = Graphics.FromImage(resized))
                    {
                        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        graphics.DrawImage(original, 0, 0, size.Width, size.Height);
                    }
                    var format = extension == ".png" ? ImageFormat.Png : extension == ".gif" ? ImageFormat.Gif : extension == ".bmp" ? ImageFormat.Bmp : ImageFormat.Jpeg;
                    var output = new MemoryStream();
                    resized.Save(output, format);
                    context.Response.ContentType = MimeMapping.GetMimeMapping(request.Path);
                    output.WriteTo(context.Response.OutputStream);
                }
            }
            context.ApplicationInstance.CompleteRequest();
        }
    }
}
