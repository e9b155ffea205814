using System;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Windows
{
    /// <summary>
    /// OutlookInfoClass類別: 郵件檔(PST/OST)大小
    /// </summary>
    public class OutlookInfoClass
    {
        [Description("記錄主鍵")]
        public Guid InfoID { get; set; }

        [Description("設備主鍵")]
        public Guid DeviceID { get; set; }

        [Description("郵件檔路徑")]
        public string MailPath { get; set; }

        [Description("郵件檔大小(單位GB)")]
        public decimal MailSpace { get; set; }

        [Description("記錄時間")]
        public DateTime RecordDateTime { get; set; }

        public OutlookInfoClass()
        {
            InfoID = Guid.NewGuid();
            DeviceID = Guid.NewGuid();
            MailPath = string.Empty;
            RecordDateTime = DateTime.Now;
        }//eom
    }//eoc
}//eon
