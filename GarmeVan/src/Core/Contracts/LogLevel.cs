namespace GarmeVan.Core.Contracts
{
    /// <summary>
    /// Numbers are script API (system.log passes them as int); both spellings name one value.
    /// </summary>
    public enum LogLevel
    {
        verbose = 0,
        debug = 1,
        info = 2,
        Info = info,
        Information = info,
        warning = 3,
        Warning = warning,
        error = 4
    }
}
