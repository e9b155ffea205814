/*
 * An exception for install failures that records whether rollback also failed. Every constructor
 * except the three-argument one leaves IsRollbackFail false.
 */
using System;

namespace Zentelix.Mars.AutoUpdate
{
    public class SetupException : Exception
    {
        public SetupException() : base()
        {
        }

        public SetupException(string message) : base(message)
        {
        }

        public SetupException(string message, Exception innerException)
            : this(message, innerException, false)
        {
        }

        public SetupException(string message, Exception innerException, bool isRollbackFail)
            : base(message, innerException)
        {
            this.IsRollbackFail = isRollbackFail;
        }

        public bool IsRollbackFail { get; private set; }
    }
}
