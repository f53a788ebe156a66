/*
 * Describes the limited user account: its name, SID, profile and documents folders, and whether
 * the process runs as that user.
 */
namespace GarmeVan.Core.Contracts.SkLegacy
{
    public interface ISecurity
    {
        string LimitedUserMyDocuments { get; }

        string LimitedUserName { get; }

        string LimitedUserProfileDir { get; }

        string LimitedUserSID { get; }

        bool RunningAsLimitedUser { get; }

        bool SystemSecurityConfigured { get; }
    }
}
