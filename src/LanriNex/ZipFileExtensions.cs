/*
 * Unpacks a zip archive into a folder and replaces any existing files. It walks every entry,
 * creates the entry's parent folder when needed and extracts the entry with overwrite enabled.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace LanriNex
{
    public static class ZipFileExtensions
    {
        public static void ExtractToDirectoryWithOverwrite(string sourceArchiveFileName, string destinationDirectoryName,
            Encoding entryNameEncoding = null)
        {
            using (var archive = ZipFile.Open(sourceArchiveFileName, ZipArchiveMode.Read, entryNameEncoding))
            {
                foreach (var file in archive.Entries)
                {
                    var completeFileName = Path.Combine(destinationDirectoryName, file.FullName);

                    var directory = Path.GetDirectoryName(completeFileName);

                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    // An entry whose name ends in a separator is a folder entry with an empty file
                    // name, so only its directory is created.
                    if (!string.IsNullOrEmpty(Path.GetFileName(completeFileName)))
                    {
                        file.ExtractToFile(completeFileName, true);
                    }
                }
            }
        }
    }
}
