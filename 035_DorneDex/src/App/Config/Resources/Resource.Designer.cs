namespace DorneDex.App.Config.Resources {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс был автоматически создан при помощи StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resource {
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }
     
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, используемый этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DorneDex.App.Config.Resources.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на File is too large.\nMaximum allowed file size is {1:D} bytes.\nPlease check specified file path:\n&quot;{0}&quot;. Текущая строка File is too large.
        ///	Maximum allowed file size is {1:D} bytes.
        /// Please check specified file path:
        ///&quot;{0}&quot;.
        /// </summary>
        public static string Er_FileIsTooLargeText1 {
            get {
                return ResourceManager.GetString("Er_FileIsTooLargeText1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Add. Текущая строка Add.
        /// </summary>
        public static string Ui_AddCommandLabel {
            get {
                return ResourceManager.GetString("Ui_AddCommandLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Add DBMS connection. Текущая строка Add DBMS connection.
        /// </summary>
        public static string Ui_AddDBMSConnectionCommandTooltip {
            get {
                return ResourceManager.GetString("Ui_AddDBMSConnectionCommandTooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Advanced Settings. Текущая строка Advanced Settings.
        /// </summary>
        public static string Ui_AdvancedSettingsCommandText {
            get {
                return ResourceManager.GetString("Ui_AdvancedSettingsCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на All files. Текущая строка All files.
        /// </summary>
        public static string Ui_AllFilesFilterLabel {
            get {
                return ResourceManager.GetString("Ui_AllFilesFilterLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на View documentation. Текущая строка View documentation.
        /// </summary>
        public static string Ui_AmazonRdsSqlConnectionLinkText {
            get {
                return ResourceManager.GetString("Ui_AmazonRdsSqlConnectionLinkText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на https://aws.amazon.com/rds/sqlserver/. Текущая строка https://aws.amazon.com/rds/sqlserver/.
        /// </summary>
        public static string Ui_AmazonRdsSqlConnectionLinkUri {
            get {
                return ResourceManager.GetString("Ui_AmazonRdsSqlConnectionLinkUri", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Do not enable this feature. This feature is intended for troubleshooting only.
        ///If enabled Service will log all commands to log files. These additional logs will allow us to resolve issues much faster in case of failures.. Текущая строка Do not enable this feature. This feature is intended for troubleshooting only.
        ///If enabled Service will log all commands to log files. These additional logs will allow us to resolve issues much fa [остаток строки не уместился].
        /// </summary>
        public static string Ui_AppAdvancedLogHint {
            get {
                return ResourceManager.GetString("Ui_AppAdvancedLogHint", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Allow running command scripts specified in DBMS connections. Текущая строка Allow running command scripts specified in DBMS connections.
        /// </summary>
        public static string Ui_AppAllowRunningDBMSScriptsText {
            get {
                return ResourceManager.GetString("Ui_AppAllowRunningDBMSScriptsText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Allow running command scripts from the Service machine. Текущая строка Allow running command scripts from the Service machine.
        /// </summary>
        public static string Ui_AppAllowRunningSystemScriptsText {
            get {
                return ResourceManager.GetString("Ui_AppAllowRunningSystemScriptsText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Enable password protection. Текущая строка Enable password protection.
        /// </summary>
        public static string Ui_AppEnabledPasswordProtectionLabel {
            get {
                return ResourceManager.GetString("Ui_AppEnabledPasswordProtectionLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Apply. Текущая строка Apply.
        /// </summary>
        public static string Ui_ApplyCommandText {
            get {
                return ResourceManager.GetString("Ui_ApplyCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Settings. Текущая строка Settings.
        /// </summary>
        public static string Ui_AppSettingsHeader1 {
            get {
                return ResourceManager.GetString("Ui_AppSettingsHeader1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Test DBMS connection before save. Текущая строка Test DBMS connection before save.
        /// </summary>
        public static string Ui_AppTestDbmsConnectionBeforeSave {
            get {
                return ResourceManager.GetString("Ui_AppTestDbmsConnectionBeforeSave", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Update. Текущая строка Update.
        /// </summary>
        public static string Ui_AppUpdateHeader1 {
            get {
                return ResourceManager.GetString("Ui_AppUpdateHeader1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Start update now. Текущая строка Start update now.
        /// </summary>
        public static string Ui_AppUpdateNowTooltip {
            get {
                return ResourceManager.GetString("Ui_AppUpdateNowTooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на App update. Текущая строка App update.
        /// </summary>
        public static string Ui_AppUpdateRequestHeader1 {
            get {
                return ResourceManager.GetString("Ui_AppUpdateRequestHeader1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Downloading and starting update installer. Текущая строка Downloading and starting update installer.
        /// </summary>
        public static string Ui_AppUpdateRequestProgessText {
            get {
                return ResourceManager.GetString("Ui_AppUpdateRequestProgessText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на A new version of the Service Manager app is available. Do you want to update now? Текущая строка A new version of the Service Manager app is available. Do you want to update now?.
        /// </summary>
        public static string Ui_AppUpdateText1 {
            get {
                return ResourceManager.GetString("Ui_AppUpdateText1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на https://learn.microsoft.com/en-us/azure/azure-sql/database/connect-query-dotnet-core. Текущая строка https://learn.microsoft.com/en-us/azure/azure-sql/database/connect-query-dotnet-core.
        /// </summary>
        public static string Ui_AureSqlConnectionLinkUri {
            get {
                return ResourceManager.GetString("Ui_AureSqlConnectionLinkUri", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Authentication method. Текущая строка Authentication method.
        /// </summary>
        public static string Ui_AuthenticationMethodLabel {
            get {
                return ResourceManager.GetString("Ui_AuthenticationMethodLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на View documentation. Текущая строка View documentation.
        /// </summary>
        public static string Ui_AzureSqlConnectionLinkText {
            get {
                return ResourceManager.GetString("Ui_AzureSqlConnectionLinkText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Cancel and save. Текущая строка Cancel and save.
        /// </summary>
        public static string Ui_CancelAndSaveCommandText {
            get {
                return ResourceManager.GetString("Ui_CancelAndSaveCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Cancel. Текущая строка Cancel.
        /// </summary>
        public static string Ui_CancelCommandText {
            get {
                return ResourceManager.GetString("Ui_CancelCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Cancel. Текущая строка Cancel.
        /// </summary>
        public static string Ui_CancelCommandTooltip {
            get {
                return ResourceManager.GetString("Ui_CancelCommandTooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Change. Текущая строка Change.
        /// </summary>
        public static string Ui_ChangePasswordText {
            get {
                return ResourceManager.GetString("Ui_ChangePasswordText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Clear. Текущая строка Clear.
        /// </summary>
        public static string Ui_ClearCommandText {
            get {
                return ResourceManager.GetString("Ui_ClearCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Close. Текущая строка Close.
        /// </summary>
        public static string Ui_CloseCommandText {
            get {
                return ResourceManager.GetString("Ui_CloseCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Configure. Текущая строка Configure.
        /// </summary>
        public static string Ui_ConfigureCommandText {
            get {
                return ResourceManager.GetString("Ui_ConfigureCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Connected to Service {0}. Текущая строка Connected to Service {0}.
        /// </summary>
        public static string Ui_ConnectedToProductLabel1 {
            get {
                return ResourceManager.GetString("Ui_ConnectedToProductLabel1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на This will delete jobs and backup plans related to DBMS connection &quot;{0}&quot;. This operation cannot be undone. Do you want to delete DBMS connection &quot;{0}&quot;?. Текущая строка This will delete jobs and backup plans related to DBMS connection &quot;{0}&quot;. This operation cannot be undone. Do you want to delete DBMS connection &quot;{0}&quot;?.
        /// </summary>
        public static string Ui_ConnectionItemDeleteConfirmation2 {
            get {
                return ResourceManager.GetString("Ui_ConnectionItemDeleteConfirmation2", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на You can disable additional connection test for troubleshooting.. Текущая строка You can disable additional connection test for troubleshooting..
        /// </summary>
        public static string Ui_ConnectionSaveTestTitle {
            get {
                return ResourceManager.GetString("Ui_ConnectionSaveTestTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Test failed
        ///Duration: {2}
        ///Error message:
        ///{0}. Текущая строка Test failed
        ///Duration: {2}
        ///Error message:
        ///{0}.
        /// </summary>
        public static string Ui_ConnectionTestFailedText3 {
            get {
                return ResourceManager.GetString("Ui_ConnectionTestFailedText3", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Test connection. Текущая строка Test connection.
        /// </summary>
        public static string Ui_ConnectionTestHeaderText1 {
            get {
                return ResourceManager.GetString("Ui_ConnectionTestHeaderText1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Testing server connection {0}
        ///Timeout: {1}. Текущая строка Testing server connection {0}
        ///Timeout: {1}.
        /// </summary>
        public static string Ui_ConnectionTestRunningText2 {
            get {
                return ResourceManager.GetString("Ui_ConnectionTestRunningText2", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Test successful
        ///Duration: {0}
        ///Server version: {1}. Текущая строка Test successful
        ///Duration: {0}
        ///Server version: {1}.
        /// </summary>
        public static string Ui_ConnectionTestSuccessText2 {
            get {
                return ResourceManager.GetString("Ui_ConnectionTestSuccessText2", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Test. Текущая строка Test.
        /// </summary>
        public static string Ui_ConnectionTestTitle {
            get {
                return ResourceManager.GetString("Ui_ConnectionTestTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Connect via SSH tunnel. Текущая строка Connect via SSH tunnel.
        /// </summary>
        public static string Ui_ConnectSSHTunnelLabel {
            get {
                return ResourceManager.GetString("Ui_ConnectSSHTunnelLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Create job. Текущая строка Create job.
        /// </summary>
        public static string Ui_CreateJobCommandText {
            get {
                return ResourceManager.GetString("Ui_CreateJobCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Start new backup job for this DBMS connection. Текущая строка Start new backup job for this DBMS connection.
        /// </summary>
        public static string Ui_CreateJobCommandTooltip {
            get {
                return ResourceManager.GetString("Ui_CreateJobCommandTooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Time to wait for a database connection to establish before terminating the attempt and generating an error. Текущая строка Time to wait for a database connection to establish before terminating the attempt and generating an error.
        /// </summary>
        public static string Ui_DbConnectionTimeoutValueTooltip {
            get {
                return ResourceManager.GetString("Ui_DbConnectionTimeoutValueTooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на DBMS Connections. Текущая строка DBMS Connections.
        /// </summary>
        public static string Ui_DBMSConnectionsLabel {
            get {
                return ResourceManager.GetString("Ui_DBMSConnectionsLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на DBMS Connections ({0}). Текущая строка DBMS Connections ({0}).
        /// </summary>
        public static string Ui_DBMSConnectionsLabel1 {
            get {
                return ResourceManager.GetString("Ui_DBMSConnectionsLabel1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на DBMS Connections. Текущая строка DBMS Connections.
        /// </summary>
        public static string Ui_DBMSConnectionWindowTitle {
            get {
                return ResourceManager.GetString("Ui_DBMSConnectionWindowTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Database name. Текущая строка Database name.
        /// </summary>
        public static string Ui_DefaultDatabase {
            get {
                return ResourceManager.GetString("Ui_DefaultDatabase", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Deleting advanced log files. Текущая строка Deleting advanced log files.
        /// </summary>
        public static string Ui_DeleteAdvancedLogFilesProgressText1 {
            get {
                return ResourceManager.GetString("Ui_DeleteAdvancedLogFilesProgressText1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Advanced log files deleted.. Текущая строка Advanced log files deleted..
        /// </summary>
        public static string Ui_DeleteAdvancedLogFilesSuccessText1 {
            get {
                return ResourceManager.GetString("Ui_DeleteAdvancedLogFilesSuccessText1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Delete connection. Текущая строка Delete connection.
        /// </summary>
        public static string Ui_DeleteConnectionHeader1 {
            get {
                return ResourceManager.GetString("Ui_DeleteConnectionHeader1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Deleting DBMS connection &quot;{0}&quot;
        ///Platform: {1}. Текущая строка Deleting DBMS connection &quot;{0}&quot;
        ///Platform: {1}.
        /// </summary>
        public static string Ui_DeleteConnectionProgressText2 {
            get {
                return ResourceManager.GetString("Ui_DeleteConnectionProgressText2", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Delete DBMS connection. Текущая строка Delete DBMS connection.
        /// </summary>
        public static string Ui_DeleteDBMSConnectionCommandTooltip {
            get {
                return ResourceManager.GetString("Ui_DeleteDBMSConnectionCommandTooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Delete log files. Текущая строка Delete log files.
        /// </summary>
        public static string Ui_DeleteLogFilesCommandText {
            get {
                return ResourceManager.GetString("Ui_DeleteLogFilesCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Delete more. Текущая строка Delete more.
        /// </summary>
        public static string Ui_DeleteMoreCommandText {
            get {
                return ResourceManager.GetString("Ui_DeleteMoreCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Disconnect from the Service {0}. Текущая строка Disconnect from the Service {0}.
        /// </summary>
        public static string Ui_DisconnectCommandTooltip1 {
            get {
                return ResourceManager.GetString("Ui_DisconnectCommandTooltip1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Disconnect from the Service. Текущая строка Disconnect from the Service.
        /// </summary>
        public static string Ui_DisconnectFromServiceHeader1 {
            get {
                return ResourceManager.GetString("Ui_DisconnectFromServiceHeader1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Disconnecting from the Service {0}. Текущая строка Disconnecting from the Service {0}.
        /// </summary>
        public static string Ui_DisconnectingProgressText1 {
            get {
                return ResourceManager.GetString("Ui_DisconnectingProgressText1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Do not show this message again. Текущая строка Do not show this message again.
        /// </summary>
        public static string Ui_DoNotShowDialogAgainText {
            get {
                return ResourceManager.GetString("Ui_DoNotShowDialogAgainText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Edit. Текущая строка Edit.
        /// </summary>
        public static string Ui_EditCommandLabel {
            get {
                return ResourceManager.GetString("Ui_EditCommandLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Edit connection settings. Текущая строка Edit connection settings.
        /// </summary>
        public static string Ui_EditConnectionCommandText {
            get {
                return ResourceManager.GetString("Ui_EditConnectionCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Edit DBMS connection. Текущая строка Edit DBMS connection.
        /// </summary>
        public static string Ui_EditDBMSConnectionCommandTooltip {
            get {
                return ResourceManager.GetString("Ui_EditDBMSConnectionCommandTooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Edit name. Текущая строка Edit name.
        /// </summary>
        public static string Ui_EditMachineNameCommandTooltip {
            get {
                return ResourceManager.GetString("Ui_EditMachineNameCommandTooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Edit more. Текущая строка Edit more.
        /// </summary>
        public static string Ui_EditMoreCommandText {
            get {
                return ResourceManager.GetString("Ui_EditMoreCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Enabled. Текущая строка Enabled.
        /// </summary>
        public static string Ui_EnabledLabel {
            get {
                return ResourceManager.GetString("Ui_EnabledLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Encrypt server connection. Текущая строка Encrypt server connection.
        /// </summary>
        public static string Ui_EncryptServerConnectionLabel {
            get {
                return ResourceManager.GetString("Ui_EncryptServerConnectionLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Enter password. Текущая строка Enter password.
        /// </summary>
        public static string Ui_EnterPasswordHeaderText {
            get {
                return ResourceManager.GetString("Ui_EnterPasswordHeaderText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Error. Текущая строка Error.
        /// </summary>
        public static string Ui_ErrorHeaderText1 {
            get {
                return ResourceManager.GetString("Ui_ErrorHeaderText1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Host name. Текущая строка Host name.
        /// </summary>
        public static string UI_HostnameLabel {
            get {
                return ResourceManager.GetString("UI_HostnameLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Ignore and save. Текущая строка Ignore and save.
        /// </summary>
        public static string Ui_IgnoreAndSaveCommandText {
            get {
                return ResourceManager.GetString("Ui_IgnoreAndSaveCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Invalid password. Текущая строка Invalid password.
        /// </summary>
        public static string Ui_InvalidPasswordError {
            get {
                return ResourceManager.GetString("Ui_InvalidPasswordError", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Load SSH private key from file. Текущая строка Load SSH private key from file.
        /// </summary>
        public static string Ui_LoadSSHPrivateKeyFromFileCommandText {
            get {
                return ResourceManager.GetString("Ui_LoadSSHPrivateKeyFromFileCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Local mapped port. Текущая строка Local mapped port.
        /// </summary>
        public static string Ui_LocalMappedPort {
            get {
                return ResourceManager.GetString("Ui_LocalMappedPort", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на No. Текущая строка No.
        /// </summary>
        public static string Ui_NoCommandText {
            get {
                return ResourceManager.GetString("Ui_NoCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на OK. Текущая строка OK.
        /// </summary>
        public static string Ui_OkCommandText {
            get {
                return ResourceManager.GetString("Ui_OkCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на OK ({0}). Текущая строка OK ({0}).
        /// </summary>
        public static string Ui_OkCountdownCommandText1 {
            get {
                return ResourceManager.GetString("Ui_OkCountdownCommandText1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Open settings directory on the Service {0}. Текущая строка Open settings directory on the Service {0}.
        /// </summary>
        public static string Ui_OpenAppSettingsCommandTooltip1 {
            get {
                return ResourceManager.GetString("Ui_OpenAppSettingsCommandTooltip1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Open folder. Текущая строка Open folder.
        /// </summary>
        public static string Ui_OpenFolderCommandText {
            get {
                return ResourceManager.GetString("Ui_OpenFolderCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Pass mode. Текущая строка Pass mode.
        /// </summary>
        public static string Ui_PassPasswordModeLabel {
            get {
                return ResourceManager.GetString("Ui_PassPasswordModeLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Confirm password. Текущая строка Confirm password.
        /// </summary>
        public static string Ui_PasswordConfirmLabel {
            get {
                return ResourceManager.GetString("Ui_PasswordConfirmLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Specify password in environment variable. Текущая строка Specify password in environment variable.
        /// </summary>
        public static string Ui_PasswordInEnvVarCommandText {
            get {
                return ResourceManager.GetString("Ui_PasswordInEnvVarCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Specify password in file. Текущая строка Specify password in file.
        /// </summary>
        public static string Ui_PasswordInFileCommandText {
            get {
                return ResourceManager.GetString("Ui_PasswordInFileCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Password. Текущая строка Password.
        /// </summary>
        public static string Ui_PasswordLabel {
            get {
                return ResourceManager.GetString("Ui_PasswordLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Passwords are not equal. Текущая строка Passwords are not equal.
        /// </summary>
        public static string Ui_PasswordsNotEqual_Text {
            get {
                return ResourceManager.GetString("Ui_PasswordsNotEqual_Text", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Path to DBMS &quot;bin&quot; folder. Текущая строка Path to DBMS &quot;bin&quot; folder.
        /// </summary>
        public static string Ui_PathToBinFolderLabel {
            get {
                return ResourceManager.GetString("Ui_PathToBinFolderLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Path to DBMS &quot;bin&quot; folder ({0}). Текущая строка Path to DBMS &quot;bin&quot; folder ({0}).
        /// </summary>
        public static string Ui_PathToDBMSBinFolderTitle1 {
            get {
                return ResourceManager.GetString("Ui_PathToDBMSBinFolderTitle1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Example phpMyAdmin url: [url].
        ///If your phpMyAdmin is deployed in subdirectory &quot;pma&quot;, then please specify in the phpMyAdmin field url like this: [url]. Текущая строка Example phpMyAdmin url: [url].
        ///If your phpMyAdmin is deployed in subdirectory &quot;pma&quot;, then please specify in the phpMyAdmin field url like this: [url].
        /// </summary>
        public static string Ui_PhpMyAdminUrlExampleText {
            get {
                return ResourceManager.GetString("Ui_PhpMyAdminUrlExampleText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Port. Текущая строка Port.
        /// </summary>
        public static string Ui_PortLabel {
            get {
                return ResourceManager.GetString("Ui_PortLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Specify password in the PGPASSWORD environment variable. Text: &quot;{0}&quot;.
        ///See documentation for more information about Libpq Password File and PGPASSWORD environment variable:
        ///{1}. Текущая строка Specify password in the PGPASSWORD environment variable. Text: &quot;{0}&quot;.
        ///See documentation for more information about Libpq Password File and PGPASSWORD environment variable:
        ///{1}.
        /// </summary>
        public static string Ui_PostgreSqlConnectionPasswordInEnvVarTooltip2 {
            get {
                return ResourceManager.GetString("Ui_PostgreSqlConnectionPasswordInEnvVarTooltip2", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на https://www.postgresql.org/docs/current/libpq-envars.html. Текущая строка https://www.postgresql.org/docs/current/libpq-envars.html.
        /// </summary>
        public static string Ui_PostgreSqlConnectionPasswordInEnvVarUri {
            get {
                return ResourceManager.GetString("Ui_PostgreSqlConnectionPasswordInEnvVarUri", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Specify password in the PGPASSFILE file. Text: &quot;{0}&quot;. Текущая строка Specify password in the PGPASSFILE file. Text: &quot;{0}&quot;.
        /// </summary>
        public static string Ui_PostgreSqlConnectionPasswordInFileTooltip2 {
            get {
                return ResourceManager.GetString("Ui_PostgreSqlConnectionPasswordInFileTooltip2", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на https://www.postgresql.org/docs/current/libpq-pgpass.html. Текущая строка https://www.postgresql.org/docs/current/libpq-pgpass.html.
        /// </summary>
        public static string Ui_PostgreSqlConnectionPasswordInFileUri {
            get {
                return ResourceManager.GetString("Ui_PostgreSqlConnectionPasswordInFileUri", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Private key. Текущая строка Private key.
        /// </summary>
        public static string Ui_PrivateKeyLabel {
            get {
                return ResourceManager.GetString("Ui_PrivateKeyLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на This is a message from the Service Manager app. 
        ///Please enter password for the SSH private key that was specified for the &quot;{0}&quot; SSH tunnel.. Текущая строка This is a message from the Service Manager app. 
        ///Please enter password for the SSH private key that was specified for the &quot;{0}&quot; SSH tunnel..
        /// </summary>
        public static string Ui_PrivateKeyPasswordEnterDescription {
            get {
                return ResourceManager.GetString("Ui_PrivateKeyPasswordEnterDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Important: you should configure Host name to connect to remote SQL server without SSH tunnel (&quot;{0}&quot; port).. Текущая строка Important: you should configure Host name to connect to remote SQL server without SSH tunnel (&quot;{0}&quot; port)..
        /// </summary>
        public static string Ui_RemoteSqlConnectionHint {
            get {
                return ResourceManager.GetString("Ui_RemoteSqlConnectionHint", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на View documentation. Текущая строка View documentation.
        /// </summary>
        public static string Ui_RemoteSqlConnectionLinkText {
            get {
                return ResourceManager.GetString("Ui_RemoteSqlConnectionLinkText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на https://learn.microsoft.com/en-us/sql/database-engine/configure-windows/configure-a-windows-firewall-for-database-engine-access. Текущая строка https://learn.microsoft.com/en-us/sql/database-engine/configure-windows/configure-a-windows-firewall-for-database-engine-access.
        /// </summary>
        public static string Ui_RemoteSqlConnectionLinkUri {
            get {
                return ResourceManager.GetString("Ui_RemoteSqlConnectionLinkUri", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на DBMS connection &quot;{0}&quot; with the specified database settings already exists.
        ///Do you want to continue and create another DBMS connection? (possible duplicate). Текущая строка DBMS connection &quot;{0}&quot; with the specified database settings already exists.
        ///Do you want to continue and create another DBMS connection? (possible duplicate).
        /// </summary>
        public static string Ui_ReplaceDBMSConnectionRequest2 {
            get {
                return ResourceManager.GetString("Ui_ReplaceDBMSConnectionRequest2", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Save and close. Текущая строка Save and close.
        /// </summary>
        public static string Ui_SaveAndCloseCommandText {
            get {
                return ResourceManager.GetString("Ui_SaveAndCloseCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Save changes. Текущая строка Save changes.
        /// </summary>
        public static string Ui_SaveCommandTooltip {
            get {
                return ResourceManager.GetString("Ui_SaveCommandTooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Save DBMS connection. Текущая строка Save DBMS connection.
        /// </summary>
        public static string Ui_SaveDBMSConnectionHeader1 {
            get {
                return ResourceManager.GetString("Ui_SaveDBMSConnectionHeader1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Saving DBMS connection &quot;{0}&quot;
        ///Platform: {1}. Текущая строка Saving DBMS connection &quot;{0}&quot;
        ///Platform: {1}.
        /// </summary>
        public static string Ui_SaveDBMSConnectionProgressText2 {
            get {
                return ResourceManager.GetString("Ui_SaveDBMSConnectionProgressText2", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на seconds. Текущая строка seconds.
        /// </summary>
        public static string Ui_SecondsValueText {
            get {
                return ResourceManager.GetString("Ui_SecondsValueText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Secret key for encryption. Текущая строка Secret key for encryption.
        /// </summary>
        public static string Ui_SecretKeyLabel {
            get {
                return ResourceManager.GetString("Ui_SecretKeyLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Select server type. Текущая строка Select server type.
        /// </summary>
        public static string Ui_SelectServerTypeText {
            get {
                return ResourceManager.GetString("Ui_SelectServerTypeText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Sending. Текущая строка Sending.
        /// </summary>
        public static string Ui_SendAdvancedLogToDevsProgressText1 {
            get {
                return ResourceManager.GetString("Ui_SendAdvancedLogToDevsProgressText1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Log sent.. Текущая строка Log sent..
        /// </summary>
        public static string Ui_SendAdvancedLogToDevsSuccessText1 {
            get {
                return ResourceManager.GetString("Ui_SendAdvancedLogToDevsSuccessText1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Send to developers. Текущая строка Send to developers.
        /// </summary>
        public static string Ui_SendLogToDevsCommandText {
            get {
                return ResourceManager.GetString("Ui_SendLogToDevsCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Server. Текущая строка Server.
        /// </summary>
        public static string Ui_ServerLabel {
            get {
                return ResourceManager.GetString("Ui_ServerLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Server name. Текущая строка Server name.
        /// </summary>
        public static string Ui_ServerNameLabel {
            get {
                return ResourceManager.GetString("Ui_ServerNameLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Server type. Текущая строка Server type.
        /// </summary>
        public static string Ui_ServerTypeLabel {
            get {
                return ResourceManager.GetString("Ui_ServerTypeLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Apply. Текущая строка Apply.
        /// </summary>
        public static string Ui_SetDefaultDatabaseNameCommandText {
            get {
                return ResourceManager.GetString("Ui_SetDefaultDatabaseNameCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Settings. Текущая строка Settings.
        /// </summary>
        public static string Ui_SettingsTitle {
            get {
                return ResourceManager.GetString("Ui_SettingsTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на If enabled (recommended) all communication with SQL Server will be encrypted.. Текущая строка If enabled (recommended) all communication with SQL Server will be encrypted..
        /// </summary>
        public static string UI_SqlEncryptServerConnectionTooltip {
            get {
                return ResourceManager.GetString("UI_SqlEncryptServerConnectionTooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на SQL Server and Windows authentication mode. Текущая строка SQL Server and Windows authentication mode.
        /// </summary>
        public static string Ui_SqlServerAuthCommandText {
            get {
                return ResourceManager.GetString("Ui_SqlServerAuthCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Enable this option only if your SQL Server uses self-signed or invalid SSL/TLS certificate.. Текущая строка Enable this option only if your SQL Server uses self-signed or invalid SSL/TLS certificate..
        /// </summary>
        public static string UI_SqlTrustServerSecrtificateTooltip {
            get {
                return ResourceManager.GetString("UI_SqlTrustServerSecrtificateTooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на SSH host. Текущая строка SSH host.
        /// </summary>
        public static string UI_SSHHostnameLabel {
            get {
                return ResourceManager.GetString("UI_SSHHostnameLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Failed to load SSH private key. Текущая строка Failed to load SSH private key.
        /// </summary>
        public static string Ui_SSHKeyFailedToLoadErrorText1 {
            get {
                return ResourceManager.GetString("Ui_SSHKeyFailedToLoadErrorText1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на SSH port. Текущая строка SSH port.
        /// </summary>
        public static string UI_SSHPort {
            get {
                return ResourceManager.GetString("UI_SSHPort", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на SSH tunnel settings. Текущая строка SSH tunnel settings.
        /// </summary>
        public static string UI_SSHTunnelSettingsTitle {
            get {
                return ResourceManager.GetString("UI_SSHTunnelSettingsTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на SSH-M port. Текущая строка SSH-M port.
        /// </summary>
        public static string Ui_SSLModeLabel {
            get {
                return ResourceManager.GetString("Ui_SSLModeLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Test connection. Текущая строка Test connection.
        /// </summary>
        public static string Ui_TestConnectionCommandText {
            get {
                return ResourceManager.GetString("Ui_TestConnectionCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Host name. Текущая строка Host name.
        /// </summary>
        public static string Ui_ThisServerNameLabel {
            get {
                return ResourceManager.GetString("Ui_ThisServerNameLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Timeout. Текущая строка Timeout.
        /// </summary>
        public static string Ui_TimeoutLabel {
            get {
                return ResourceManager.GetString("Ui_TimeoutLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Trust server certificate. Текущая строка Trust server certificate.
        /// </summary>
        public static string Ui_TrustServerCertificateLabel {
            get {
                return ResourceManager.GetString("Ui_TrustServerCertificateLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на URL. Текущая строка URL.
        /// </summary>
        public static string Ui_URLLabel {
            get {
                return ResourceManager.GetString("Ui_URLLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Set as my account (available only when Service window is open). Текущая строка Set as my account (available only when Service window is open).
        /// </summary>
        public static string Ui_UseMyWindowsAccountCommandText {
            get {
                return ResourceManager.GetString("Ui_UseMyWindowsAccountCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на User name. Текущая строка User name.
        /// </summary>
        public static string Ui_UserNameLabel {
            get {
                return ResourceManager.GetString("Ui_UserNameLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Use Windows authentication. Текущая строка Use Windows authentication.
        /// </summary>
        public static string Ui_WindowsAuthCommandText {
            get {
                return ResourceManager.GetString("Ui_WindowsAuthCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Start service. Текущая строка Start service.
        /// </summary>
        public static string Ui_WindowsServiceStartCommandText {
            get {
                return ResourceManager.GetString("Ui_WindowsServiceStartCommandText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Service is stopped. Текущая строка Service is stopped.
        /// </summary>
        public static string Ui_WindowsServiceStoppedLabelText1 {
            get {
                return ResourceManager.GetString("Ui_WindowsServiceStoppedLabelText1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Yes ({0}). Текущая строка Yes ({0}).
        /// </summary>
        public static string Ui_YesCommandCountdownText1 {
            get {
                return ResourceManager.GetString("Ui_YesCommandCountdownText1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Yes. Текущая строка Yes.
        /// </summary>
        public static string Ui_YesCommandText {
            get {
                return ResourceManager.GetString("Ui_YesCommandText", resourceCulture);
            }
        }
    }
}
