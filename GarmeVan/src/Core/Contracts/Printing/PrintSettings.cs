/*
 * Page options for PrintPdf: orientation, selection-only, page width and height, and a Margin
 * struct holding four integer edges.
 */
namespace GarmeVan.Core.Contracts.Printing
{
    public class PrintSettings
    {
        public bool Landscape { get; set; }

        public bool SelectionOnly { get; set; }

        public int PageWidth { get; set; }

        public int PageHeight { get; set; }

        public Margin Margin { get; set; }
    }

    public struct Margin
    {
        public int Left;

        public int Top;

        public int Right;

        public int Bottom;
    }
}
