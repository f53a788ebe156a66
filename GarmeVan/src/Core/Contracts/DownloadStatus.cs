namespace GarmeVan.Core.Contracts
{
    /// <summary>
    /// Numbers as the CefApp reports them (reportDownloadUpdate).
    /// </summary>
    public enum DownloadStatus
    {
        InProgress = 0,
        Complete = 1,
        Canceled = 2
    }
}
