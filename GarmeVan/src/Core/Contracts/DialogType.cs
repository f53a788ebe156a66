namespace GarmeVan.Core.Contracts
{
    /// <summary>
    /// The download dialogs carry both names the callers use.
    /// </summary>
    public enum DialogType
    {
        BlockNotify = 0,
        SurfAreaBlockNotify = 1,
        MaxWindowsDialog = 2,
        DownloadNotStartedDisabled = 3,
        DOWNLOADS_DISABLED = DownloadNotStartedDisabled,
        DownloadSizeNotAllowed = 4,
        DOWNLOAD_TOO_BIG = DownloadSizeNotAllowed,
        DownloadNotAllowed = 5,
        DOWNLOAD_NOT_ALLOWED = DownloadNotAllowed
    }
}
