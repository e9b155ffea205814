/*
 * Turns a device row's MIB value into a connection response. A positive value counts as connected,
 * with the device model as the remark. Any other value, or an exception, gives a failure with a
 * fixed message.
 */
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Remote;
using System;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    public class TerminalInfoControl
    {
        public TerminalInfoClass.ConnectedResponse GetInfo(DeviceInfoClass.Row row)
        {
            TerminalInfoClass.ConnectedResponse response = new TerminalInfoClass.ConnectedResponse();
            response.DeviceId = row.ID.ToString("N");

            try
            {
                if (row.MIB > 0)
                {
                    response.IsSuccess = true;
                    response.Remark = new DeviceInfoControl().GetModel(row);
                }
                else
                {
                    // For example, MIB 0 gives "not found match mib", -1 gives "none create raid",
                    // and -5 keeps the default "connect failed".
                    response.IsSuccess = false;
                    response.Remark = "connect failed";
                    if (row.MIB == 0) response.Remark = "not found match mib";
                    if (row.MIB == -1) response.Remark = "none create raid";
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from GetModel, is logged and reported as "connect
                // failed", so the caller always receives a response.
                new DbActionControl().ExceptionLog(ex);
                response.IsSuccess = false;
                response.Remark = "connect failed";
            }

            return response;
        }
    }
}
