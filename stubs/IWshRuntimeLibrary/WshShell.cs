// Stand-in for the Windows Script Host COM class WshShell (IWshRuntimeLibrary), which has no
// package and no COM host under Mono. CreateShortcut returns a shortcut object whose Save writes
// a plain text file (key=value lines) at the shortcut's path.
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }

        private sealed class WshShortcut : IWshShortcut
        {
            private readonly string _fullName;

            public WshShortcut(string fullName)
            {
                _fullName = fullName;
            }

            public string FullName { get { return _fullName; } }

            public string Arguments { get; set; }

            public string Description { get; set; }

            public string IconLocation { get; set; }

            public string TargetPath { get; set; }

            public int WindowStyle { get; set; }

            public string WorkingDirectory { get; set; }

            public void Save()
            {
                var text = new StringBuilder();
                text.AppendLine("TargetPath=" + TargetPath);
                text.AppendLine("Arguments=" + Arguments);
                text.AppendLine("WorkingDirectory=" + WorkingDirectory);
                text.AppendLine("Description=" + Description);
                text.AppendLine("IconLocation=" + IconLocation);
                text.AppendLine("WindowStyle=" + WindowStyle);
                File.WriteAllText(_fullName, text.ToString());
            }
        }
    }
}
