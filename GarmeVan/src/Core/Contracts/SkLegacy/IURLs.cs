/*
 * Named URLs of the legacy host, such as the start, search, logout and error pages; GetUrlByName
 * looks one up by name.
 */
namespace GarmeVan.Core.Contracts.SkLegacy
{
    public interface IURLs
    {
        string Applications { get; }

        string BusyAnim { get; }

        string Email { get; }

        string Logout { get; }

        string MediaMail { get; }

        string NavError { get; }

        string Search { get; }

        string SessionStartPage { get; }

        string StartPage { get; }

        string GetUrlByName(string name);
    }
}
