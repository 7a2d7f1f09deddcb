using System;
using System.IO.Compression;

namespace HPUpdateTool
{
    /// <summary>
    /// Extracts a zip package (a .zip, or a .clh copied to .zip) with the framework's own zip support.
    /// </summary>
    public class UnZip
    {
        /// <summary>
        /// Extracts every entry of zipFile into targetDir, keeping the package's folders.
        /// </summary>
        public UnZip(string zipFile, string targetDir)
        {
            ZipFile.ExtractToDirectory(zipFile, targetDir);
        }

        /// <summary>
        /// Returns what follows the last '/' or '\', so "pkg\Img.cab" gives "Img.cab".
        /// </summary>
        public static string GetBasename(string path)
        {
            return path.Substring(path.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
        }
    }
}
