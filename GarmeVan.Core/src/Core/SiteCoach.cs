/*
 * Implements the content filter without filtering anything: CanFilter is false, both checks give
 * null and the block dialog does nothing.
 */
using GarmeVan.Core.Contracts;

namespace GarmeVan.Core
{
    /// <summary>The host's content filter; it filters nothing here.</summary>
    public class SiteCoach : ISiteCoach
    {
        public bool CanFilter
        {
            get { return false; }
        }

        public dynamic CheckURL(string url)
        {
            // Gives null for every url, so there is never a check result.
            return null;
        }

        public dynamic CheckHTML(string url, string html)
        {
            return null;
        }

        public void ShowBlockNotifyDialog(dynamic blockData)
        {
        }
    }
}
