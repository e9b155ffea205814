namespace Zentelix.EsClient.Management
{
	/// <summary>
	/// Pairs a server role code with its display name.
	/// </summary>
	public class EnabelServerRole
	{
        /// <summary>
        /// 服务角色编号
        /// </summary>
        public string ServerRole { get; set; }
        /// <summary>
        /// 服务角色名称
        /// </summary>
        public string ServerRoleName { get; set; }
    }
}
