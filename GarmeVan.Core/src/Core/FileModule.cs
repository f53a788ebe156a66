/*
 * Finds the program that opens a file type by reading the registry. The extension key's default
 * value gives the ProgId, and that ProgId's shell\open\command default value gives the command
 * line.
 */
using System.IO;
using GarmeVan.Core.Contracts;
using Microsoft.Win32;

namespace GarmeVan.Core
{
    public class FileModule : IFileModule
    {
        /// <summary>The program registered to open the file's type, null when there is none.</summary>
        public string GetAssociatedExecutable(string filePath)
        {
            string progId = Registry.ClassesRoot.OpenSubKey(Path.GetExtension(filePath))?.GetValue("") as string;
            string command = progId == null ? null : Registry.ClassesRoot.OpenSubKey(progId + @"\shell\open\command")?.GetValue("") as string;
            if (string.IsNullOrEmpty(command))
            {
                return null;
            }
            // Takes the executable part of the command. For "C:\Prog\app.exe" "%1" it is the text
            // inside the first pair of quotes, C:\Prog\app.exe. Without a leading quote it is
            // everything before the first space.
            return command.StartsWith("\"") ? command.Substring(1, command.IndexOf('"', 1) - 1) : command.Split(' ')[0];
        }
    }
}
