// Stand-in for the framework's System.Configuration.Install.AssemblyInstaller and InstallContext,
// which do nothing under Mono. AssemblyInstaller loads the assembly at the given path, creates
// every public type marked [RunInstaller(true)] that derives from Installer, and runs them as its
// nested installers in a context whose "assemblypath" parameter is that path. Messages go to the
// console and to <assembly path without extension>.InstallLog.
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace System.Configuration.Install
{
    public class AssemblyInstaller : Installer
    {
        private bool _loaded;

        public AssemblyInstaller(string fileName, string[] commandLine)
        {
            Path = fileName;
            CommandLine = commandLine;
        }

        public string Path { get; set; }

        public string[] CommandLine { get; set; }

        public override void Install(IDictionary savedState)
        {
            Prepare();
            Context.LogMessage("Installing assembly '" + Path + "'.");
            base.Install(savedState);
        }

        public override void Commit(IDictionary savedState)
        {
            Prepare();
            base.Commit(savedState);
        }

        public override void Rollback(IDictionary savedState)
        {
            Prepare();
            base.Rollback(savedState);
        }

        public override void Uninstall(IDictionary savedState)
        {
            Prepare();
            Context.LogMessage("Uninstalling assembly '" + Path + "'.");
            base.Uninstall(savedState);
        }

        private void Prepare()
        {
            string fullPath = System.IO.Path.GetFullPath(Path);
            if (Context == null)
            {
                Context = new InstallContext(System.IO.Path.ChangeExtension(fullPath, ".InstallLog"), CommandLine);
            }
            Context.Parameters["assemblypath"] = fullPath;
            if (_loaded)
            {
                return;
            }
            Type[] types;
            try
            {
                types = Assembly.LoadFrom(fullPath).GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }
            foreach (var type in types)
            {
                if (type.IsPublic && !type.IsAbstract && typeof(Installer).IsAssignableFrom(type)
                    && type.GetConstructor(Type.EmptyTypes) != null
                    && type.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller))
                {
                    Installers.Add((Installer)Activator.CreateInstance(type));
                }
            }
            if (Installers.Count == 0)
            {
                Context.LogMessage("No public installers with the RunInstallerAttribute.Yes attribute could be found in the " + fullPath + " assembly.");
            }
            _loaded = true;
        }
    }

    public class InstallContext
    {
        private readonly string _logFilePath;

        public InstallContext() : this(null, null)
        {
        }

        /// <summary>Arguments "/name=value", "-name=value" or "/name" (= "true") become Parameters;
        /// names ignore case, values keep theirs.</summary>
        public InstallContext(string logFilePath, string[] commandLine)
        {
            _logFilePath = logFilePath;
            Parameters = new StringDictionary();
            foreach (var arg in commandLine ?? new string[0])
            {
                string item = arg.TrimStart('/', '-');
                int eq = item.IndexOf('=');
                Parameters[eq < 0 ? item : item.Substring(0, eq)] = eq < 0 ? "true" : item.Substring(eq + 1);
            }
        }

        public StringDictionary Parameters { get; }

        public void LogMessage(string message)
        {
            Console.WriteLine(message);
            if (string.IsNullOrEmpty(_logFilePath))
            {
                return;
            }
            try
            {
                File.AppendAllText(_logFilePath, message + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
    }
}
