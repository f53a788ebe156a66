/*
 * Grabs the primary screen into a full-size bitmap, scales it to the requested size and saves it
 * in the chosen format. Only the primary screen is copied.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using GarmeVan.Core.Contracts;

namespace GarmeVan.Core
{
    /// <summary>Saves the primary screen as an image; a width or height of 0 keeps the screen's.</summary>
    public class ScreenShot : IScreenShot
    {
        public void Capture(string path, ScreenShotFileType type, int width, int height, float quality)
        {
            var bounds = Screen.PrimaryScreen.Bounds;
            // The full-size grab is kept in its own bitmap, separate from the scaled one, and both
            // are disposed when done.
            using (var screen = new Bitmap(bounds.Width, bounds.Height))
            {
                using (var graphics = Graphics.FromImage(screen))
                {
                    graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                }

                // Each side is chosen on its own, so the aspect ratio isn't kept. A 1920×1080
                // screen with width 800 and height 0 gives 800×1080.
                using (var image = new Bitmap(screen, width > 0 ? width : bounds.Width, height > 0 ? height : bounds.Height))
                {
                    switch (type)
                    {
                        case ScreenShotFileType.Jpeg:
                            var encoder = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                            var parameters = new EncoderParameters(1);
                            // Treats quality as a fraction, scales it to the encoder's 0–100 range
                            // and truncates it. For example, 0.5 gives 50.
                            parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)(quality * 100));
                            image.Save(path, encoder, parameters);
                            break;
                        case ScreenShotFileType.Bmp:
                            image.Save(path, ImageFormat.Bmp);
                            break;
                        case ScreenShotFileType.Gif:
                            image.Save(path, ImageFormat.Gif);
                            break;
                        // Saves any type not named above as PNG.
                        default:
                            image.Save(path, ImageFormat.Png);
                            break;
                    }
                }
            }
        }
    }
}
