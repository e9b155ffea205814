/*
 * Reads the old and new install directories from two command-line arguments, runs
 * EsClientInstaller on them, then deletes older version folders that sit beside the folder this
 * executable runs from. Leftover folders are found by parsing sibling folder names as versions and
 * sorting them. The two highest versions are kept, as are the old and new directories. Failures go
 * to UpdateLogUtils and the "Update" file log, and the process always ends through
 * Environment.Exit: 0 after a full install and cleanup, 1 otherwise.
 */
using Zentelix.EsClient.Appilication;
using Zentelix.EsClient.Appilication.Utils;
using Zentelix.Mars.AutoUpdate;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Setup
{
    internal static class Program
    {
        private const string LogFileName = "Update";

        private static void Main(string[] args)
        {
            // Both paths fall back to the executable's own directory unless exactly two arguments
            // are given, and each one also falls back on its own when its argument is empty.
            var oldBaseDirectory = args.Length == 2 && !String.IsNullOrEmpty(args[0])
                ? args[0]
                : AppDomain.CurrentDomain.BaseDirectory;
            var newBaseDirectory = args.Length == 2 && !String.IsNullOrEmpty(args[1])
                ? args[1]
                : AppDomain.CurrentDomain.BaseDirectory;

            bool success = false;

            try
            {
                WriteLogMessage(string.Format("Begin Install:[NewVersion]:{0},[OldVersion]:{1}", newBaseDirectory, oldBaseDirectory));
                var installer = new EsClientInstaller(oldBaseDirectory, newBaseDirectory);
                installer.Install();

                // CleanUp
                WriteLogMessage("Clean Up Old Version");
                // The versions folder is the parent of the running executable's directory, not of
                // either argument path.
                var versionsFolder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent;
                List<Version> versions = new List<Version>();
                // Resolve all version strings
                Version version;
                foreach (var versionFolder in versionsFolder.GetDirectories("*", SearchOption.TopDirectoryOnly))
                {
                    if (Version.TryParse(versionFolder.Name, out version))
                    {
                        WriteLogMessage("Version:" + GetVersionFolderString(version));
                        versions.Add(version);
                    }
                }
                
                versions.Sort();

                string currentFolder = oldBaseDirectory.TrimEnd(new[] { '\\' }).TrimEnd(new[] { '/' });
                string newFolder = newBaseDirectory.TrimEnd(new[] { '\\' }).TrimEnd(new[] { '/' });
                string basePath = versionsFolder.FullName;
                // Stopping at Count - 2 spares the two highest versions; with five versions only
                // indices 0 to 2 are candidates, and with two or fewer nothing is deleted.
                for (int i = 0; i < versions.Count - 2; i++)
                {
                    var versionStr = GetVersionFolderString(versions[i]);
                    var folder = new DirectoryInfo(Path.Combine(basePath, versionStr));
                    // The name is rebuilt from the parsed version, so a folder whose real name
                    // formats differently is skipped here.
                    if (!folder.Exists)
                    {
                        continue;
                    }
                    var folderPath = folder.FullName;
                    // The old and new installs are protected even when they rank below the top
                    // two.
                    if (folderPath.Equals(currentFolder, StringComparison.OrdinalIgnoreCase) ||
                        folderPath.Equals(newFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    // Each deletion has its own try, so one locked folder neither stops the rest
                    // nor fails the run.
                    try
                    {
                        WriteLogMessage("Clean Version:" + versionStr);
                        folder.Delete(true);
                    }
                    catch (Exception cleanupEx)
                    {
                        WriteLogException(cleanupEx, "An Error Occurred When Clean Up Old Version:" + folder.FullName);
                    }
                }
                // Success is set only after install and cleanup both finish; any earlier exception
                // leaves it false.
                success = true;

                // The finally block still runs after this return and ends the process.
                return;
            }
            catch (SetupException ex)
            {
                // IsRollbackFail tells the error log whether the installer's rollback also failed.
                UpdateLogUtils.WriteErrorLog(oldBaseDirectory, newBaseDirectory, ex, ex.IsRollbackFail);
                WriteLogException(ex, "An Error Occurred When Setup Start service.");
            }
            catch (Exception ex)
            {
                // Any exception other than SetupException is logged as if its rollback did not
                // fail.
                UpdateLogUtils.WriteErrorLog(oldBaseDirectory, newBaseDirectory, ex, false);
                WriteLogException(ex, "An Error Occurred When Setup Start service.");
            }
            finally
            {
                WriteLogMessage(string.Format("End Install:[NewVersion]:{0},[OldVersion]:{1}", newBaseDirectory, oldBaseDirectory));
                // Environment.Exit here makes the exit code the only result a caller sees.
                if (success)
                {
                    Environment.Exit(0);
                }
                else
                {
                    Environment.Exit(1);
                }
            }

        }



        private static string GetVersionFolderString(Version version)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(version.Major);
            sb.Append(".");
            sb.Append(version.Minor);
            sb.Append(".");
            sb.Append(version.Build);
            sb.Append(".");
            int revision = version.Revision;
            // Positive revisions are padded to four digits, so 12345 stays "12345". A three-part
            // version has Revision -1, which is appended as "-1".
            if (revision > 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture,"{0:0000}", revision);
            }
            else
            {
                sb.Append(revision);
            }
            return sb.ToString();
        }

        private static void WriteLogMessage(string format)
        {
            FileLog.LogOperation(LogFileName, format);
        }

        private static void WriteLogException(Exception ex, string format)
        {
            FileLog.LogException(LogFileName, format, ex);
        }
    }
}
