namespace Zentelix.EsPlugin.SmartLibrary.ResourceLibrary {
    using System;
    
    
    /// <summary>
    ///   一個強類型的資源類別，用於查詢當地語系化的字串等等。
    /// </summary>
    // 這個類別是自動產生的，是利用 ResGen
    // 或 Visual Studio 這類工具，透過類似 /str 的選項從 .resx 檔案中
    // 所產生的。若要新增或移除成員，請編輯您的 .ResX 檔案，然後重新執絳 ResGen，
    // (選項: /str:cs)。或者您也可以在 VS 中開啟專案上的 [屬性] 節點，
    // 然後手動變更 [資源] 設計工具內的檔案。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class DbScripts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DbScripts() {
        }
        
        /// <summary>
        ///   傳回這個類別所使用的快取的 ResourceManager 執行個體。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Zentelix.EsPlugin.SmartLibrary.ResourceLibrary.DbScripts", typeof(DbScripts).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   覆寫目前執行緒的 CurrentUICulture 屬性，對
        ///   所有資源查閱執行緒的 CurrentUICulture 屬性。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS AlarmInfo
        ///(
        ///    EmployeeID VARCHAR(50) PRIMARY KEY,
        ///    MailDebug INTEGER DEFAULT 0,
        ///    TeamsDebug INTEGER DEFAULT 0,
        ///    MailOn INTEGER DEFAULT 0,
        ///    TeamsOn INTEGER DEFAULT 0
        ///);
        ///
        ///INSERT INTO AlarmInfo (EmployeeID) VALUES (&apos;admin&apos;); 的當地語系化字串。
        /// </summary>
        internal static string Init_AlarmInfo {
            get {
                return ResourceManager.GetString("Init_AlarmInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS AlarmRecords 的當地語系化字串。
        /// </summary>
        internal static string Init_AlarmRecords {
            get {
                return ResourceManager.GetString("Init_AlarmRecords", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS DeviceInfo 的當地語系化字串。
        /// </summary>
        internal static string Init_DeviceInfo {
            get {
                return ResourceManager.GetString("Init_DeviceInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS DeviceRecords 的當地語系化字串。
        /// </summary>
        internal static string Init_DeviceRecords {
            get {
                return ResourceManager.GetString("Init_DeviceRecords", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS DiskInfo 的當地語系化字串。
        /// </summary>
        internal static string Init_DiskInfo {
            get {
                return ResourceManager.GetString("Init_DiskInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS EsxiInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Source VARCHAR(128),
        ///    Key VARCHAR(50),
        ///    Value VARCHAR(50),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string Init_EsxiInfo {
            get {
                return ResourceManager.GetString("Init_EsxiInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS ExceptionLog 的當地語系化字串。
        /// </summary>
        internal static string Init_ExceptionLog {
            get {
                return ResourceManager.GetString("Init_ExceptionLog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS FirewallInfo 的當地語系化字串。
        /// </summary>
        internal static string Init_FirewallInfo {
            get {
                return ResourceManager.GetString("Init_FirewallInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS FlowInfo 的當地語系化字串。
        /// </summary>
        internal static string Init_FlowInfo {
            get {
                return ResourceManager.GetString("Init_FlowInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS LinuxInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Source VARCHAR(128),
        ///    Key VARCHAR(50),
        ///    Value VARCHAR(50),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string Init_LinuxInfo {
            get {
                return ResourceManager.GetString("Init_LinuxInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS MacInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Source VARCHAR(128),
        ///    Key VARCHAR(50),
        ///    Value VARCHAR(50),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string Init_MacInfo {
            get {
                return ResourceManager.GetString("Init_MacInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS MsSqlInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Source VARCHAR(128),
        ///    Key VARCHAR(50),
        ///    Value VARCHAR(50),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string Init_MsSqlInfo {
            get {
                return ResourceManager.GetString("Init_MsSqlInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS NasInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Source VARCHAR(128),
        ///    Key VARCHAR(50),
        ///    Value VARCHAR(50),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string Init_NasInfo {
            get {
                return ResourceManager.GetString("Init_NasInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS OutlookInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Source VARCHAR(128),
        ///    Key VARCHAR(50),
        ///    Value VARCHAR(50),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string Init_OutlookInfo {
            get {
                return ResourceManager.GetString("Init_OutlookInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS RaidInfo 的當地語系化字串。
        /// </summary>
        internal static string Init_RaidInfo {
            get {
                return ResourceManager.GetString("Init_RaidInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS Settings 的當地語系化字串。
        /// </summary>
        internal static string Init_Settings {
            get {
                return ResourceManager.GetString("Init_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS SwitchInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Source VARCHAR(128),
        ///    Key VARCHAR(50),
        ///    Value VARCHAR(50),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string Init_SwitchInfo {
            get {
                return ResourceManager.GetString("Init_SwitchInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS UpsInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Source VARCHAR(128),
        ///    Key VARCHAR(50),
        ///    Value VARCHAR(50),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string Init_UpsInfo {
            get {
                return ResourceManager.GetString("Init_UpsInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS VersionInfo 的當地語系化字串。
        /// </summary>
        internal static string Init_VersionInfo {
            get {
                return ResourceManager.GetString("Init_VersionInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS WindowsInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Source VARCHAR(128),
        ///    Key VARCHAR(50),
        ///    Value VARCHAR(50),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string Init_WindowsInfo {
            get {
                return ResourceManager.GetString("Init_WindowsInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 ALTER TABLE FirewallInfo ADD TunnelType;
        ///ALTER TABLE FirewallInfo ADD Uptime;
        ///ALTER TABLE FirewallInfo ADD Expire; 的當地語系化字串。
        /// </summary>
        internal static string V2_1_ALTER_FirewallInfo {
            get {
                return ResourceManager.GetString("V2_1_ALTER_FirewallInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 ALTER TABLE FlowInfo ADD Uptime;
        ///ALTER TABLE FlowInfo ADD Lastupdate; 的當地語系化字串。
        /// </summary>
        internal static string V2_1_ALTER_FlowInfo {
            get {
                return ResourceManager.GetString("V2_1_ALTER_FlowInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE HardwareInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Brand VARCHAR(128),
        ///    Model VARCHAR(50),
        ///    Serial VARCHAR(128),
        ///    TotalRAM BIGINT,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string V2_1_CREATE_HardwareInfo {
            get {
                return ResourceManager.GetString("V2_1_CREATE_HardwareInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE SoftwareInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Source VARCHAR(128),
        ///    Product VARCHAR(128),
        ///    Publish DATETIME,
        ///    Version VARCHAR(50),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string V2_1_CREATE_SoftwareInfo {
            get {
                return ResourceManager.GetString("V2_1_CREATE_SoftwareInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS VeeamInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Source VARCHAR(128),
        ///    Key VARCHAR(50),
        ///    Value VARCHAR(50),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string V2_1_CREATE_VeeamInfo {
            get {
                return ResourceManager.GetString("V2_1_CREATE_VeeamInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 UPDATE Settings SET Version = &apos;v2.1.0&apos;; 的當地語系化字串。
        /// </summary>
        internal static string V2_1_INSERT_Settings {
            get {
                return ResourceManager.GetString("V2_1_INSERT_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 ALTER TABLE AlarmRecords ADD Disconnect; 的當地語系化字串。
        /// </summary>
        internal static string V2_2_1_ALTER_AlarmRecords {
            get {
                return ResourceManager.GetString("V2_2_1_ALTER_AlarmRecords", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 ALTER TABLE DeviceRecords ADD Health;
        ///ALTER TABLE DeviceRecords ADD DiskRemoved; 的當地語系化字串。
        /// </summary>
        internal static string V2_2_1_ALTER_DeviceRecords {
            get {
                return ResourceManager.GetString("V2_2_1_ALTER_DeviceRecords", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 ALTER TABLE DeviceRecords ADD DiskBad;
        ///ALTER TABLE DeviceRecords ADD ErrorLogs; 的當地語系化字串。
        /// </summary>
        internal static string V2_2_ALTER_DeviceRecords {
            get {
                return ResourceManager.GetString("V2_2_ALTER_DeviceRecords", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 ALTER TABLE HardwareInfo
        ///ADD RAIDBattery;
        ///ALTER TABLE HardwareInfo
        ///ADD RAIDBatteryStatus; 的當地語系化字串。
        /// </summary>
        internal static string V2_2_ALTER_HardwareInfo {
            get {
                return ResourceManager.GetString("V2_2_ALTER_HardwareInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS DbLog
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Source VARCHAR(128),
        ///    Content TEXT,
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string V2_2_CREATE_DbLog {
            get {
                return ResourceManager.GetString("V2_2_CREATE_DbLog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE DiskDriveInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    DeviceID VARCHAR(128),
        ///    Brand VARCHAR(128),
        ///    Type VARCHAR(128),
        ///    Size BIGINT,
        ///    InterfaceType VARCHAR(128),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string V2_2_CREATE_DiskDriveInfo {
            get {
                return ResourceManager.GetString("V2_2_CREATE_DiskDriveInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE DiskSmartInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    DeviceID VARCHAR(128),
        ///    AttributeName VARCHAR(128),
        ///    Value VARCHAR(128),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string V2_2_CREATE_DiskSmartInfo {
            get {
                return ResourceManager.GetString("V2_2_CREATE_DiskSmartInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS iLOInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Source VARCHAR(128),
        ///    Key VARCHAR(50),
        ///    Value VARCHAR(50),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string V2_2_CREATE_iLOInfo {
            get {
                return ResourceManager.GetString("V2_2_CREATE_iLOInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE WindowsEvent
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Source VARCHAR(128),
        ///    Type VARCHAR(50),
        ///    Uptime DATETIME,
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string V2_2_CREATE_WindowsEvent {
            get {
                return ResourceManager.GetString("V2_2_CREATE_WindowsEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 UPDATE Settings SET Version = &apos;v2.2.0&apos;; 的當地語系化字串。
        /// </summary>
        internal static string V2_2_INSERT_Settings {
            get {
                return ResourceManager.GetString("V2_2_INSERT_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 ALTER TABLE AcronisInfo
        ///ADD LicenseName; 的當地語系化字串。
        /// </summary>
        internal static string V2_3_1_ALTER_AcronisInfo {
            get {
                return ResourceManager.GetString("V2_3_1_ALTER_AcronisInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 DELETE FROM 
        ///    HardwareInfo
        ///WHERE 
        ///    rowid NOT IN (
        ///        SELECT MAX(rowid) 
        ///        FROM 
        ///            HardwareInfo
        ///        GROUP BY 
        ///            EmployeeID
        ///    ); 的當地語系化字串。
        /// </summary>
        internal static string V2_3_1_ALTER_HardwareInfo {
            get {
                return ResourceManager.GetString("V2_3_1_ALTER_HardwareInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS MHardwareInfo AS
        ///SELECT 
        ///    EmployeeID,
        ///    MAX(Brand) AS Brand,
        ///    MAX(Model) AS Model,
        ///    MAX(Serial) AS Serial,
        ///    MAX(TotalRAM) AS TotalRAM,
        ///    MAX(RAIDBattery) AS RAIDBattery,
        ///    MAX(RAIDBatteryStatus) AS RAIDBatteryStatus
        ///FROM HardwareInfo
        ///GROUP BY EmployeeID;
        ///
        ///DROP TABLE IF EXISTS HardwareInfo;
        ///ALTER TABLE MHardwareInfo RENAME TO HardwareInfo; 的當地語系化字串。
        /// </summary>
        internal static string V2_3_2_ALTER_HardwareInfo {
            get {
                return ResourceManager.GetString("V2_3_2_ALTER_HardwareInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS MHardwareInfo AS
        ///SELECT 
        ///    EmployeeID,
        ///    MAX(Brand) AS Brand,
        ///    MAX(Model ) AS Model,
        ///    MAX(Serial) AS Serial,
        ///    MAX(TotalRAM) AS TotalRAM,
        ///    MAX(RAIDBattery) AS RAIDBattery,
        ///    MAX(RAIDBatteryStatus) AS RAIDBatteryStatus
        ///FROM HardwareInfo
        ///GROUP BY EmployeeID;
        ///
        ///DROP TABLE IF EXISTS H [字串的其餘部分已遭截斷]&quot;; 的當地語系化字串。
        /// </summary>
        internal static string V2_3_ALTER_HardwareInfo {
            get {
                return ResourceManager.GetString("V2_3_ALTER_HardwareInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 ALTER TABLE WindowsEvent
        ///ADD Computer; 的當地語系化字串。
        /// </summary>
        internal static string V2_3_ALTER_WindowsEvent {
            get {
                return ResourceManager.GetString("V2_3_ALTER_WindowsEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS AcronisInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Connection VARCHAR(128),
        ///    Type VARCHAR(50),
        ///    Name VARCHAR(128),
        ///    StartTime DATETIME,
        ///    EndTime DATETIME,
        ///    Duration VARCHAR(50),
        ///    Annotation VARCHAR(128),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string V2_3_CREATE_AcronisInfo {
            get {
                return ResourceManager.GetString("V2_3_CREATE_AcronisInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS CobianInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    TaskName VARCHAR(128),
        ///    TaskState VARCHAR(50),
        ///    TaskInfo VARCHAR(50),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string V2_3_CREATE_CobianInfo {
            get {
                return ResourceManager.GetString("V2_3_CREATE_CobianInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS DuplicatiInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    TaskID VARCHAR(50),
        ///    TaskName VARCHAR(128),
        ///    TaskState VARCHAR(50),
        ///    TaskInfo VARCHAR(50),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string V2_3_CREATE_DuplicatiInfo {
            get {
                return ResourceManager.GetString("V2_3_CREATE_DuplicatiInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS iDRACHostInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Source VARCHAR(128),
        ///    ProductName VARCHAR(128),
        ///    Key VARCHAR(128),
        ///    Value VARCHAR(128),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string V2_3_CREATE_iDRACHostInfo {
            get {
                return ResourceManager.GetString("V2_3_CREATE_iDRACHostInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS iDRACStorageInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Category VARCHAR(128),
        ///    ComponentID VARCHAR(128),
        ///    Source VARCHAR(128),
        ///    Key VARCHAR(128),
        ///    Value VARCHAR(128),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string V2_3_CREATE_iDRACStorageInfo {
            get {
                return ResourceManager.GetString("V2_3_CREATE_iDRACStorageInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS NakivoInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Source VARCHAR(50),
        ///    Connection VARCHAR(128),
        ///    Type VARCHAR(50),
        ///    Name VARCHAR(128),
        ///    StartTime DATETIME,
        ///    EndTime DATETIME,
        ///    Duration VARCHAR(50),
        ///    Result VARCHAR(50),
        ///    Annotation VARCHAR(128),
        ///    Status VARCHAR(50),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string V2_3_CREATE_NakivoInfo {
            get {
                return ResourceManager.GetString("V2_3_CREATE_NakivoInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS SyncBackInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    ProfileName VARCHAR(128),
        ///    Computer VARCHAR(128),
        ///    Source VARCHAR(128),
        ///    Destination VARCHAR(128),
        ///    BackupType VARCHAR(50),
        ///    StartTime DATETIME,
        ///    Status VARCHAR(50),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string V2_3_CREATE_SyncBackInfo {
            get {
                return ResourceManager.GetString("V2_3_CREATE_SyncBackInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS SynologyInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Source VARCHAR(128),
        ///    Key VARCHAR(128),
        ///    Value VARCHAR(128),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string V2_3_CREATE_SynologyInfo {
            get {
                return ResourceManager.GetString("V2_3_CREATE_SynologyInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS VeritasInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Source VARCHAR(128),
        ///    Host VARCHAR(128),
        ///    Volume VARCHAR(50),
        ///    Label VARCHAR(128),
        ///    FreeMBytes VARCHAR(50),
        ///    SizeMBytes VARCHAR(50),
        ///    PercentFull VARCHAR(50),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string V2_3_CREATE_VeritasInfo {
            get {
                return ResourceManager.GetString("V2_3_CREATE_VeritasInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS WindowsServerInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Source VARCHAR(128),
        ///    Key VARCHAR(128),
        ///    Value VARCHAR(50),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string V2_3_CREATE_WindowsServerInfo {
            get {
                return ResourceManager.GetString("V2_3_CREATE_WindowsServerInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 CREATE TABLE IF NOT EXISTS WindowsUpdateInfo
        ///(
        ///    ID INTEGER PRIMARY KEY AUTOINCREMENT,
        ///    EmployeeID VARCHAR(50),
        ///    Product VARCHAR(128),
        ///    Description VARCHAR(128),
        ///    Date VARCHAR(50),
        ///    KB VARCHAR(128),
        ///    Updatetime DATETIME,
        ///    FOREIGN KEY(EmployeeID) REFERENCES DeviceInfo(EmployeeID)
        ///); 的當地語系化字串。
        /// </summary>
        internal static string V2_3_CREATE_WindowsUpdateInfo {
            get {
                return ResourceManager.GetString("V2_3_CREATE_WindowsUpdateInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 ALTER TABLE AlarmInfo
        ///ADD CpuOn;
        ///ALTER TABLE AlarmInfo
        ///ADD CpuMax;
        ///ALTER TABLE AlarmInfo
        ///ADD RamOn;
        ///ALTER TABLE AlarmInfo
        ///ADD RamMax;
        ///ALTER TABLE AlarmInfo
        ///ADD HddOn;
        ///ALTER TABLE AlarmInfo
        ///ADD HddMax;
        ///ALTER TABLE AlarmInfo
        ///ADD SmartOn;
        ///ALTER TABLE AlarmInfo
        ///ADD SmartMax;
        ///ALTER TABLE AlarmInfo
        ///ADD ExpireOn;
        ///ALTER TABLE AlarmInfo
        ///ADD ExpireMax;
        ///ALTER TABLE AlarmInfo
        ///ADD HealthOn;
        ///[字串的其餘部分已遭截斷]&quot;; 的當地語系化字串。
        /// </summary>
        internal static string V2_3_INSERT_AlarmInfo {
            get {
                return ResourceManager.GetString("V2_3_INSERT_AlarmInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 UPDATE Settings SET Version = &apos;v2.3.0&apos;; 的當地語系化字串。
        /// </summary>
        internal static string V2_3_INSERT_Settings {
            get {
                return ResourceManager.GetString("V2_3_INSERT_Settings", resourceCulture);
            }
        }
    }
}
