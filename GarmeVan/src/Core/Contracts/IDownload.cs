/*
 * One tracked download: fixed id, URL and destination paths, plus byte counts, status and
 * modification ticks that callers can update.
 */
namespace GarmeVan.Core.Contracts
{
    public interface IDownload
    {
        int Id { get; }

        string Url { get; }

        string Destination { get; }

        string TemporaryDestination { get; }

        uint TotalBytes { get; set; }

        uint ReceivedBytes { get; set; }

        DownloadStatus Status { get; set; }

        long ModifiedDateTicks { get; set; }

        void Cancel();
    }
}
