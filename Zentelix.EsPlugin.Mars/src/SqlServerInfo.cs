/*
 * Describes one SQL Server instance: version, edition, host OS, memory and CPU settings,
 * configuration switches and start times. GetSqlInstanse in DbBackupWarningPlugin fills only
 * ServerName and InstanceName, and every other member keeps its default there.
 */
using System;

namespace Zentelix.EsPlugin.Mars
{
    public class SqlServerInfo
    {
        /// <summary>
        /// Comes from SERVERPROPERTY ServerName and names the failure entry when a database has no
        /// recent backup.
        /// </summary>
        public string ServerName { get; set; }
        /// <summary>
        /// MSSQLSERVER for a default instance because of the ISNULL in the query; copied into every
        /// backup log entry.
        /// </summary>
        public string InstanceName { get; set; }
        public string Version { get; set; }
        public string Edition { get; set; }
        public string OSVersion { get; set; }
        public bool OSIsX64 { get; set; }
        public bool SqlServerIsX64 { get; set; }
        /// <summary>
        /// 是否有AweEnable锁页
        /// </summary>
        public bool HasAweOption { get; set; }
        /// <summary>
        /// AweEnable是否开启
        /// </summary>
        public bool AweEnable { get; set; }
        public int MaxServerMemory { get; set; }
        public int MinServerMemory { get; set; }
        public string Collation { get; set; }
        /// <summary>
        /// xp_cmdshell是否开启
        /// </summary>
        public bool XPCmdShellEnable { get; set; }
        /// <summary>
        /// 物理机CPU核心数
        /// </summary>
        public int LogicCpuCount { get; set; }
        /// <summary>
        /// 虚拟机CPU核心数
        /// </summary>
        public int ConfigCpuCount { get; set; }
        /// <summary>
        /// 物理机内存
        /// </summary>
        public long PhysicalMemory { get; set; }
        /// <summary>
        /// 虚拟机内存
        /// </summary>
        public long VirtualMemory { get; set; }
        /// <summary>
        /// 当前使用的物理缓冲池内存
        /// </summary>
        public long BufferPoolPhysicalMemory { get; set; }
        /// <summary>
        /// 需要分配的物理缓冲池内存
        /// </summary>
        public long RequiredBufferPoolPhysicalMemory { get; set; }

        public bool ClusterEnable { get; set; }

        /// <summary>
        /// 操作系统的启动时间,hh:mm:ss
        /// </summary>
        public string OSBootTime { get; set; }
        /// <summary>
        /// sqlserver的启动时间,hh:mm:ss
        /// </summary>
        public string SqlServerStartedTime { get; set; }
    }
}
