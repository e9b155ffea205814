using System.Collections.Generic;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary
{
    /// <summary>
    /// SmartInfoClass類別: 磁碟S.M.A.R.T資訊, one entry per attribute id 1-255 (readers index it directly)
    /// </summary>
    public class SmartInfoClass
    {
        public Dictionary<int, SmartAttribute> Attributes { get; set; }

        public SmartInfoClass()
        {
            Attributes = new Dictionary<int, SmartAttribute>();
            for (int id = 1; id <= 255; id++)
                Attributes[id] = new SmartAttribute { Attribute = id.ToString() };
        }//eom

        public class SmartAttribute
        {
            [Description("屬性")]
            public string Attribute { get; set; }

            [Description("目前值")]
            public int Current { get; set; }

            [Description("最差值")]
            public int Worst { get; set; }

            [Description("臨界值")]
            public int Threshold { get; set; }

            [Description("原始資料")]
            public string Data { get; set; }

            [Description("狀態")]
            public string Status { get; set; }
        }//eoc
    }//eoc
}//eon
