using System;
using System.ComponentModel.DataAnnotations;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary
{
    /// <summary>
    /// ExceptionInfoClass
    /// </summary>
    public class ExceptionInfoClass
    {
        /// <summary>
        /// ExceptionInfoClass
        /// </summary>
        public ExceptionInfoClass()
        {

        }//eom

        /// <summary>
        /// Row類別
        /// </summary>
        public class Row
        {
            /// <summary>
            /// 異常主鍵
            /// </summary>
            public Guid ExID { get; set; }

            /// <summary>
            /// 說明網址
            /// </summary>
            public string ExHelpLink { get; set; }

            /// <summary>
            /// 訊息
            /// </summary>
            public string ExMessage { get; set; }

            /// <summary>
            /// 來源
            /// </summary>
            public string ExSource { get; set; }

            /// <summary>
            /// 堆疊資訊
            /// </summary>
            public string ExStackTrace { get; set; }

            /// <summary>
            /// 擲回異常的方法
            /// </summary>
            public string ExTargetSite { get; set; }

            /// <summary>
            /// 異常主體
            /// </summary>
            public string ExContent { get; set; }

            /// <summary>
            /// 發生時間
            /// </summary>
            public DateTime ExDateTime { get; set; }

            /// <summary>
            /// Row類別
            /// </summary>
            public Row()
            {

            }//eom
        }//eoc
    }//eoc
}//eon
