/*
 * URL filter: CheckRestrictions rates a page or sub-frame URL as a SurfAreaRestriction.
 */
namespace GarmeVan.Core.Contracts
{
    public interface ISurfArea
    {
        bool CanFilter { get; }

        bool DisplayWarningDialog { get; }

        SurfAreaRestriction CheckRestrictions(string url, bool isSubFrame);
    }
}
