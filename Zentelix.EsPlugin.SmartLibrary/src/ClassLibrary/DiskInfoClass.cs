/*
 * Holds a list of disk readings, each with two ids, a device number, size, free space, usage, text
 * fields and a timestamp.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary
{
    public class DiskInfoClass
    {
        public List<Record> Records { get; set; }

        public DiskInfoClass()
        {
            // Starting with an empty list lets callers add records without a null check.
            this.Records = new List<Record>();
        }

        public class Record
        {
            [Description("記錄主鍵")]
            public Guid InfoID { get; set; }

            [Description("來源主鍵")]
            public Guid SourceInfoID { get; set; }

            [Description("設備代號")]
            public int DeviceNo { get; set; }

            [Description("總容量")]
            public decimal Size { get; set; }

            [Description("剩餘空間")]
            public decimal FreeSpace { get; set; }

            [Description("使用率")]
            public decimal Usage { get; set; }

            [Description("描述")]
            public string Descr { get; set; }

            [Description("狀態")]
            public string Status { get; set; }

            [Description("記錄時間")]
            public DateTime RecordDateTime { get; set; }

            public Record()
            {
                this.InfoID = Guid.NewGuid();
                // Each new record gets two separate random GUIDs, so SourceInfoID points at
                // nothing until a caller sets it.
                this.SourceInfoID = Guid.NewGuid();
                this.DeviceNo = 0;
                this.Size = 0;
                this.FreeSpace = 0;
                // Usage is never computed from Size and FreeSpace here; it stays 0 unless set.
                this.Usage = 0;
                // DateTime.Now is local time, taken when the record is built.
                this.RecordDateTime = DateTime.Now;
            }
        }
    }
}
