// Stand-in for StandaloneFileBrowser (SFB), the system's open-file dialog: it prints the title and the
// filter and reads the chosen path as one line of standard input. An empty line, a path that does not
// exist or one that does not match the filter cancels it.
using System;
using System.IO;
using System.Linq;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public class StandaloneFileBrowser
    {
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            Console.WriteLine(title + " [" + string.Join("; ", extensions.Select(filter => filter.Name + ": " + string.Join(", ", filter.Extensions))) + "]");
            string path = Console.ReadLine()?.Trim();
            bool matches = extensions.Any(filter => filter.Extensions.Any(extension => string.Equals("." + extension, Path.GetExtension(path), StringComparison.OrdinalIgnoreCase)));
            return !string.IsNullOrEmpty(path) && File.Exists(path) && matches ? new[] { path } : new string[0];
        }
    }
}
