namespace Zentelix.EsClient.Management
{
    /// <summary>
    /// A server role of a product row and whether it is checked.
    /// </summary>
    class EsClientCurrentServerRoleUI
    {
        public string ServerRole { get; set; }
        public string ServerRoleName { get; set; }
        public bool IsChecked { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(ServerRoleName) ? ServerRole : ServerRoleName;
        }
    }
}
