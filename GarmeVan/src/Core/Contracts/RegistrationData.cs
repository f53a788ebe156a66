namespace GarmeVan.Core.Contracts
{
    /// <summary>
    /// SiteRemote connection info; the field names are script JSON.
    /// </summary>
    public class RegistrationData
    {
        public string server;

        public int port;
    }
}
