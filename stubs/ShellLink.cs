// Stand-in for the Windows shell's shortcut wrapper (IShellLink and IPersistFile). There is no
// Windows shell here, so Save writes the shortcut as a plain desktop entry file.
using System;
using System.IO;

namespace Tempest.Client
{
    public class ShellLink : IDisposable
    {
        public enum LinkDisplayMode { edmNormal = 1, edmMaximized = 3, edmMinimized = 7 }

        public string Target { get; set; }
        public string WorkingDirectory { get; set; }
        public string Description { get; set; }
        public LinkDisplayMode DisplayMode { get; set; }

        public void Save(string linkFile)
        {
            // Mono names no start menu folder, so a bare file name goes where this platform keeps
            // its menu entries.
            if (Path.GetDirectoryName(linkFile) == "")
                linkFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "applications", linkFile);
            string folder = Path.GetDirectoryName(Path.GetFullPath(linkFile));
            Directory.CreateDirectory(folder);
            File.WriteAllText(linkFile,
                "[Desktop Entry]\nType=Application\nName=" + Description +
                "\nExec=mono \"" + Target + "\"\nPath=" + WorkingDirectory +
                "\nX-DisplayMode=" + DisplayMode + "\n");
        }

        public void Dispose()
        {
        }
    }
}
