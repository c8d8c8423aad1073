// Stand-in for the maker's Valritix.File.Extension library: the folder copy that EntityFileSaver calls.
using System.IO;

namespace Valritix.File.Extension
{
    public static class DirectoryInfoExtension
    {
        /// <summary>
        /// Copies the folder with all its files and subfolders to destDir.
        /// </summary>
        public static void CopyTo(this DirectoryInfo source, string destDir, bool overwrite)
        {
            Directory.CreateDirectory(destDir);
            foreach (var file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(destDir, file.Name), overwrite);
            }
            foreach (var dir in source.GetDirectories())
            {
                dir.CopyTo(Path.Combine(destDir, dir.Name), overwrite);
            }
        }
    }
}
