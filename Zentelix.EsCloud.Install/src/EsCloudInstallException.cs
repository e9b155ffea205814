/*
 * Exception raised for install failures, carrying a message and optionally the underlying cause as
 * inner exception.
 */
using System;

namespace Zentelix.EsCloud.Install
{
    public class EsCloudInstallException : Exception
    {
        public EsCloudInstallException(string message)
            : base(message)
        {
        }
        public EsCloudInstallException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

    }
}
