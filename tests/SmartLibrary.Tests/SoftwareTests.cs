using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Windows;

namespace SmartLibrary.Tests
{
    /// <summary>
    /// Installed programs from WMI Win32_Product (./wmi, the WmiLight stand-in's folder).
    /// </summary>
    public class SoftwareTests
    {
        [Fact]
        public void SoftwareSnapshotReplacesThePreviousOne()
        {
            Db.Control(); // the run's database is removed before the library first opens it
            var roles = new List<string> { Guid.NewGuid().ToString() };
            new SoftwareInfoControl().GetInfo(roles);
            var info = new SoftwareInfoControl().GetInfo(roles);

            Assert.Equal("PC01", info.ComputerInfo.ComputerName);
            Assert.Equal(new[] { "7-Zip 23.01|23.01", "Microsoft SQL Server 2019|15.0.2000.5" }, info.Records.Select(r => r.Caption + "|" + r.Version).OrderBy(s => s));
            var zip = info.Records.Single(r => r.Caption.StartsWith("7-Zip"));
            Assert.Equal(Guid.Parse("23170F69-40C1-2702-2301-000001000000"), zip.IdentifyingNumber);
            Assert.Equal(new DateTime(2024, 3, 5), zip.InstallDate);
            Assert.Equal(2L, Db.Scalar<long>("SELECT COUNT(*) FROM SoftwareInfo WHERE InfoID = @InfoID AND DeviceID = @DeviceID", new { info.InfoID, info.ComputerInfo.DeviceID }));
            Assert.Equal(2L, Db.Scalar<long>("SELECT COUNT(*) FROM SoftwareInfo"));
        }
    }
}
