namespace Zentelix.EsClient.Management
{
    /// <summary>
    /// One machine registered under the customer, as listed by the cloud.
    /// </summary>
    class CurrentRegisterInfo
    {
        public string SettingCenterAddress { get; set; }
        public string DeviceName { get; set; }
        public string PlacementPoint { get; set; }
    }
}
