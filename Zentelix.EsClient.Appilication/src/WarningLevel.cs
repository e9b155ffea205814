/*
 * Warning levels with Chinese Description labels for display. Ignore is -1 and None is 0, then
 * Debug through Normal count from 1 to 6, so Normal is numerically above Fatal.
 */
using System.ComponentModel;

namespace Zentelix.EsClient.Appilication
{
    public enum WarningLevel
    {
        [Description("忽略")]
        Ignore=-1,

        [Description("通过")]
        None=0,

        [Description("调试")]
        Debug,

        [Description("消息")]
        Info,

        [Description("警告")]
        Warning,

        [Description("错误")]
        Error,

        [Description("严重错误")]
        Fatal,

        [Description("正常")]
        Normal
    }
}
