/*
 * Plain contract with no ServiceContract attribute that fetches the SNMP config list and reports a
 * device's update state by id.
 */
using System;
using System.ServiceModel.Activation;
using System.ServiceModel;

namespace Zentelix.EsClient.Appilication
{
    public interface ISnmpConfigService
    {
        EsResult GetSnmpConfigList();
        EsResult UploadSnmpDeviceUpdateState(String deviceId);
    }
}
