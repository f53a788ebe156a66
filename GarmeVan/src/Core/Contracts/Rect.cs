/*
 * A rectangle given by its four edge coordinates rather than by its size.
 */
namespace GarmeVan.Core.Contracts
{
    public struct Rect
    {
        public int Left;

        public int Top;

        public int Right;

        public int Bottom;
    }
}
