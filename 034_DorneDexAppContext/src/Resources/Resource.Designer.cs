namespace DorneDex.App.Context.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DorneDex.App.Context.Resources.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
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
        
        internal static string ConnectionHostEmpty_Error {
            get {
                return ResourceManager.GetString("ConnectionHostEmpty_Error", resourceCulture);
            }
        }
        
        internal static string ConnectionInvalidHost_Error {
            get {
                return ResourceManager.GetString("ConnectionInvalidHost_Error", resourceCulture);
            }
        }
        
        internal static string ConnectionInvalidUrl_Error1 {
            get {
                return ResourceManager.GetString("ConnectionInvalidUrl_Error1", resourceCulture);
            }
        }
        
        internal static string ConnectionNameEmpty_Error1 {
            get {
                return ResourceManager.GetString("ConnectionNameEmpty_Error1", resourceCulture);
            }
        }
        
        internal static string ConnectionUrlEmpty_Error1 {
            get {
                return ResourceManager.GetString("ConnectionUrlEmpty_Error1", resourceCulture);
            }
        }
        
        internal static string ConnectionUserNameEmpty_Error {
            get {
                return ResourceManager.GetString("ConnectionUserNameEmpty_Error", resourceCulture);
            }
        }
        
        internal static string Enum_AppSettingsType_AdvancedLog_Text {
            get {
                return ResourceManager.GetString("Enum_AppSettingsType_AdvancedLog_Text", resourceCulture);
            }
        }
        
        internal static string Enum_AppSettingsType_General_Text {
            get {
                return ResourceManager.GetString("Enum_AppSettingsType_General_Text", resourceCulture);
            }
        }
        
        internal static string Enum_AppSettingsType_Security_Text {
            get {
                return ResourceManager.GetString("Enum_AppSettingsType_Security_Text", resourceCulture);
            }
        }
        
        internal static string Enum_AuthenticationMethod_Password_Text {
            get {
                return ResourceManager.GetString("Enum_AuthenticationMethod_Password_Text", resourceCulture);
            }
        }
        
        internal static string Enum_AuthenticationMethod_PublicKey_Text {
            get {
                return ResourceManager.GetString("Enum_AuthenticationMethod_PublicKey_Text", resourceCulture);
            }
        }
        
        internal static string Enum_ServerType_AmazonRdsSqlServer_Text {
            get {
                return ResourceManager.GetString("Enum_ServerType_AmazonRdsSqlServer_Text", resourceCulture);
            }
        }
        
        internal static string Enum_ServerType_AzureSqlServer_Text {
            get {
                return ResourceManager.GetString("Enum_ServerType_AzureSqlServer_Text", resourceCulture);
            }
        }
        
        internal static string Enum_ServerType_LocalSqlServer_Text {
            get {
                return ResourceManager.GetString("Enum_ServerType_LocalSqlServer_Text", resourceCulture);
            }
        }
        
        internal static string Enum_ServerType_MySqlServer_ShortText {
            get {
                return ResourceManager.GetString("Enum_ServerType_MySqlServer_ShortText", resourceCulture);
            }
        }
        
        internal static string Enum_ServerType_MySqlServer_Text {
            get {
                return ResourceManager.GetString("Enum_ServerType_MySqlServer_Text", resourceCulture);
            }
        }
        
        internal static string Enum_ServerType_PhpMyAdminServer_Text {
            get {
                return ResourceManager.GetString("Enum_ServerType_PhpMyAdminServer_Text", resourceCulture);
            }
        }
        
        internal static string Enum_ServerType_PostgreSql_ShortText {
            get {
                return ResourceManager.GetString("Enum_ServerType_PostgreSql_ShortText", resourceCulture);
            }
        }
        
        internal static string Enum_ServerType_PostgreSql_Text {
            get {
                return ResourceManager.GetString("Enum_ServerType_PostgreSql_Text", resourceCulture);
            }
        }
        
        internal static string Enum_ServerType_RemoteSqlServer_Text {
            get {
                return ResourceManager.GetString("Enum_ServerType_RemoteSqlServer_Text", resourceCulture);
            }
        }
        
        internal static string Enum_ServerType_Undefined_ShortText {
            get {
                return ResourceManager.GetString("Enum_ServerType_Undefined_ShortText", resourceCulture);
            }
        }
        
        internal static string Enum_ServerType_Undefined_Text {
            get {
                return ResourceManager.GetString("Enum_ServerType_Undefined_Text", resourceCulture);
            }
        }
        
        internal static string Enum_SslMode_Allow_Text {
            get {
                return ResourceManager.GetString("Enum_SslMode_Allow_Text", resourceCulture);
            }
        }
        
        internal static string Enum_SslMode_Disable_Text {
            get {
                return ResourceManager.GetString("Enum_SslMode_Disable_Text", resourceCulture);
            }
        }
        
        internal static string Enum_SslMode_Prefer_Text {
            get {
                return ResourceManager.GetString("Enum_SslMode_Prefer_Text", resourceCulture);
            }
        }
        
        internal static string Enum_SslMode_Require_Text {
            get {
                return ResourceManager.GetString("Enum_SslMode_Require_Text", resourceCulture);
            }
        }
        
        internal static string Enum_SslMode_VerifyCa_Text {
            get {
                return ResourceManager.GetString("Enum_SslMode_VerifyCa_Text", resourceCulture);
            }
        }
        
        internal static string Enum_SslMode_VerifyFull_Text {
            get {
                return ResourceManager.GetString("Enum_SslMode_VerifyFull_Text", resourceCulture);
            }
        }
        
        internal static string PasswordEmptyError {
            get {
                return ResourceManager.GetString("PasswordEmptyError", resourceCulture);
            }
        }
        
        internal static string PasswordsNotEqual_Error {
            get {
                return ResourceManager.GetString("PasswordsNotEqual_Error", resourceCulture);
            }
        }
        
        internal static string SqlConnectionDefaultName {
            get {
                return ResourceManager.GetString("SqlConnectionDefaultName", resourceCulture);
            }
        }
        
        internal static string SSHPrivateKeyEmpty_Error {
            get {
                return ResourceManager.GetString("SSHPrivateKeyEmpty_Error", resourceCulture);
            }
        }
        
        internal static string Ui_UpdateAlreadyInProgress_Message {
            get {
                return ResourceManager.GetString("Ui_UpdateAlreadyInProgress_Message", resourceCulture);
            }
        }
    }
}
