/*
 * Exposes build and version details by reading each value straight from a legacy version object
 * supplied at construction.
 */
using GarmeVan.Core.Contracts;
using GarmeVan.Objects.Contracts;

namespace GarmeVan.Objects
{
  public class Version : IVersion
  {
    public Version(IObjectModel objectModel, GarmeVan.Core.Contracts.SkLegacy.IVersion version, IEventHub eventHub)
    {
      this.eventHub = eventHub;
      this.objectModel = objectModel;
      this.version = version;
    }

    /// <summary>
    /// Returned as the legacy object's string, with no parsing or formatting here.
    /// </summary>
    public string buildDateTime()
    {
      return version.BuildDateTime;
    }

    public int buildNumber()
    {
      return version.BuildNumber;
    }

    public int majorVersion()
    {
      return version.MajorVersion;
    }

    public int minorVersion()
    {
      return version.MinorVersion;
    }

    /// <summary>
    /// This also comes from the legacy object and is not built from the major and minor numbers.
    /// </summary>
    public string versionString()
    {
      return version.VersionString;
    }

    private GarmeVan.Core.Contracts.SkLegacy.IVersion version;

    private IObjectModel objectModel;
    private IEventHub eventHub;
    
  }
}
