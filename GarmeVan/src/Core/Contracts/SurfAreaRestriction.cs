/*
 * Result of ISurfArea.CheckRestrictions; Allowed is 0, so a default value means allowed.
 */
namespace GarmeVan.Core.Contracts
{
    public enum SurfAreaRestriction
    {
        Allowed = 0,
        DirectoryStartpage = 1,
        NotAllowed = 2
    }
}
