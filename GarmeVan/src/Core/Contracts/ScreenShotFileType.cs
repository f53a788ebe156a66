namespace GarmeVan.Core.Contracts
{
    /// <summary>
    /// Names are the script's targetType (parsed case-insensitively).
    /// </summary>
    public enum ScreenShotFileType
    {
        Png = 0,
        Jpeg = 1,
        Bmp = 2,
        Gif = 3
    }
}
