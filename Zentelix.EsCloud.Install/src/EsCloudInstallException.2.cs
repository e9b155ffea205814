/*
 * Serializable exception type that carries a message and, optionally, the inner exception that
 * caused it.
 */
using System;

namespace Zentelix.EsCloud.Install
{
    [Serializable]
    public class EsCloudInstallException : Exception
    {
        public EsCloudInstallException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException so its details stay available to callers.
        /// </summary>
        public EsCloudInstallException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
