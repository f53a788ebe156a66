using GarmeVan.Core.Contracts;

namespace GarmeVan.Objects.Contracts.Network
{
    public class Download
    {
        public int id;
        public int lengthBytes;
        public int downloadedBytes;
        public DownloadStatus status;
        public string url;
        public string destinationPath;
        public long modifiedDateTicks;
    }
}
