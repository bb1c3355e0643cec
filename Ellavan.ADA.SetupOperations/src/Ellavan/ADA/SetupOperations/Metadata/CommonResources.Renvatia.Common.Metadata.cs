/*
 * Exposes string resources from the embedded resource set named
 * Ellavan.ADA.SetupOperations.Metadata.CommonResources through static properties. Each string
 * property asks one shared ResourceManager for its key, using the culture held in resourceCulture.
 * A value assigned through Culture therefore changes every later lookup in the process. The
 * manager is built on first use and reused after that, but the strings are not stored here, so
 * each property read does a new lookup.
 */
#pragma warning disable 1591

namespace Ellavan.ADA.SetupOperations.Metadata {
    /// <summary>
    ///   A strongly-typed resource class
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class CommonResources {
        
        /// <summary>
        /// Created lazily by the ResourceManager getter and kept for the life of the process.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Stays null unless Culture is assigned; a null culture makes GetString use the current
        /// thread's CurrentUICulture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
#pragma warning restore 1591
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The manager reads from this class's own assembly, so the resource set must
                    // be embedded there under exactly this name.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ellavan.ADA.SetupOperations.Metadata.CommonResources", typeof(SetupOperations.Metadata.CommonResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
#pragma warning disable 1591
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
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
        /// Like the properties below, returns what GetString finds for its key, or null when the
        /// resource set has no such key.
        /// </summary>
        public static string ActiveDirectory_id {
            get {
                return ResourceManager.GetString("ActiveDirectory_id", resourceCulture);
            }
        }
        
        public static string FSA_id {
            get {
                return ResourceManager.GetString("FSA_id", resourceCulture);
            }
        }
        
        public static string SQLA_id {
            get {
                return ResourceManager.GetString("SQLA_id", resourceCulture);
            }
        }
        
        public static string VMA_id {
            get {
                return ResourceManager.GetString("VMA_id", resourceCulture);
            }
        }
        
        public static string WSA_id {
            get {
                return ResourceManager.GetString("WSA_id", resourceCulture);
            }
        }
    }
}
