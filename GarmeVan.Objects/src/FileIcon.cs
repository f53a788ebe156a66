/*
 * Looks up an icon URL for a file path or extension by passing both arguments unchanged to the
 * core file icon service.
 */
using GarmeVan.Objects.Contracts;

namespace GarmeVan.Objects
{
    public class FileIcon : IFileIcon
    {
        private GarmeVan.Core.Contracts.IFileIcon fileIcon;

        public FileIcon(GarmeVan.Core.Contracts.IFileIcon fileIcon)
        {
            this.fileIcon = fileIcon;
        }


        public string getUrl(string filePathOrExtension, bool extensionOnly)
        {
            return fileIcon.GetUrl(filePathOrExtension, extensionOnly);
        }
    }
}
