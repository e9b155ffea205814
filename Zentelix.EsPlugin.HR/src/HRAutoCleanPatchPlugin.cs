/*
 * Prunes a patch download folder so that only the newest few archives and installers of each kind
 * remain on disk. Execute takes the folder path from PathUtils and passes it to PatchClean, which
 * lists the folder's files once and sorts each name into one of nine name-list and path-dictionary
 * pairs by extension and prefix. PatchClean then handles the groups one after another. Each group
 * over its limit is put in newest-first order by the comparison that NewestFirst builds, and every
 * file past the kept positions is deleted through its recorded full path. Nothing is kept between
 * runs, so each call works only from what is in the folder at that moment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SqlClient;
using Zentelix.Common;
using Zentelix.EsClient.Appilication;

namespace Zentelix.EsPlugin.HR
{
    /// <summary>
    /// Plugin that prunes the patch download folder so that only a few files of each patch kind
    /// stay on disk.
    /// </summary>
    public class HRAutoCleanPatchPlugin : ServiceComponent, IPlugin
    {
        #region IPlugin 成员

        /// <summary>
        /// Explicit IPlugin member that no code in this class reads, so the cleanup behaves the
        /// same whatever context is assigned.
        /// </summary>
        PluginExecuteContext IPlugin.PluginExecuteContext { get; set; }

        /// <summary>
        /// Runs one cleanup pass over the patch download folder. The same result is returned
        /// whether or not anything was deleted.
        /// </summary>
        PluginExecuteResult IPlugin.Execute()
        {
            // The folder is looked up again on every call, and this class keeps no copy of the
            // path between runs.
            string patchPath = PathUtils.ERPPatchDownloadPatch;
            
            // PatchClean has no try/catch, so an exception from listing the folder, parsing a name
            // or deleting a file leaves Execute through this call and the return below is never
            // reached. Files deleted before the exception stay deleted.
            PatchClean(patchPath);
            
            return new PluginExecuteResult(false, "");
        }

        /// <summary>
        /// Sorts every file in the folder into one of ten groups, reorders each group by the four
        /// numeric fields of its version, and deletes every file after the first one or first three
        /// positions of the reordered group. Subfolders are never looked at. Files whose extension
        /// is not .zip, .rar or .exe are never touched.
        /// </summary>
        private void PatchClean(string pPatchPath)
        {
            // Creating the DirectoryInfo does not need the folder to exist, because that is tested
            // just below.
            DirectoryInfo dir = new DirectoryInfo(pPatchPath);

            // A missing folder is not an error. Nothing is read or deleted and the method just
            // returns.
            if (dir.Exists)
            {
                // Only files directly in this folder are listed.
                FileInfo[] fileInfos = dir.GetFiles();

                // Each group keeps a list of file names, which gets reordered, and a dictionary
                // from each name to its full path. The deletion step uses that dictionary to find
                // the file on disk. Names are unique within one folder, so Dictionary.Add never
                // sees a duplicate key here.
                List<string> patchAddList = new List<string>();
                // Full archives of ZentelixHR.Patch. This group keeps one file, while the Add
                // group above keeps three.
                List<string> patchFullList = new List<string>();
                Dictionary<string, string> patchAddListPath = new Dictionary<string, string>();
                Dictionary<string, string> patchFullListPath = new Dictionary<string, string>();

                // The same pair layout for ZentelixHR.Ultimate.Patch archives, split into Add and
                // Full the same way.
                List<string> patchAdendumAddList = new List<string>();
                List<string> patchAdendumFullList = new List<string>();
                Dictionary<string, string> patchAdendumAddListPath = new Dictionary<string, string>();
                Dictionary<string, string> patchAdendumFullListPath = new Dictionary<string, string>();

                
                // Both .exe groups use the bare file name as the version, so no prefix is stripped
                // later. patchEsessExeList collects names whose third field is 100 or more and
                // patchEsessPatchName collects the rest. Each has its own path dictionary.
                List<string> patchEsessExeList = new List<string>();
                Dictionary<string, string> patchEsessExeListPath = new Dictionary<string, string>();
                List<string> patchEsessPatchName = new List<string>();
                Dictionary<string, string> patchEsessPatchListPath = new Dictionary<string, string>();

                // Archives that start with "ESSPLUS" but not "ESSPLUS Ultimate". Their version is
                // read after removing "ESSPLUS " and "_Patch".
                List<string> patchEsessPatchName_MAJOR = new List<string>();
                Dictionary<string, string> patchEsessPatchListPath_MAJOR = new Dictionary<string, string>();

                // Archives that start with "LT ESSPLUS". A separate pair means these never count
                // toward the plain ESSPLUS limit.
                List<string> patchLT_EsessPatchName_MAJOR = new List<string>();
                Dictionary<string, string> patchLT_EsessPatchListPath_MAJOR = new Dictionary<string, string>();

                // Archives that start with "ESSPLUS Ultimate". They are pruned to three on their
                // own, apart from the plain ESSPLUS group.
                List<string> patchEsess_Ultimate_PatchName_MAJOR = new List<string>();
                Dictionary<string, string> patchEsess_Ultimate_PatchListPath_MAJOR = new Dictionary<string, string>();
                
                // The extension test ignores case, but the "_Full" and "_Add" suffix tests reuse
                // the extension exactly as found. So "X_Full.ZIP" still matches "_Full.ZIP". The
                // prefix tests are case sensitive.
                foreach (FileInfo fileInfo in fileInfos)
                {
                    // Extension includes the leading dot, for example ".zip". A name without a dot
                    // gives an empty extension, matches none of the tests and is left alone.
                    string type = fileInfo.Extension;
                    // The name carries the extension. It is both what the prefix and suffix tests
                    // look at and the key for this file in its group's dictionary.
                    string name = fileInfo.Name;
                    // An archive that passes the extension test but matches none of the prefix and
                    // suffix pairs below falls through every branch and stays on disk.
                    if (type.ToLower().Equals(".zip") || type.ToLower().Equals(".rar"))
                    {
                        // "ZentelixHR.Ultimate.Patch..." does not start with "ZentelixHR.Patch", so
                        // these two branches never catch Ultimate archives.
                        if (name.StartsWith("ZentelixHR.Patch") && name.EndsWith("_Full" + type))  //ZentelixHR.Patch
                        {
                            // The name is both the list entry and the dictionary key, and the
                            // deletion step looks the path up by this exact name after reordering.
                            patchFullList.Add(fileInfo.Name);
                            patchFullListPath.Add(fileInfo.Name, fileInfo.FullName);
                        }
                        else if (name.StartsWith("ZentelixHR.Patch") && name.EndsWith("_Add" + type))
                        {
                            patchAddList.Add(fileInfo.Name);
                            patchAddListPath.Add(fileInfo.Name, fileInfo.FullName);
                        }
                        else if (name.StartsWith("ZentelixHR.Ultimate.Patch") && name.EndsWith("_Full" + type))   //ZentelixHR.Ultimate.Patch
                        {
                            patchAdendumFullList.Add(fileInfo.Name);
                            patchAdendumFullListPath.Add(fileInfo.Name, fileInfo.FullName);
                        }
                        else if (name.StartsWith("ZentelixHR.Ultimate.Patch") && name.EndsWith("_Add" + type))
                        {
                            patchAdendumAddList.Add(fileInfo.Name);
                            patchAdendumAddListPath.Add(fileInfo.Name, fileInfo.FullName);
                        }
                        else if (name.StartsWith("ESSPLUS Ultimate"))
                        {
                            patchEsess_Ultimate_PatchName_MAJOR.Add(fileInfo.Name);
                            patchEsess_Ultimate_PatchListPath_MAJOR.Add(fileInfo.Name, fileInfo.FullName);
                        }
                        else if (name.StartsWith("ESSPLUS"))
                        {
                            patchEsessPatchName_MAJOR.Add(fileInfo.Name);
                            patchEsessPatchListPath_MAJOR.Add(fileInfo.Name, fileInfo.FullName);
                        }
                        else if (name.StartsWith("LT ESSPLUS"))
                        {
                            patchLT_EsessPatchName_MAJOR.Add(fileInfo.Name);
                            patchLT_EsessPatchListPath_MAJOR.Add(fileInfo.Name, fileInfo.FullName);
                        }
                    }
                    else if (type.ToLower().Equals(".exe"))
                    {
                        // The whole file name is split on dots, so "5.5.120.3.exe" gives [5, 5,
                        // 120, 3, exe] and vernoSplit[2] is 120. Every .exe in the folder needs at
                        // least three dot-separated parts, with a numeric third one, for this
                        // conversion to succeed.
                        string[] vernoSplit = fileInfo.Name.Split('.');
                        // For example, "5.5.20.1.exe" has 20 and goes to patchEsessPatchName,
                        // which keeps one. "5.5.120.3.exe" has 120 and goes to patchEsessExeList,
                        // which keeps three.
                        if (Convert.ToInt32(vernoSplit[2]) < 100)
                        {
                            patchEsessPatchName.Add(fileInfo.Name);
                            patchEsessPatchListPath.Add(fileInfo.Name, fileInfo.FullName);
                        }
                        else
                        {
                            // This list receives the installers whose third field is 100 or more.
                            // That group is later pruned to three.
                            patchEsessExeList.Add(fileInfo.Name);
                            patchEsessExeListPath.Add(fileInfo.Name, fileInfo.FullName);
                        }
                    }
                }

                // Scratch strings shared by every reordering block below: a is the swap temporary,
                // b is the stripped name at position i, c is the stripped name at position ii1.
                string a = string.Empty;
                string b = string.Empty;
                string c = string.Empty;
                //ZentelixHR.Patch.5.5.0.202_Add.zip
                if (patchAddList.Count > 3)
                {
                    // Runs only when there are more than three Add archives, so a group of three
                    // or fewer is never reordered or pruned. After the prefix and "_Add" are
                    // removed, each name must leave four numeric dot-separated fields followed by
                    // the extension. For example, "5.5.0.202.zip" splits into [5, 5, 0, 202, zip].
                    for (int i = 0; i < patchAddList.Count; i++)
                    {
                        b = patchAddList[i];
                        b = b.Replace("ZentelixHR.Patch.", "");
                        b = b.Replace("_Add", "");
                        string[] ii = b.Split('.');
                        // Compares position i with every later position, and swaps when the later
                        // entry's major field is larger. If not, the next field is tried, down to
                        // the fourth. After a swap, ii still holds the fields of the entry that
                        // was at i before the swap.
                        for (int ii1 = i; ii1 < patchAddList.Count; ii1++)
                        {
                            // ii1 starts at i, so the first comparison is an entry against itself.
                            // It never swaps, because no field is greater than itself.
                            c = patchAddList[ii1];
                            c = c.Replace("ZentelixHR.Patch.", "");
                            c = c.Replace("_Add", "");
                            string[] i1 = c.Split('.');
                            // Only the first four fields are parsed, so the extension at index 4
                            // never takes part. The Sort after these loops reorders the whole list
                            // again, so apart from entries with equal versions, the deletion
                            // depends on that comparison and not on where these swaps leave the
                            // entries.
                            if (Convert.ToInt32(i1[0]) > Convert.ToInt32(ii[0]))
                            {
                                a = patchAddList[i];
                                patchAddList[i] = patchAddList[ii1];
                                patchAddList[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[1]) > Convert.ToInt32(ii[1]))
                            {
                                a = patchAddList[i];
                                patchAddList[i] = patchAddList[ii1];
                                patchAddList[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[2]) > Convert.ToInt32(ii[2]))
                            {
                                a = patchAddList[i];
                                patchAddList[i] = patchAddList[ii1];
                                patchAddList[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[3]) > Convert.ToInt32(ii[3]))
                            {
                                a = patchAddList[i];
                                patchAddList[i] = patchAddList[ii1];
                                patchAddList[ii1] = a;
                            }
                        }
                    }
                    // Positions 0, 1 and 2 are kept. Every later position is deleted. File.Delete
                    // throws if the file is locked or access is denied, and the rest of the
                    // cleanup is then skipped.
                    patchAddList.Sort(NewestFirst("ZentelixHR.Patch.", "_Add")); // the swaps above can leave an older version in front
                    for (int iii = 0; iii < patchAddList.Count; iii++)
                    {
                        if (iii > 2)
                        {
                            // Every name in the list was added to this dictionary in the same
                            // branch, so the lookup always finds its key.
                            string filePath = patchAddListPath[patchAddList[iii]];
                            File.Delete(filePath);
                        }
                    }
                }
                //ZentelixHR.Patch.5.5.0.0_Full.zip
                //ZentelixHR.Patch.5.5.0.400_Full.zip
                if (patchFullList.Count > 1)
                {
                    // More than one Full archive starts the pruning. "_Full" is removed along with
                    // the prefix, so "ZentelixHR.Patch.5.5.0.400_Full.zip" gives [5, 5, 0, 400,
                    // zip].
                    for (int i = 0; i < patchFullList.Count; i++)
                    {
                        b = patchFullList[i];
                        b = b.Replace("ZentelixHR.Patch.", "");
                        b = b.Replace("_Full", "");
                        string[] ii = b.Split('.');
                        for (int ii1 = i; ii1 < patchFullList.Count; ii1++)
                        {
                            c = patchFullList[ii1];
                            c = c.Replace("ZentelixHR.Patch.", "");
                            c = c.Replace("_Full", "");
                            string[] i1 = c.Split('.');
                            if (Convert.ToInt32(i1[0]) > Convert.ToInt32(ii[0]))
                            {
                                a = patchFullList[i];
                                patchFullList[i] = patchFullList[ii1];
                                patchFullList[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[1]) > Convert.ToInt32(ii[1]))
                            {
                                a = patchFullList[i];
                                patchFullList[i] = patchFullList[ii1];
                                patchFullList[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[2]) > Convert.ToInt32(ii[2]))
                            {
                                a = patchFullList[i];
                                patchFullList[i] = patchFullList[ii1];
                                patchFullList[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[3]) > Convert.ToInt32(ii[3]))
                            {
                                a = patchFullList[i];
                                patchFullList[i] = patchFullList[ii1];
                                patchFullList[ii1] = a;
                            }
                        }
                    }
                    // Only position 0 is kept. Every other Full archive is deleted.
                    patchFullList.Sort(NewestFirst("ZentelixHR.Patch.", "_Full")); // the swaps above can leave an older version in front
                    for (int iii = 0; iii < patchFullList.Count; iii++)
                    {
                        if (iii > 0)
                        {
                            // File.Delete does not throw when the file is already gone, so a file
                            // removed by something else between listing and this call is passed
                            // over.
                            File.Delete(patchFullListPath[patchFullList[iii]]);
                        }
                    }
                }

                // ZentelixHR.Ultimate.Patch.3.2.2.3_Add.zip
                if (patchAdendumAddList.Count > 3)
                {
                    // The same scheme for Ultimate Add archives, with the longer prefix removed.
                    // "ZentelixHR.Ultimate.Patch.3.2.2.3_Add.zip" becomes "3.2.2.3.zip" and splits
                    // into [3, 2, 2, 3, zip]. It runs only with more than three entries.
                    for (int i = 0; i < patchAdendumAddList.Count; i++)
                    {
                        b = patchAdendumAddList[i];
                        b = b.Replace("ZentelixHR.Ultimate.Patch.", "");
                        b = b.Replace("_Add", "");
                        string[] ii = b.Split('.');
                        for (int ii1 = i; ii1 < patchAdendumAddList.Count; ii1++)
                        {
                            c = patchAdendumAddList[ii1];
                            c = c.Replace("ZentelixHR.Ultimate.Patch.", "");
                            c = c.Replace("_Add", "");
                            string[] i1 = c.Split('.');
                            if (Convert.ToInt32(i1[0]) > Convert.ToInt32(ii[0]))
                            {
                                a = patchAdendumAddList[i];
                                patchAdendumAddList[i] = patchAdendumAddList[ii1];
                                patchAdendumAddList[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[1]) > Convert.ToInt32(ii[1]))
                            {
                                a = patchAdendumAddList[i];
                                patchAdendumAddList[i] = patchAdendumAddList[ii1];
                                patchAdendumAddList[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[2]) > Convert.ToInt32(ii[2]))
                            {
                                a = patchAdendumAddList[i];
                                patchAdendumAddList[i] = patchAdendumAddList[ii1];
                                patchAdendumAddList[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[3]) > Convert.ToInt32(ii[3]))
                            {
                                a = patchAdendumAddList[i];
                                patchAdendumAddList[i] = patchAdendumAddList[ii1];
                                patchAdendumAddList[ii1] = a;
                            }
                        }
                    }
                    // The strip strings passed here match the ones the loops use. Without the
                    // prefix, the first field would be "ZentelixHR" and the conversion inside
                    // NewestFirst would throw.
                    patchAdendumAddList.Sort(NewestFirst("ZentelixHR.Ultimate.Patch.", "_Add")); // the swaps above can leave an older version in front
                    for (int iii = 0; iii < patchAdendumAddList.Count; iii++)
                    {
                        // Keeps three, the same as the ZentelixHR.Patch Add group.
                        if (iii > 2)
                        {
                            string filePath = patchAdendumAddListPath[patchAdendumAddList[iii]];
                            File.Delete(filePath);
                        }
                    }
                }
                //ZentelixHR.Ultimate.Patch.3.2.2.0_Full.zip
                //ZentelixHR.Ultimate.Patch.3.2.2.200_Full.zip
                if (patchAdendumFullList.Count > 1)
                {
                    for (int i = 0; i < patchAdendumFullList.Count; i++)
                    {
                        b = patchAdendumFullList[i];
                        b = b.Replace("ZentelixHR.Ultimate.Patch.", "");
                        b = b.Replace("_Full", "");
                        string[] ii = b.Split('.');
                        for (int ii1 = i; ii1 < patchAdendumFullList.Count; ii1++)
                        {
                            c = patchAdendumFullList[ii1];
                            c = c.Replace("ZentelixHR.Ultimate.Patch.", "");
                            c = c.Replace("_Full", "");
                            string[] i1 = c.Split('.');
                            if (Convert.ToInt32(i1[0]) > Convert.ToInt32(ii[0]))
                            {
                                a = patchAdendumFullList[i];
                                patchAdendumFullList[i] = patchAdendumFullList[ii1];
                                patchAdendumFullList[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[1]) > Convert.ToInt32(ii[1]))
                            {
                                a = patchAdendumFullList[i];
                                patchAdendumFullList[i] = patchAdendumFullList[ii1];
                                patchAdendumFullList[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[2]) > Convert.ToInt32(ii[2]))
                            {
                                a = patchAdendumFullList[i];
                                patchAdendumFullList[i] = patchAdendumFullList[ii1];
                                patchAdendumFullList[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[3]) > Convert.ToInt32(ii[3]))
                            {
                                a = patchAdendumFullList[i];
                                patchAdendumFullList[i] = patchAdendumFullList[ii1];
                                patchAdendumFullList[ii1] = a;
                            }
                        }
                    }
                    patchAdendumFullList.Sort(NewestFirst("ZentelixHR.Ultimate.Patch.", "_Full")); // the swaps above can leave an older version in front
                    for (int iii = 0; iii < patchAdendumFullList.Count; iii++)
                    {
                        if (iii > 0)
                        {
                            File.Delete(patchAdendumFullListPath[patchAdendumFullList[iii]]);
                        }
                    }
                }

                // Installers whose third field is 100 or more. No prefix is stripped, so the name
                // itself must start with four numeric fields, for example "5.5.120.3.exe" becomes
                // [5, 5, 120, 3, exe]. More than three files triggers pruning down to three.
                if (patchEsessExeList.Count > 3)
                {
                    // Here ii and i1 start straight with the version fields, and the extension
                    // sits at index 4.
                    for (int i = 0; i < patchEsessExeList.Count; i++)
                    {
                        b = patchEsessExeList[i];
                        string[] ii = b.Split('.');
                        for (int ii1 = i; ii1 < patchEsessExeList.Count; ii1++)
                        {
                            c = patchEsessExeList[ii1];
                            string[] i1 = c.Split('.');
                            if (Convert.ToInt32(i1[0]) > Convert.ToInt32(ii[0]))
                            {
                                a = patchEsessExeList[i];
                                patchEsessExeList[i] = patchEsessExeList[ii1];
                                patchEsessExeList[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[1]) > Convert.ToInt32(ii[1]))
                            {
                                a = patchEsessExeList[i];
                                patchEsessExeList[i] = patchEsessExeList[ii1];
                                patchEsessExeList[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[2]) > Convert.ToInt32(ii[2]))
                            {
                                a = patchEsessExeList[i];
                                patchEsessExeList[i] = patchEsessExeList[ii1];
                                patchEsessExeList[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[3]) > Convert.ToInt32(ii[3]))
                            {
                                a = patchEsessExeList[i];
                                patchEsessExeList[i] = patchEsessExeList[ii1];
                                patchEsessExeList[ii1] = a;
                            }
                        }
                    }
                    // NewestFirst with no arguments strips nothing, the same as the loops above.
                    // Every name here has a third field of at least 100, so the first two fields
                    // decide the order, then the third, then the fourth.
                    patchEsessExeList.Sort(NewestFirst()); // the swaps above can leave an older version in front
                    for (int iii = 0; iii < patchEsessExeList.Count; iii++)
                    {
                        if (iii > 2)
                        {
                            string filePath = patchEsessExeListPath[patchEsessExeList[iii]];
                            File.Delete(filePath);
                        }
                    }
                }
                // Installers whose third field is below 100. The whole name is split as it stands,
                // just like the group above, but only position 0 survives.
                if (patchEsessPatchName.Count > 1)
                {
                    for (int i = 0; i < patchEsessPatchName.Count; i++)
                    {
                        b = patchEsessPatchName[i];
                        string[] ii = b.Split('.');
                        for (int ii1 = i; ii1 < patchEsessPatchName.Count; ii1++)
                        {
                            c = patchEsessPatchName[ii1];
                            string[] i1 = c.Split('.');
                            if (Convert.ToInt32(i1[0]) > Convert.ToInt32(ii[0]))
                            {
                                a = patchEsessPatchName[i];
                                patchEsessPatchName[i] = patchEsessPatchName[ii1];
                                patchEsessPatchName[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[1]) > Convert.ToInt32(ii[1]))
                            {
                                a = patchEsessPatchName[i];
                                patchEsessPatchName[i] = patchEsessPatchName[ii1];
                                patchEsessPatchName[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[2]) > Convert.ToInt32(ii[2]))
                            {
                                a = patchEsessPatchName[i];
                                patchEsessPatchName[i] = patchEsessPatchName[ii1];
                                patchEsessPatchName[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[3]) > Convert.ToInt32(ii[3]))
                            {
                                a = patchEsessPatchName[i];
                                patchEsessPatchName[i] = patchEsessPatchName[ii1];
                                patchEsessPatchName[ii1] = a;
                            }
                        }
                    }
                    patchEsessPatchName.Sort(NewestFirst()); // the swaps above can leave an older version in front
                    for (int iii = 0; iii < patchEsessPatchName.Count; iii++)
                    {
                        if (iii > 0)
                        {
                            File.Delete(patchEsessPatchListPath[patchEsessPatchName[iii]]);
                        }
                    }
                }

                if (patchEsessPatchName_MAJOR.Count > 3)
                {
                    for (int i = 0; i < patchEsessPatchName_MAJOR.Count; i++)
                    {
                        b = patchEsessPatchName_MAJOR[i];
                        b = b.Replace("ESSPLUS ", "");
                        b = b.Replace("_Patch", "");
                        string[] ii = b.Split('.');
                        for (int ii1 = i; ii1 < patchEsessPatchName_MAJOR.Count; ii1++)
                        {
                            c = patchEsessPatchName_MAJOR[ii1];
                            c = c.Replace("ESSPLUS ", "");
                            c = c.Replace("_Patch", "");
                            string[] i1 = c.Split('.');
                            if (Convert.ToInt32(i1[0]) > Convert.ToInt32(ii[0]))
                            {
                                a = patchEsessPatchName_MAJOR[i];
                                patchEsessPatchName_MAJOR[i] = patchEsessPatchName_MAJOR[ii1];
                                patchEsessPatchName_MAJOR[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[1]) > Convert.ToInt32(ii[1]))
                            {
                                a = patchEsessPatchName_MAJOR[i];
                                patchEsessPatchName_MAJOR[i] = patchEsessPatchName_MAJOR[ii1];
                                patchEsessPatchName_MAJOR[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[2]) > Convert.ToInt32(ii[2]))
                            {
                                a = patchEsessPatchName_MAJOR[i];
                                patchEsessPatchName_MAJOR[i] = patchEsessPatchName_MAJOR[ii1];
                                patchEsessPatchName_MAJOR[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[3]) > Convert.ToInt32(ii[3]))
                            {
                                a = patchEsessPatchName_MAJOR[i];
                                patchEsessPatchName_MAJOR[i] = patchEsessPatchName_MAJOR[ii1];
                                patchEsessPatchName_MAJOR[ii1] = a;
                            }
                        }
                    }
                    // Same strip strings as the loops, so NewestFirst reads the same four fields.
                    patchEsessPatchName_MAJOR.Sort(NewestFirst("ESSPLUS ", "_Patch")); // the swaps above can leave an older version in front
                    for (int iii = 0; iii < patchEsessPatchName_MAJOR.Count; iii++)
                    {
                        if (iii > 2)
                        {
                            string filePath = patchEsessPatchListPath_MAJOR[patchEsessPatchName_MAJOR[iii]];
                            File.Delete(filePath);
                        }
                    }
                }

                // "LT ESSPLUS " is stripped the same way. Three entries are kept once the group
                // exceeds three.
                if (patchLT_EsessPatchName_MAJOR.Count > 3)
                {
                    for (int i = 0; i < patchLT_EsessPatchName_MAJOR.Count; i++)
                    {
                        b = patchLT_EsessPatchName_MAJOR[i];
                        b = b.Replace("LT ESSPLUS ", "");
                        b = b.Replace("_Patch", "");
                        string[] ii = b.Split('.');
                        for (int ii1 = i; ii1 < patchLT_EsessPatchName_MAJOR.Count; ii1++)
                        {
                            c = patchLT_EsessPatchName_MAJOR[ii1];
                            c = c.Replace("LT ESSPLUS ", "");
                            c = c.Replace("_Patch", "");
                            string[] i1 = c.Split('.');
                            if (Convert.ToInt32(i1[0]) > Convert.ToInt32(ii[0]))
                            {
                                a = patchLT_EsessPatchName_MAJOR[i];
                                patchLT_EsessPatchName_MAJOR[i] = patchLT_EsessPatchName_MAJOR[ii1];
                                patchLT_EsessPatchName_MAJOR[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[1]) > Convert.ToInt32(ii[1]))
                            {
                                a = patchLT_EsessPatchName_MAJOR[i];
                                patchLT_EsessPatchName_MAJOR[i] = patchLT_EsessPatchName_MAJOR[ii1];
                                patchLT_EsessPatchName_MAJOR[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[2]) > Convert.ToInt32(ii[2]))
                            {
                                a = patchLT_EsessPatchName_MAJOR[i];
                                patchLT_EsessPatchName_MAJOR[i] = patchLT_EsessPatchName_MAJOR[ii1];
                                patchLT_EsessPatchName_MAJOR[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[3]) > Convert.ToInt32(ii[3]))
                            {
                                a = patchLT_EsessPatchName_MAJOR[i];
                                patchLT_EsessPatchName_MAJOR[i] = patchLT_EsessPatchName_MAJOR[ii1];
                                patchLT_EsessPatchName_MAJOR[ii1] = a;
                            }
                        }
                    }
                    patchLT_EsessPatchName_MAJOR.Sort(NewestFirst("LT ESSPLUS ", "_Patch")); // the swaps above can leave an older version in front
                    for (int iii = 0; iii < patchLT_EsessPatchName_MAJOR.Count; iii++)
                    {
                        if (iii > 2)
                        {
                            string filePath = patchLT_EsessPatchListPath_MAJOR[patchLT_EsessPatchName_MAJOR[iii]];
                            File.Delete(filePath);
                        }
                    }
                }
                //ESSPLUS Ultimate 3.4.3.3_Patch.zip
                if (patchEsess_Ultimate_PatchName_MAJOR.Count > 3)
                {
                    for (int i = 0; i < patchEsess_Ultimate_PatchName_MAJOR.Count; i++)
                    {
                        b = patchEsess_Ultimate_PatchName_MAJOR[i];
                        b = b.Replace("ESSPLUS Ultimate ", "");
                        b = b.Replace("_Patch", "");
                        string[] ii = b.Split('.');
                        for (int ii1 = i; ii1 < patchEsess_Ultimate_PatchName_MAJOR.Count; ii1++)
                        {
                            c = patchEsess_Ultimate_PatchName_MAJOR[ii1];
                            c = c.Replace("ESSPLUS Ultimate ", "");
                            c = c.Replace("_Patch", "");
                            string[] i1 = c.Split('.');
                            if (Convert.ToInt32(i1[0]) > Convert.ToInt32(ii[0]))
                            {
                                a = patchEsess_Ultimate_PatchName_MAJOR[i];
                                patchEsess_Ultimate_PatchName_MAJOR[i] = patchEsess_Ultimate_PatchName_MAJOR[ii1];
                                patchEsess_Ultimate_PatchName_MAJOR[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[1]) > Convert.ToInt32(ii[1]))
                            {
                                a = patchEsess_Ultimate_PatchName_MAJOR[i];
                                patchEsess_Ultimate_PatchName_MAJOR[i] = patchEsess_Ultimate_PatchName_MAJOR[ii1];
                                patchEsess_Ultimate_PatchName_MAJOR[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[2]) > Convert.ToInt32(ii[2]))
                            {
                                a = patchEsess_Ultimate_PatchName_MAJOR[i];
                                patchEsess_Ultimate_PatchName_MAJOR[i] = patchEsess_Ultimate_PatchName_MAJOR[ii1];
                                patchEsess_Ultimate_PatchName_MAJOR[ii1] = a;
                            }
                            else if (Convert.ToInt32(i1[3]) > Convert.ToInt32(ii[3]))
                            {
                                a = patchEsess_Ultimate_PatchName_MAJOR[i];
                                patchEsess_Ultimate_PatchName_MAJOR[i] = patchEsess_Ultimate_PatchName_MAJOR[ii1];
                                patchEsess_Ultimate_PatchName_MAJOR[ii1] = a;
                            }
                        }
                    }
                    // The same two strip strings are passed, so the sort reads the same fields as
                    // the loops.
                    patchEsess_Ultimate_PatchName_MAJOR.Sort(NewestFirst("ESSPLUS Ultimate ", "_Patch")); // the swaps above can leave an older version in front
                    for (int iii = 0; iii < patchEsess_Ultimate_PatchName_MAJOR.Count; iii++)
                    {
                        if (iii > 2)
                        {
                            // This is the last group. Once it is done, PatchClean returns without
                            // reporting which files were removed.
                            string filePath = patchEsess_Ultimate_PatchListPath_MAJOR[patchEsess_Ultimate_PatchName_MAJOR[iii]];
                            File.Delete(filePath);
                        }
                    }
                }

                
            }
        }

        /// <summary>
        /// Orders names newest first by the four numeric fields left once the group's prefix and suffix are removed.
        /// </summary>
        private static Comparison<string> NewestFirst(params string[] strip)
        {
            // Each strip string is removed wherever it occurs, in the order given. The first four
            // dot-separated fields of what is left then become a Version, and anything after the
            // fourth, such as the extension, is ignored. Both names are parsed again on every
            // comparison, because nothing is cached.
            Func<string, Version> version = name =>
            {
                foreach (string s in strip) name = name.Replace(s, "");
                string[] f = name.Split('.');
                // System.Version compares major, minor, build and revision in turn as integers.
                // Convert.ToInt32 throws when a field is not numeric, and List.Sort passes that on
                // wrapped in an InvalidOperationException.
                return new Version(Convert.ToInt32(f[0]), Convert.ToInt32(f[1]), Convert.ToInt32(f[2]), Convert.ToInt32(f[3]));
            };
            return (x, y) => version(y).CompareTo(version(x));
        }

        #endregion IPlugin 成员
    }
}
