/*
 * Captures the screen to path in the given file type, size and quality.
 */
namespace GarmeVan.Core.Contracts
{
    public interface IScreenShot
    {
        /// <param name="quality">0..1</param>
        void Capture(string path, ScreenShotFileType type, int width, int height, float quality);
    }
}
