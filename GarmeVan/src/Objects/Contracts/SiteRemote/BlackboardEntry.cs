namespace GarmeVan.Objects.Contracts.SiteRemote
{
    public class BlackboardEntry
    {
        public string Key;
        public string key;
        public object Value;
        public object value;
    }
}
