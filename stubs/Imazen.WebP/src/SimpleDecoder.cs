/*
 * Stand-in for Imazen.WebP's SimpleDecoder (a wrapper of the native libwebp, not served here):
 * decodes WebP data with the managed SixLabors.ImageSharp and hands it back as a GDI+ Bitmap.
 */
using System.Drawing;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace Imazen.WebP
{
    public class SimpleDecoder
    {
        public Bitmap DecodeFromBytes(byte[] data, long length)
        {
            using (var image = SixLabors.ImageSharp.Image.Load<Rgba32>(new MemoryStream(data, 0, (int)length)))
            {
                var png = new MemoryStream();
                image.SaveAsPng(png);
                png.Position = 0;
                return new Bitmap(png);
            }
        }
    }
}
