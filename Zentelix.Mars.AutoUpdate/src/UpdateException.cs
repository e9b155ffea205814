using System;

namespace Zentelix.Mars.AutoUpdate
{
    /// <summary>
    /// 更新过程中的异常
    /// </summary>
    [Serializable]
    public class UpdateException : Exception
    {
        public UpdateException(string message)
            : base(message)
        {
        }

        public UpdateException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
