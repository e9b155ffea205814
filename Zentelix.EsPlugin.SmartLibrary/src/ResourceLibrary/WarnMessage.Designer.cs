namespace Zentelix.EsPlugin.SmartLibrary.ResourceLibrary {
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
    internal class WarnMessage {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal WarnMessage() {
        }

        /// <summary>
        ///   傳回這個類別所使用的快取的 ResourceManager 執行個體。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Zentelix.EsPlugin.SmartLibrary.ResourceLibrary.WarnMessage", typeof(WarnMessage).Assembly);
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
        ///   查詢類似 備份軟體「Backup」於指定時段內失敗，請立即檢查 (目前時間: {{currentTimeStr1}}). 的當地語系化字串。
        /// </summary>
        internal static string AppContent_Backup {
            get {
                return ResourceManager.GetString("AppContent_Backup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 「{{EmployeeID}}」 {{ServerBrand}} {{ServerModel}} 硬碟容量已達「{{payload}}%」，請立即檢查並清理硬碟空間。 的當地語系化字串。
        /// </summary>
        internal static string AppContent_Capacity {
            get {
                return ResourceManager.GetString("AppContent_Capacity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 「{{EmployeeID}}」 {{ServerBrand}} {{ServerModel}} CPU 使用率已達「{{payload}}%」，請立即檢查並解決 CPU 使用率。 的當地語系化字串。
        /// </summary>
        internal static string AppContent_Cpu {
            get {
                return ResourceManager.GetString("AppContent_Cpu", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 「{{EmployeeID}}」 {{ServerBrand}} {{ServerModel}} 已經斷線超過 {{timeStr}}，請立即檢查並恢復連線狀態。 的當地語系化字串。
        /// </summary>
        internal static string AppContent_Disconnected {
            get {
                return ResourceManager.GetString("AppContent_Disconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 「{{EmployeeID}}」 {{ServerBrand}} {{ServerModel}} 下載速率已超過「{{payload}} KB/s」，遠高於平時，請立即檢查並解決下載速度異常問題。 的當地語系化字串。
        /// </summary>
        internal static string AppContent_Download {
            get {
                return ResourceManager.GetString("AppContent_Download", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 警告！ 你的資料庫「SQL Server 安全中心」在 24 小時內在「LOGNAME」上生成大量的存取，請立即檢查。 的當地語系化字串。
        /// </summary>
        internal static string AppContent_EventMsSqlSecurity {
            get {
                return ResourceManager.GetString("AppContent_EventMsSqlSecurity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 請注意你的Windows主機「{{EmployeeID}}」 「{{source}}」{{existHealth}}在{{currentTimeStr1}}有大量異常，請立即檢查. 的當地語系化字串。
        /// </summary>
        internal static string AppContent_EventWindowsSecurity {
            get {
                return ResourceManager.GetString("AppContent_EventWindowsSecurity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 「{{EmployeeID}}」 {{ServerBrand}} {{ServerModel}} {{deviceHostName}} 即將於 {{expire}} ({{currentTimeStr1}}) 到期，請立即檢查是否續約。 的當地語系化字串。
        /// </summary>
        internal static string AppContent_Expiration {
            get {
                return ResourceManager.GetString("AppContent_Expiration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 「{{EmployeeID}}」 {{ServerBrand}} {{ServerModel}} 流量已達「{{payload}}%」，請立即檢查並處理高流量問題。 的當地語系化字串。
        /// </summary>
        internal static string AppContent_Flow {
            get {
                return ResourceManager.GetString("AppContent_Flow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 「{{EmployeeID}}」 {{ServerBrand}} {{ServerModel}} 硬碟容量使用已達 {{payload}}%，請立即檢查並清理硬碟空間。 的當地語系化字串。
        /// </summary>
        internal static string AppContent_Hdd {
            get {
                return ResourceManager.GetString("AppContent_Hdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 「{{EmployeeID}}」 {{ServerBrand}} {{ServerModel}} 上有磁碟被移除，請立即檢查並處理。 的當地語系化字串。
        /// </summary>
        internal static string AppContent_HddRemoved {
            get {
                return ResourceManager.GetString("AppContent_HddRemoved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 「{{EmployeeID}}」 {{ServerBrand}} {{ServerModel}} 上有磁碟 SMART 異常，請立即檢查並處理。 的當地語系化字串。
        /// </summary>
        internal static string AppContent_HddSmart {
            get {
                return ResourceManager.GetString("AppContent_HddSmart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 「{{EmployeeID}}」 {{ServerBrand}} {{ServerModel}} 硬體狀態異常 ({{currentTimeStr1}})，請立即處理。 的當地語系化字串。
        /// </summary>
        internal static string AppContent_Health {
            get {
                return ResourceManager.GetString("AppContent_Health", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 電子郵件客戶端「Outlook」在 {{currentTimeStr1}} 離線了 {{time}}. 的當地語系化字串。
        /// </summary>
        internal static string AppContent_Outlook {
            get {
                return ResourceManager.GetString("AppContent_Outlook", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 伺服器上 {{payload}} 服務停止，請盡速進行排除。 的當地語系化字串。
        /// </summary>
        internal static string AppContent_Output {
            get {
                return ResourceManager.GetString("AppContent_Output", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 「{{EmployeeID}}」 {{ServerBrand}} {{ServerModel}} RAM 使用率已達「{{payload}}%」，請立即檢查並處理高 RAM 使用率問題。 的當地語系化字串。
        /// </summary>
        internal static string AppContent_Ram {
            get {
                return ResourceManager.GetString("AppContent_Ram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 「{{EmployeeID}}」 {{ServerBrand}} {{ServerModel}} {{deviceHostName}} 狀態不為 Enabled ({{currentTimeStr1}})，請立即檢查。 的當地語系化字串。
        /// </summary>
        internal static string AppContent_Status {
            get {
                return ResourceManager.GetString("AppContent_Status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 「{{EmployeeID}}」 {{ServerBrand}} {{ServerModel}} 溫度已達「{{payload}}度」，請立即檢查。 的當地語系化字串。
        /// </summary>
        internal static string AppContent_Temperature {
            get {
                return ResourceManager.GetString("AppContent_Temperature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 「{{EmployeeID}}」 {{ServerBrand}} {{ServerModel}} 上傳速率已超過「{{payload}} KB/s」，遠高於平時，請立即檢查並解決上傳速度異常問題。 的當地語系化字串。
        /// </summary>
        internal static string AppContent_Upload {
            get {
                return ResourceManager.GetString("AppContent_Upload", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 &quot;{{EmployeeID}}&quot; {{ServerBrand}} {{ServerModel}} on {{payload[1]}} {{payload[0]}}，will use up in {{payload[3]}} hours ({{currentTimeStr1}}). 的當地語系化字串。
        /// </summary>
        internal static string AppContent_WindowsHdd {
            get {
                return ResourceManager.GetString("AppContent_WindowsHdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} ({{ServerBrand}} {{ServerModel}}) 備份軟體「Backup」異常. {{Time}} 的當地語系化字串。
        /// </summary>
        internal static string MailContent_Backup {
            get {
                return ResourceManager.GetString("MailContent_Backup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} ({{ServerBrand}} {{ServerModel}}) 硬碟容量已達 {{payload}}%. 的當地語系化字串。
        /// </summary>
        internal static string MailContent_Capacity {
            get {
                return ResourceManager.GetString("MailContent_Capacity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} ({{ServerBrand}} {{ServerModel}}) CPU 使用率已達 {{payload}}%. 的當地語系化字串。
        /// </summary>
        internal static string MailContent_Cpu {
            get {
                return ResourceManager.GetString("MailContent_Cpu", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} ({{ServerBrand}} {{ServerModel}} ) 已經斷線超過 {{timeStr}}. {{Time}} 的當地語系化字串。
        /// </summary>
        internal static string MailContent_Disconnected {
            get {
                return ResourceManager.GetString("MailContent_Disconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} ({{ServerBrand}} {{ServerModel}}) 下載速率已超過 {{payload}} KB/s. 的當地語系化字串。
        /// </summary>
        internal static string MailContent_Download {
            get {
                return ResourceManager.GetString("MailContent_Download", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 SQL Server Security, 警告！ 你的資料庫 {{EmployeeID}} ({{ServerBrand}} {{ServerModel}}) 在 24 小時內在 {{time2}} 上生成 {{payload[0]}}, 的當地語系化字串。
        /// </summary>
        internal static string MailContent_EventMsSqlSecurity {
            get {
                return ResourceManager.GetString("MailContent_EventMsSqlSecurity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 警告！ 你的「{{EmployeeID}}」 「{{source}}」{{existHealth}} 在 {{currentTimeStr1}} 有大量異常. 的當地語系化字串。
        /// </summary>
        internal static string MailContent_EventWindowsSecurity {
            get {
                return ResourceManager.GetString("MailContent_EventWindowsSecurity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} ({{ServerBrand}} {{ServerModel}}) {{deviceHostName}} 即將於 {{expire}} 到期. {{currentTimeStr1}} 的當地語系化字串。
        /// </summary>
        internal static string MailContent_Expiration {
            get {
                return ResourceManager.GetString("MailContent_Expiration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} ({{ServerBrand}} {{ServerModel}}) 流量已達 {{payload}}%. 的當地語系化字串。
        /// </summary>
        internal static string MailContent_Flow {
            get {
                return ResourceManager.GetString("MailContent_Flow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} ({{ServerBrand}} {{ServerModel}}) 硬碟容量已達 {{payload}}%. 的當地語系化字串。
        /// </summary>
        internal static string MailContent_Hdd {
            get {
                return ResourceManager.GetString("MailContent_Hdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} ({{ServerBrand}} {{ServerModel}}) 有磁碟遭到移除. 的當地語系化字串。
        /// </summary>
        internal static string MailContent_HddRemoved {
            get {
                return ResourceManager.GetString("MailContent_HddRemoved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} ({{ServerBrand}} {{ServerModel}}) 有磁碟 SMART 異常. 的當地語系化字串。
        /// </summary>
        internal static string MailContent_HddSmart {
            get {
                return ResourceManager.GetString("MailContent_HddSmart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} ({{ServerBrand}} {{ServerModel}}) {{deviceHostName}} 狀態異常. {{currentTimeStr1}} 的當地語系化字串。
        /// </summary>
        internal static string MailContent_Health {
            get {
                return ResourceManager.GetString("MailContent_Health", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 電子郵件客戶端「Outlook」在 {{timeStr}} ({{currentTimeStr1}}) 離線了. 的當地語系化字串。
        /// </summary>
        internal static string MailContent_Outlook {
            get {
                return ResourceManager.GetString("MailContent_Outlook", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} ({{ServerBrand}} {{ServerModel}}) 服務 {{payload}} 停止. 的當地語系化字串。
        /// </summary>
        internal static string MailContent_Output {
            get {
                return ResourceManager.GetString("MailContent_Output", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} ({{ServerBrand}} {{ServerModel}}) RAM 使用率已達 {{payload}}%. 的當地語系化字串。
        /// </summary>
        internal static string MailContent_Ram {
            get {
                return ResourceManager.GetString("MailContent_Ram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} ({{ServerBrand}} {{ServerModel}}) {{deviceHostName}} 狀態不為 {{payload}}. 的當地語系化字串。
        /// </summary>
        internal static string MailContent_Status {
            get {
                return ResourceManager.GetString("MailContent_Status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} ({{ServerBrand}} {{ServerModel}}) 溫度 {{payload}}℃. 的當地語系化字串。
        /// </summary>
        internal static string MailContent_Temperature {
            get {
                return ResourceManager.GetString("MailContent_Temperature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} ({{ServerBrand}} {{ServerModel}}) 上傳速率已超過 {{payload}} KB/s. 的當地語系化字串。
        /// </summary>
        internal static string MailContent_Upload {
            get {
                return ResourceManager.GetString("MailContent_Upload", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} ({{ServerBrand}} {{ServerModel}}) on {{payload[1]}} {{payload[0]}}, will use up in {{payload[3]}} hours. {{currentTimeStr1}} 的當地語系化字串。
        /// </summary>
        internal static string MailContent_WindowsHdd {
            get {
                return ResourceManager.GetString("MailContent_WindowsHdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} Backup Failed. 的當地語系化字串。
        /// </summary>
        internal static string MailTitle_Backup {
            get {
                return ResourceManager.GetString("MailTitle_Backup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} Hard Disk Capacity Over {{payload}}%. 的當地語系化字串。
        /// </summary>
        internal static string MailTitle_Capacity {
            get {
                return ResourceManager.GetString("MailTitle_Capacity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} CPU Usage Over {{payload}}%. 的當地語系化字串。
        /// </summary>
        internal static string MailTitle_Cpu {
            get {
                return ResourceManager.GetString("MailTitle_Cpu", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} Lost Contact. 的當地語系化字串。
        /// </summary>
        internal static string MailTitle_Disconnected {
            get {
                return ResourceManager.GetString("MailTitle_Disconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} Download Speed Over {{payload}} KB/s. 的當地語系化字串。
        /// </summary>
        internal static string MailTitle_Download {
            get {
                return ResourceManager.GetString("MailTitle_Download", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 SQL Server Security Log Error. 的當地語系化字串。
        /// </summary>
        internal static string MailTitle_EventMsSqlSecurity {
            get {
                return ResourceManager.GetString("MailTitle_EventMsSqlSecurity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} Windows Security Log Error. 的當地語系化字串。
        /// </summary>
        internal static string MailTitle_EventWindowsSecurity {
            get {
                return ResourceManager.GetString("MailTitle_EventWindowsSecurity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} Warning Of About to Expire. 的當地語系化字串。
        /// </summary>
        internal static string MailTitle_Expiration {
            get {
                return ResourceManager.GetString("MailTitle_Expiration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} Flow Usage Over {{payload}}%. 的當地語系化字串。
        /// </summary>
        internal static string MailTitle_Flow {
            get {
                return ResourceManager.GetString("MailTitle_Flow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} Hard Disk Capacity Over {{payload}}% Left. 的當地語系化字串。
        /// </summary>
        internal static string MailTitle_Hdd {
            get {
                return ResourceManager.GetString("MailTitle_Hdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} Hard Disk Removed. 的當地語系化字串。
        /// </summary>
        internal static string MailTitle_HddRemoved {
            get {
                return ResourceManager.GetString("MailTitle_HddRemoved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} Hard Disk SMART Failed. 的當地語系化字串。
        /// </summary>
        internal static string MailTitle_HddSmart {
            get {
                return ResourceManager.GetString("MailTitle_HddSmart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} Health Lost Contact. 的當地語系化字串。
        /// </summary>
        internal static string MailTitle_Health {
            get {
                return ResourceManager.GetString("MailTitle_Health", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Email Client Offline. 的當地語系化字串。
        /// </summary>
        internal static string MailTitle_Outlook {
            get {
                return ResourceManager.GetString("MailTitle_Outlook", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} Output Lost Contact. 的當地語系化字串。
        /// </summary>
        internal static string MailTitle_Output {
            get {
                return ResourceManager.GetString("MailTitle_Output", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} RAM Usage Over {{payload}}%. 的當地語系化字串。
        /// </summary>
        internal static string MailTitle_Ram {
            get {
                return ResourceManager.GetString("MailTitle_Ram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} Status Lost Contact. 的當地語系化字串。
        /// </summary>
        internal static string MailTitle_Status {
            get {
                return ResourceManager.GetString("MailTitle_Status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} Temperature Too High. 的當地語系化字串。
        /// </summary>
        internal static string MailTitle_Temperature {
            get {
                return ResourceManager.GetString("MailTitle_Temperature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {{EmployeeID}} Upload Speed Over {{payload}} KB/s. 的當地語系化字串。
        /// </summary>
        internal static string MailTitle_Upload {
            get {
                return ResourceManager.GetString("MailTitle_Upload", resourceCulture);
            }
        }
    }
}
