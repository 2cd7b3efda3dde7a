/*
 * Writes a byte array to a file path; DownloadDocumentsAsync only forwards to SaveFileAsync.
 */
using System.IO;
using System.Threading.Tasks;

namespace phoneApp.Helpers
{
    public static class FileManager
    {
        public static async Task SaveFileAsync(string fileName, byte[] b)
        {
            // This runs synchronously and overwrites any existing file at the path.
            File.WriteAllBytes(fileName, b);
        }

        public static async Task DownloadDocumentsAsync(string fileName, byte[] b)
        {
            await SaveFileAsync(fileName, b);
        }
    }
}
