namespace GarmeVan.Objects.Contracts
{
    public interface IScreen
    {
        int top { get; }

        int left { get; }

        int width { get; }

        int height { get; }

        bool isPrimary { get; }
    }
}
