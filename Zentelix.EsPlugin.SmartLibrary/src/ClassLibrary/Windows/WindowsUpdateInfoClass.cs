using System;
using System.Collections.Generic;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Windows
{
    /// <summary>
    /// WindowsUpdateInfoClass類別: 已安裝更新清單
    /// </summary>
    public class WindowsUpdateInfoClass
    {
        public List<Record> Records { get; set; }

        public DateTime RecordDateTime { get; set; }

        public WindowsUpdateInfoClass()
        {
            Records = new List<Record>();
            RecordDateTime = DateTime.Now;
        }//eom

        public class Record
        {
            public string ComputerName { get; set; }
            public string UpdateName { get; set; }
            public string Description { get; set; }
            public string RealseTime { get; set; }
            public string Size { get; set; }
        }//eoc
    }//eoc
}//eon
