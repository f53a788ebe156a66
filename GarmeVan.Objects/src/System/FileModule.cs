/*
 * Forwards a file path to the core file module to find its associated executable and returns that
 * module's answer unchanged.
 */
using GarmeVan.Objects.Contracts;

namespace GarmeVan.Objects.System
{
    public class FileModule : IFileModule
    {
        GarmeVan.Core.Contracts.IFileModule file;

        public FileModule(GarmeVan.Core.Contracts.IFileModule file)
        {
            this.file = file;
        }

        public string getAssociatedExecutable(string filePath)
        {
            return file.GetAssociatedExecutable(filePath);
        }
    }
}
