namespace Ellavan.Common.SitLib.Upload.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
                
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ellavan.Common.SitLib.Upload.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string HistoricalSnapshotInconsistencyAtFarmLevel {
            get {
                return ResourceManager.GetString("HistoricalSnapshotInconsistencyAtFarmLevel", resourceCulture);
            }
        }
        
        public static string ImportHistoricalAllItemsFailure {
            get {
                return ResourceManager.GetString("ImportHistoricalAllItemsFailure", resourceCulture);
            }
        }
        
        public static string ImportHistoricalError {
            get {
                return ResourceManager.GetString("ImportHistoricalError", resourceCulture);
            }
        }
        
        public static string ImportLatestAllItemsFailure {
            get {
                return ResourceManager.GetString("ImportLatestAllItemsFailure", resourceCulture);
            }
        }
        
        public static string ImportLatestError {
            get {
                return ResourceManager.GetString("ImportLatestError", resourceCulture);
            }
        }
        
        public static string LatestSnapshotInconsistencyAtFarmLevel {
            get {
                return ResourceManager.GetString("LatestSnapshotInconsistencyAtFarmLevel", resourceCulture);
            }
        }
        
        public static string TheDatabaseSessionInitializationFailed {
            get {
                return ResourceManager.GetString("TheDatabaseSessionInitializationFailed", resourceCulture);
            }
        }
        
        public static string Logger_Exception_TraceFormat {
            get {
                return ResourceManager.GetString("Logger_Exception_TraceFormat", resourceCulture);
            }
        }
        
        public static string Exception_DBCloseConnection {
            get {
                return ResourceManager.GetString("Exception_DBCloseConnection", resourceCulture);
            }
        }
        
        public static string Logger_Exception_RequiredParameterMissing {
            get {
                return ResourceManager.GetString("Logger_Exception_RequiredParameterMissing", resourceCulture);
            }
        }
        
        public static string Security_Exception_CannotCaptureSecurityContext {
            get {
                return ResourceManager.GetString("Security_Exception_CannotCaptureSecurityContext", resourceCulture);
            }
        }
        
        public static string Logger_Verbose_Trace {
            get {
                return ResourceManager.GetString("Logger_Verbose_Trace", resourceCulture);
            }
        }
        
        public static string Drop_If_Exists {
            get {
                return ResourceManager.GetString("Drop_If_Exists", resourceCulture);
            }
        }
    }
}
