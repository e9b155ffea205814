using System;
using System.IO;
using System.Linq;
using Xunit;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.HR;

namespace Plugins.Tests
{
    public class AutoCleanPatchTests
    {
        private static string[] Run(params string[] files)
        {
            string dir = PathUtils.ERPPatchDownloadPatch;
            foreach (var f in Directory.GetFiles(dir)) File.Delete(f);
            foreach (var f in files) File.WriteAllText(Path.Combine(dir, f), "x");
            ((IPlugin)new HRAutoCleanPatchPlugin()).Execute();
            return Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void KeepsNewestThreeAddsAndNewestFullOfEachGroup()
        {
            // version rollovers (5.5.0.300 -> 5.6.0.1): the first commit's swap-sort kept the older file here
            string[] left = Run(
                "ZentelixHR.Patch.5.5.0.300_Add.zip", "ZentelixHR.Patch.5.6.0.1_Add.zip",
                "ZentelixHR.Patch.5.6.0.2_Add.zip", "ZentelixHR.Patch.5.6.0.3_Add.zip",
                "ZentelixHR.Patch.5.5.0.400_Full.zip", "ZentelixHR.Patch.5.6.0.0_Full.zip",
                "ESSPLUS 3.4.3.9_Patch.zip", "ESSPLUS 3.5.0.1_Patch.zip",
                "ESSPLUS 3.5.0.2_Patch.zip", "ESSPLUS 3.5.0.3_Patch.zip",
                "5.5.20.9.exe", "5.6.10.1.exe", "readme.txt");
            Assert.Equal(new[] {
                "5.6.10.1.exe",
                "ESSPLUS 3.5.0.1_Patch.zip", "ESSPLUS 3.5.0.2_Patch.zip", "ESSPLUS 3.5.0.3_Patch.zip",
                "ZentelixHR.Patch.5.6.0.0_Full.zip", "ZentelixHR.Patch.5.6.0.1_Add.zip",
                "ZentelixHR.Patch.5.6.0.2_Add.zip", "ZentelixHR.Patch.5.6.0.3_Add.zip",
                "readme.txt" }, left);
        }

        [Fact]
        public void ExeNameWithoutNumericVersionThrowsBeforeAnyDelete()
        {
            string dir = PathUtils.ERPPatchDownloadPatch;
            Assert.Throws<FormatException>(() => Run("ZentelixHR.Patch.5.5.0.0_Full.zip", "ZentelixHR.Patch.5.5.0.1_Full.zip", "setup.v2.exe"));
            Assert.Equal(3, Directory.GetFiles(dir).Length);
        }
    }
}
