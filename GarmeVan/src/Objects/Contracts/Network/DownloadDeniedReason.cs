namespace GarmeVan.Objects.Contracts.Network
{
    public enum DownloadDeniedReason
    {
        downloadsAreDisabled,
        downloadSizeNotAllowed,
        downloadSourceNotAllowed
    }
}
