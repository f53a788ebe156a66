/*
 * Holds the state of one browser download, which its owning DownloadManager creates. Callers set
 * TotalBytes, ReceivedBytes and Status as the transfer goes on. Each real change of ReceivedBytes
 * or Status is reported to the manager, which raises its ProgressChanged or StatusChanged event.
 * Cancel is also routed through the manager.
 */
using System.IO;
using GarmeVan.Core.Contracts;

namespace GarmeVan.Core
{
    public class Download : IDownload
    {
        private readonly DownloadManager manager;
        private uint receivedBytes;
        private DownloadStatus status;

        public Download(DownloadManager manager, int id, string url, string destination)
        {
            this.manager = manager;
            Id = id;
            Url = url;
            Destination = destination;
        }

        public int Id { get; }
        public string Url { get; }
        public string Destination { get; }

        public string TemporaryDestination
        {
            // The temporary name is the final path plus a suffix, e.g. report.pdf becomes
            // report.pdf.download in the same folder.
            get { return Destination + ".download"; }
        }

        public uint TotalBytes { get; set; }
        public long ModifiedDateTicks { get; set; }

        public uint ReceivedBytes
        {
            get { return receivedBytes; }
            set
            {
                // Setting the same value again reports nothing, so listeners only see actual
                // progress.
                if (receivedBytes != value)
                {
                    receivedBytes = value;
                    manager.OnProgressChanged(this);
                }
            }
        }

        /// <summary>On completion the file takes its final name.</summary>
        public DownloadStatus Status
        {
            get { return status; }
            set
            {
                if (status != value)
                {
                    status = value;
                    // Any existing file under the final name is deleted first because File.Move
                    // throws when its destination exists. If no temporary file is present, the
                    // status still changes and is reported, but no file is moved.
                    if (value == DownloadStatus.Complete && File.Exists(TemporaryDestination))
                    {
                        File.Delete(Destination);
                        File.Move(TemporaryDestination, Destination);
                    }
                    manager.OnStatusChanged(this);
                }
            }
        }

        public void Cancel()
        {
            manager.Cancel(Id);
        }
    }
}
