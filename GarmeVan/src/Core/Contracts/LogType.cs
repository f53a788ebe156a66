namespace GarmeVan.Core.Contracts
{
    /// <summary>
    /// Numbers are script API (system.log passes them as int).
    /// </summary>
    public enum LogType
    {
        Console = 0,
        Event = 1,
        EventLog = 2,
        FileAndDatabase = 3,
        FileAndServer = 4,
        GarmeVan = 5,
        NavigationStarted = 6,
        FrameNavigationStarted = 7
    }
}
