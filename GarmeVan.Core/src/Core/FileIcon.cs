/*
 * Turns the shell icon of a file into a PNG data url. For an extension alone, it first writes an
 * empty temporary file with that extension and asks for that file's icon. The finally block
 * deletes the temporary file again, even when extraction fails.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using GarmeVan.Core.Contracts;

namespace GarmeVan.Core
{
    /// <summary>The icon associated with a file (or an extension), as a data url of a PNG.</summary>
    public class FileIcon : IFileIcon
    {
        public string GetUrl(string filePathOrExtension, bool extensionOnly)
        {
            string path = filePathOrExtension;
            if (extensionOnly)
            {
                // The dot is added when missing, so "pdf" and ".pdf" both give icon.pdf in the
                // temp folder; every call reuses that same name.
                path = Path.Combine(Path.GetTempPath(), "icon" + (filePathOrExtension.StartsWith(".") ? "" : ".") + filePathOrExtension);
                File.WriteAllBytes(path, new byte[0]);
            }

            try
            {
                using (var icon = Icon.ExtractAssociatedIcon(path))
                using (var bitmap = icon.ToBitmap())
                using (var stream = new MemoryStream())
                {
                    bitmap.Save(stream, ImageFormat.Png);
                    return "data:image/png;base64," + Convert.ToBase64String(stream.ToArray());
                }
            }
            finally
            {
                if (extensionOnly)
                {
                    File.Delete(path);
                }
            }
        }
    }
}
