/*
 * Prints a PDF file under a job name using the given PrintSettings.
 */
namespace GarmeVan.Core.Contracts.Printing
{
    public interface IPrinter
    {
        void PrintPdf(string pdfPath, string jobName, PrintSettings settings);
    }
}
