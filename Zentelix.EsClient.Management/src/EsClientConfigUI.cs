namespace Zentelix.EsClient.Management
{
    /// <summary>
    /// The settings shown on the form; the text boxes and check boxes are bound to it.
    /// </summary>
    class EsClientConfigUI
    {
        public int ProxyType { get; set; }
        public bool AgreeToUxImproving { get; set; }
        public bool AgreeToTMS { get; set; }
        public string PlacementPoint { get; set; }
        public bool IsSettingCenter { get; set; }
        public string SettingCenterIP { get; set; }
        public string SettingCenterPort { get; set; }
    }
}
