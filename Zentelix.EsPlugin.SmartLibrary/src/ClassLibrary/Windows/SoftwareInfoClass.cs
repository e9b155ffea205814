/*
 * Holds a list of software Records (id, caption, version, install date) for one computer, with a
 * fresh key, the computer's base details and a local record time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Windows
{
    public class SoftwareInfoClass
    {
        /// <summary>
        /// 記錄主鍵
        /// </summary>
        [Description("記錄主鍵")]
        public Guid InfoID { get; set; }

        /// <summary>
        /// 設備資訊
        /// </summary>
        [Description("設備資訊")]
        public WorkingInfoClass.BaseInfo ComputerInfo { get; set; }

        /// <summary>
        /// 記錄時間
        /// </summary>
        [Description("記錄時間")]
        public DateTime RecordDateTime { get; set; }

        public List<Record> Records { get; set; }
        
        public SoftwareInfoClass()
        {
            InfoID = Guid.NewGuid();
            // ComputerInfo is created here, so it is never null on a new instance, though its
            // string fields stay null.
            ComputerInfo = new WorkingInfoClass.BaseInfo();
            ComputerInfo.DeviceID = Guid.NewGuid();
            RecordDateTime = DateTime.Now;
            Records = new List<Record>();
        }

        public class Record
        {
            public Guid IdentifyingNumber { get; set; }

            public string Caption { get; set; }

            public string Version { get; set; }

            public DateTime InstallDate { get; set; }

            public Record()
            {
                // Record sets only InstallDate, to the local time now; IdentifyingNumber stays
                // Guid.Empty and Caption and Version stay null.
                InstallDate = DateTime.Now;
            }
        }
    }
}
