/*
 * Wraps a connection result. ConnectedResponse reports a device id, whether the connection
 * succeeded and a remark, and it starts as not successful.
 */
using System;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Remote
{
    public class TerminalInfoClass
    {
        public class ConnectedResponse
        {
            public string DeviceId { get; set; }

            public Boolean IsSuccess { get; set; }

            public string Remark { get; set; }

            public ConnectedResponse()
            {
                IsSuccess = false;
            }
        }
    }
}
