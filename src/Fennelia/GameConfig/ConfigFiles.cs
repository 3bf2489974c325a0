using System;
using System.IO;

namespace Fennelia.GameConfig
{
    /// <summary>
    /// Finds the JSON files under assets/config, looking from the program's folder and from the
    /// working folder upwards.
    /// </summary>
    internal static class ConfigFiles
    {
        public const string Folder = "assets/config";

        /// <summary>The file's text, or null when no such file is found.</summary>
        public static string ReadText(string fileName)
        {
            var path = Find(fileName);
            return path == null ? null : File.ReadAllText(path);
        }

        public static string Find(string fileName)
        {
            foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                var directory = new DirectoryInfo(start);
                while (directory != null)
                {
                    var candidate = Path.Combine(directory.FullName, Folder, fileName);
                    if (File.Exists(candidate))
                    {
                        return candidate;
                    }

                    directory = directory.Parent;
                }
            }

            return null;
        }
    }
}
