/*
 * Carries a log file name together with that log's text content.
 */
using System.Net.Mail;
using System.Runtime.CompilerServices;

namespace Zentelix.EsClient.Appilication
{
    public class EsClientLog
    {
        public string FileName { get; set; }
        public string LogContent { get; set; }
    }
}
