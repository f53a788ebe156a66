namespace GarmeVan.Core.Contracts
{
    public interface IGarmeVanLegacyBrowserWindow
    {
        int NumberOfOpenedBrowserWindows { get; }

        /// <exception cref="System.NotSupportedException">No legacy browser window can be opened.</exception>
        void Create(int left, int top, int width, int height, string url);
    }
}
