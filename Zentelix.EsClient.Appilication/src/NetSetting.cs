namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// 账套连接设置: the address an account set is bound to.
    /// </summary>
    public sealed class NetSetting
    {
        public string BindToIP { get; set; }

        public string BindToPort { get; set; }
    }
}
