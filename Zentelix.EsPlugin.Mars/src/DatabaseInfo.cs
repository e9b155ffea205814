/*
 * Collects what is known about one database of an account set: its location, size, collation,
 * snapshot flag, files, tables, index fragmentation and maintenance tasks.
 */
using System.Collections.Generic;

namespace Zentelix.EsPlugin.Mars
{
    public class DatabaseInfo
    {
        public string AccountSetId { get; set; }
        public string AccountSetCaption { get; set; }
        public string DatabaseName{get;set;}
        public string ServerName { get; set; }
        public string InstanceName { get; set; }
        public double DataBaseSizeMB{get;set;}
        public double UnallocatedSpaceMB{get;set;}
        public bool HasSnapShot { get; set; }
        public string Collation { get; set; }
        /// <summary>
        /// These four lists are not created here and stay null until assigned.
        /// </summary>
        public List<DatabaseFileInfo> DatabaseFiles { get; set; }
        public List<DatabaseTableInfo> DatabaseTables { get; set; }

        public List<DataTableIndexInfo> Indexes { get; set; }
        public List<MaintenanceTaskInfo> MaintenanceTasks { get; set; }
    }
}
