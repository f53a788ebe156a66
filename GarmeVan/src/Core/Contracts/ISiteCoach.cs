namespace GarmeVan.Core.Contracts
{
    public interface ISiteCoach
    {
        bool CanFilter { get; }

        /// <returns>null when the url is allowed, else the block data.</returns>
        dynamic CheckURL(string url);

        /// <returns>null when the content is allowed, else the block data.</returns>
        dynamic CheckHTML(string url, string html);

        void ShowBlockNotifyDialog(dynamic blockData);
    }
}
