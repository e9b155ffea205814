/*
 * Logging contract for recording exceptions and plain information messages.
 */
using System;

namespace Zentelix.EsPlugin.Evsalin.Implement.Interface
{
    public interface ILogService
    {
        void RecordException(string content, Exception exception);

        void RecordInformation(string content);
    }
}
