/*
 * Build identity: major, minor and build numbers, build date-time and a version string.
 */
namespace GarmeVan.Core.Contracts.SkLegacy
{
    public interface IVersion
    {
        string BuildDateTime { get; }

        int BuildNumber { get; }

        int MajorVersion { get; }

        int MinorVersion { get; }

        string VersionString { get; }
    }
}
