using GarmeVan.Core.Contracts;

namespace GarmeVan.Objects.Contracts.Network
{
    public class Download
    {
        public int id;
        public long lengthBytes;
        public long downloadedBytes;
        public DownloadStatus status;
        public string url;
        public string destinationPath;
        public long modifiedDateTicks;
    }
}
