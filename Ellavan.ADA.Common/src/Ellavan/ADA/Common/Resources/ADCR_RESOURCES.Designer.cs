namespace Ellavan.ADA.Common.Resources {
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ADCR_RESOURCES {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(ResourceStrings.GetString(-1403105869), typeof(ADCR_RESOURCES).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string AD_SYSTEM_HEALTH_SOURCE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403105978), resourceCulture);
            }
        }

        public static string ADCR_FULL_NAME_NO_REPORTER {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403105944), resourceCulture);
            }
        }

        public static string Detecting_Exchange_Servers_StatusText {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403106039), resourceCulture);
            }
        }

        public static string ECR_FULL_NAME {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403105987), resourceCulture);
            }
        }

        public static string ECR_FULL_NAME_NO_REPORTER {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403105591), resourceCulture);
            }
        }

        public static string EX_SYSTEM_HEALTH_SOURCE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403105559), resourceCulture);
            }
        }

        public static string GP_SYSTEM_HEALTH_SOURCE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403105653), resourceCulture);
            }
        }

        public static string GPCR_FULL_NAME {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403105619), resourceCulture);
            }
        }

        public static string GPCR_FULL_NAME_NO_REPORTER {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403105610), resourceCulture);
            }
        }

        public static string HTML_BREAK_LINE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403105705), resourceCulture);
            }
        }

        public static string HTML_HEAD {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403105695), resourceCulture);
            }
        }

        public static string NoPoliciesFound {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403098328), resourceCulture);
            }
        }

        public static string STR__ADVERT_USE_NCRM {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403105679), resourceCulture);
            }
        }

        public static string STR_ADCR {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403100007), resourceCulture);
            }
        }

        public static string STR_ADCR_CAPTION {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403105772), resourceCulture);
            }
        }

        public static string STR_ADCR_CAPTION_AUDITOR {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403099992), resourceCulture);
            }
        }

        public static string STR_ADCR_FREE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403105729), resourceCulture);
            }
        }

        public static string STR_ADRW {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403105333), resourceCulture);
            }
        }

        public static string STR_ApplicationAlreadyRunning {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403105318), resourceCulture);
            }
        }

        public static string STR_AR_NOT_ENABLED {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403105290), resourceCulture);
            }
        }

        public static string STR_AUTO_SET_AAL_SUCCESS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403105377), resourceCulture);
            }
        }

        public static string STR_AUTO_SET_AUDIT_EVENT_LOG_FAILURE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403105346), resourceCulture);
            }
        }

        public static string STR_AUTO_SET_AUDIT_EVENT_LOG_SUCCESS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403105451), resourceCulture);
            }
        }

        public static string STR_AUTO_SET_AUDIT_OBJECT_LEVEL_CONFIGURATION_FAILURE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403105528), resourceCulture);
            }
        }

        public static string STR_AUTO_SET_AUDIT_OBJECT_LEVEL_CONFIGURATION_SUCCESS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107124), resourceCulture);
            }
        }

        public static string STR_AUTO_SET_AUDIT_OBJECT_LEVEL_DOMAIN_FAILURE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107088), resourceCulture);
            }
        }

        public static string STR_AUTO_SET_AUDIT_OBJECT_LEVEL_DOMAIN_SUCCESS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107139), resourceCulture);
            }
        }

        public static string STR_AUTO_SET_AUDIT_OBJECT_LEVEL_SCHEMA_FAILURE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107226), resourceCulture);
            }
        }

        public static string STR_AUTO_SET_AUDIT_OBJECT_LEVEL_SCHEMA_SUCCESS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107309), resourceCulture);
            }
        }

        public static string STR_AUTO_SET_AUDIT_OBJECT_LEVEL_SUCCESS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403106852), resourceCulture);
            }
        }

        public static string STR_AUTO_SET_AUDIT_POLICY_FAILURE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403106930), resourceCulture);
            }
        }

        public static string STR_AUTO_SET_AUDIT_POLICY_SUCCESS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403106906), resourceCulture);
            }
        }

        public static string STR_CHECK_AAL_SUCCESS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403106978), resourceCulture);
            }
        }

        public static string STR_CHECK_AUDIT_EVENT_LOG_SUCCESS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403106974), resourceCulture);
            }
        }

        public static string STR_CHECK_AUDIT_OBJECT_LEVEL_SUCCESS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107046), resourceCulture);
            }
        }

        public static string STR_CHECK_AUDIT_POLICY_SUCCESS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107023), resourceCulture);
            }
        }

        public static string STR_CHECK_OBJECT_LEVEL_CONFIGURATION_SUCCESS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403106582), resourceCulture);
            }
        }

        public static string STR_CHECK_OBJECT_LEVEL_DOMAIN_SUCCESS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403106663), resourceCulture);
            }
        }

        public static string STR_CHECK_OBJECT_LEVEL_SCHEMA_SUCCESS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403106739), resourceCulture);
            }
        }

        public static string STR_COMM_VER {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403106719), resourceCulture);
            }
        }

        public static string STR_COMM_VER_ECR {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403106804), resourceCulture);
            }
        }

        public static string STR_COMM_VER_GPO {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403106793), resourceCulture);
            }
        }

        public static string STR_CREDENTIALS_BOTTOM_LABEL {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403106754), resourceCulture);
            }
        }

        public static string STR_CREDENTIALS_TOP_LABEL {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403106339), resourceCulture);
            }
        }

        public static string STR_CREDS_EXCH2010_TOOLTIP {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403106307), resourceCulture);
            }
        }

        public static string STR_DATA_IMPORT_ERROR {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403106406), resourceCulture);
            }
        }

        public static string STR_DATABASE_ERROR {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403106370), resourceCulture);
            }
        }

        public static string STR_DB_ERROR {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403106489), resourceCulture);
            }
        }

        public static string STR_DB_NOT_CONFIGURED {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403106478), resourceCulture);
            }
        }

        public static string STR_DBIMPORT_OK {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403106442), resourceCulture);
            }
        }

        public static string STR_DOMAIN_NOT_FOUND {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403106560), resourceCulture);
            }
        }

        public static string STR_DUMP_INVALID {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403106521), resourceCulture);
            }
        }

        public static string STR_ENTER_FS_EMAIL {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108146), resourceCulture);
            }
        }

        public static string STR_ENTER_FS_PASSWORD {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108137), resourceCulture);
            }
        }

        public static string STR_ERR_AD_INFO_DIDNOT_SPEC {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108101), resourceCulture);
            }
        }

        public static string STR_ERR_DBIMPORT_WRONGSELECTION {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108199), resourceCulture);
            }
        }

        public static string STR_ERR_DC_ERROR {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403099734), resourceCulture);
            }
        }

        public static string STR_ERR_FINISHED {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108173), resourceCulture);
            }
        }

        public static string STR_ERR_FORMAT_USERNAME {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108262), resourceCulture);
            }
        }

        public static string STR_ERR_LICENSE_COUNT {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108228), resourceCulture);
            }
        }

        public static string STR_ERR_MAIL_INFO_WASNOT_SPEC {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108352), resourceCulture);
            }
        }

        public static string STR_ERR_MAINT_ERROR {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108292), resourceCulture);
            }
        }

        public static string STR_ERR_MONTHS_WASNOT_SPEC {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107902), resourceCulture);
            }
        }

        public static string STR_ERR_NO_SNAPSHOTS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107869), resourceCulture);
            }
        }

        public static string STR_ERR_NON_FULL_VERSION {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107962), resourceCulture);
            }
        }

        public static string STR_ERR_NOTIFY_ADMIN_WASNOT_SPEC {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107927), resourceCulture);
            }
        }

        public static string STR_ERR_NUMBER_NEEDED {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108032), resourceCulture);
            }
        }

        public static string STR_ERR_PARSING {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107996), resourceCulture);
            }
        }

        public static string STR_ERR_PATH_WASNOT_SPEC {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108082), resourceCulture);
            }
        }

        public static string STR_ERR_PROPVAL_FILE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108079), resourceCulture);
            }
        }

        public static string STR_ERR_RESTORE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108044), resourceCulture);
            }
        }

        public static string STR_ERR_SET_TASK {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107618), resourceCulture);
            }
        }

        public static string STR_ERR_VIEWER {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107607), resourceCulture);
            }
        }

        public static string STR_ERR_WIZARD {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107598), resourceCulture);
            }
        }

        public static string STR_ERROR_CLEAR_MEMBRESHIP_HISTORY {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403099820), resourceCulture);
            }
        }

        public static string STR_ERROR_EFFECTIVE_POLICY_AND_INI_FILE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107681), resourceCulture);
            }
        }

        public static string STR_ERROR_ENUMERATE_CHANGES_DUMPS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107663), resourceCulture);
            }
        }

        public static string STR_ERROR_FIND_DC_POLICY {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107735), resourceCulture);
            }
        }

        public static string STR_ERROR_FIND_DC_POLICY_WITH_NAME {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107832), resourceCulture);
            }
        }

        public static string STR_ERROR_FIND_DC_POLICY_WITH_NAME_EXCEPTION {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107807), resourceCulture);
            }
        }

        public static string STR_ERROR_FIND_DS_ANY_POLICY_NAME {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107348), resourceCulture);
            }
        }

        public static string STR_ERROR_IMPORT_TO_DATABASE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107452), resourceCulture);
            }
        }

        public static string STR_ERROR_LOCAL_DATABASE_RETENTION {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107421), resourceCulture);
            }
        }

        public static string STR_ERROR_MEMBERSHIP_REFRESH {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403099870), resourceCulture);
            }
        }

        public static string STR_ERROR_NO_TASK {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107496), resourceCulture);
            }
        }

        public static string STR_ERROR_PARSING_UAC {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403099455), resourceCulture);
            }
        }

        public static string STR_ERROR_PROCESSING_AUDIT_DATA {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107488), resourceCulture);
            }
        }

        public static string STR_ERROR_READ_DEFAULT_AUDIT {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403099419), resourceCulture);
            }
        }

        public static string STR_ERROR_REPORT_VIEWER {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107558), resourceCulture);
            }
        }

        public static string STR_ERROR_WORD {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403107524), resourceCulture);
            }
        }

        public static string STR_EVAL_FINISHED {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403109175), resourceCulture);
            }
        }

        public static string STR_EXCHANGE_ACCEPTABLE_VERSIONS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403109167), resourceCulture);
            }
        }

        public static string STR_EXCHANGE_ERR_LIST {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403099520), resourceCulture);
            }
        }

        public static string STR_EXCHANGE_ERR_NCAN_IP_TCP {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403099484), resourceCulture);
            }
        }

        public static string STR_EXCHANGE_PROBLEM {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403099581), resourceCulture);
            }
        }

        public static string STR_EXCHANGE_PROBLEM_NOT_INSTALLED {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403099546), resourceCulture);
            }
        }

        public static string STR_EXCHANGE_PROBLEM_WMI {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403109240), resourceCulture);
            }
        }

        public static string STR_EXCHANGE_SHORT {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403109205), resourceCulture);
            }
        }

        public static string STR_EXTRACTING_AUDIT_DATA {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403109200), resourceCulture);
            }
        }

        public static string STR_FREE_VER_MORE_REPORTS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403109296), resourceCulture);
            }
        }

        public static string STR_FULL_VER_MORE_REPORTS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403109264), resourceCulture);
            }
        }

        public static string STR_FULL_VER_NEED_MORE_REPORTS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403109360), resourceCulture);
            }
        }

        public static string STR_GROUP_POLICY_SHORT {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108915), resourceCulture);
            }
        }

        public static string STR_IGNORE_ROOT_DC_REG_NAME {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403099232), resourceCulture);
            }
        }

        public static string STR_IMPORT_CANCELED {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108882), resourceCulture);
            }
        }

        public static string STR_INFO_FINISHED {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108876), resourceCulture);
            }
        }

        public static string STR_INFO_STARTING {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108964), resourceCulture);
            }
        }

        public static string STR_INVALID_PORT {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108956), resourceCulture);
            }
        }

        public static string STR_LIC_SUPPORT_EXPIRED_HTML {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403109041), resourceCulture);
            }
        }

        public static string STR_LIC_SUPPORT_EXPIRES_HTML {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403109014), resourceCulture);
            }
        }

        public static string STR_LIC_SUPPORT_EXPIRES_TODAY_HTML {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403109111), resourceCulture);
            }
        }

        public static string STR_LOAD_AUDIT_DATA_ERROR {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403109058), resourceCulture);
            }
        }

        public static string STR_LOGON_DENIED_ANYTIME {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403099295), resourceCulture);
            }
        }

        public static string STR_LOGON_PERMITTED_ANYTIME {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403099392), resourceCulture);
            }
        }

        public static string STR_LOGON_SUMMARY_ERROR {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108642), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_ADMIN_ECR_FOOTER {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108640), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_ADMIN_ECR_FOOTER2 {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108707), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_ADMIN_FOOTER {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108681), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_ADMIN_FOOTER2 {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108780), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_ADMIN_FREE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108750), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_ADMIN_FULL {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108843), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_ADMIN_FULL_ECR {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108812), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_ADMIN_INFO_GPO {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108397), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_ADMIN_INFO_GPO_NOSNAPSHOT {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108466), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_ADMIN_POLICY_FOOTER {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108448), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_ADMIN_POLICY_FOOTER2 {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108520), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_ERR {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108495), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_FIRSTRUN {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108583), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_FIRSTRUN_ECR {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403108550), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_FIRSTRUN_GPO {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101989), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_FIRSTRUN_SUCCESS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101960), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_GEN_SERVER {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102059), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_NOCHANGES {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102028), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_NOCHANGES_ECR {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102122), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_NOCHANGES_GPO {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102092), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_NON_DEF_PROP {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102190), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_SUCCESS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102157), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_WARNING {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101737), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_WARNING_FIRST {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101701), resourceCulture);
            }
        }

        public static string STR_MAIL_BODY_WARNING_FULL {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101799), resourceCulture);
            }
        }

        public static string STR_MAIL_COMMON_ERROR {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101770), resourceCulture);
            }
        }

        public static string STR_MAIL_SHORT_SUBJ_ADMIN {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101862), resourceCulture);
            }
        }

        public static string STR_MAIL_SHORT_SUBJ_ADMIN_ECR {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101830), resourceCulture);
            }
        }

        public static string STR_MAIL_SHORT_SUBJ_ADMIN_POLICY {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101930), resourceCulture);
            }
        }

        public static string STR_MANAGE_OLD_DUMPS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101903), resourceCulture);
            }
        }

        public static string STR_MANAGE_OLD_DUMPS_ECR {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101484), resourceCulture);
            }
        }

        public static string STR_MessageBoxCaption {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101449), resourceCulture);
            }
        }

        public static string STR_EllaVanADCR {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101541), resourceCulture);
            }
        }

        public static string STR_NO_AUDIT_WIZARD {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101531), resourceCulture);
            }
        }

        public static string STR_NO_CMDLINE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101621), resourceCulture);
            }
        }

        public static string STR_NO_DEFFERENCE_FOUND {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101612), resourceCulture);
            }
        }

        public static string STR_NO_SNAPSHOTS_AVAILABLE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101578), resourceCulture);
            }
        }

        public static string STR_NO_TS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101673), resourceCulture);
            }
        }

        public static string STR_NO_TS_REPORT {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101657), resourceCulture);
            }
        }

        public static string STR_NOEXCH2010SP1 {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101234), resourceCulture);
            }
        }

        public static string STR_NOT_CONFIGURE_OBJECTLEVEL_CONFIGURATION {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101226), resourceCulture);
            }
        }

        public static string STR_NOT_CONFIGURE_OBJECTLEVEL_DOMAIN {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101308), resourceCulture);
            }
        }

        public static string STR_NOT_CONFIGURE_OBJECTLEVEL_SCHEMA {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101253), resourceCulture);
            }
        }

        public static string STR_NULL_DETAILS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101330), resourceCulture);
            }
        }

        public static string STR_OBJ_NOT_FOUND {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101319), resourceCulture);
            }
        }

        public static string STR_OBJECT_LEVEL_ERROR_WRITE_AUDIT_CORRECTLY_SETTINGS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101021), resourceCulture);
            }
        }

        public static string STR_OK_MESS_WRN_NOT_CURRENT_FOREST {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101439), resourceCulture);
            }
        }

        public static string STR_POWERSHELL_BROKEN {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101081), resourceCulture);
            }
        }

        public static string STR_POWERSHELL_NOT_INSTALLED {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101173), resourceCulture);
            }
        }

        public static string STR_PROGRESS_ADEVENTANALYZING {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403101386), resourceCulture);
            }
        }

        public static string STR_PROGRESS_ANALYZINGEVENTLOG {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103022), resourceCulture);
            }
        }

        public static string STR_PROGRESS_COMPARE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103089), resourceCulture);
            }
        }

        public static string STR_PROGRESS_PROCESS_DATABASE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103086), resourceCulture);
            }
        }

        public static string STR_PROGRESS_PROCESS_REPORT {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103154), resourceCulture);
            }
        }

        public static string STR_PROGRESS_STAGE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103124), resourceCulture);
            }
        }

        public static string STR_PROGRESS_WAIT_DATABASE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103115), resourceCulture);
            }
        }

        public static string STR_PROGRESS_WAIT_REPORT {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103214), resourceCulture);
            }
        }

        public static string STR_REPORT_FOOTER {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103179), resourceCulture);
            }
        }

        public static string STR_REPORT_HEADER {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102755), resourceCulture);
            }
        }

        public static string STR_REPORT_STYLES_FOOTER {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102747), resourceCulture);
            }
        }

        public static string STR_REPORT_STYLES_HEADER {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102844), resourceCulture);
            }
        }

        public static string STR_REPORTER_AD {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102809), resourceCulture);
            }
        }

        public static string STR_REPORTER_EXCHANGE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102799), resourceCulture);
            }
        }

        public static string STR_REPORTER_GP {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102891), resourceCulture);
            }
        }

        public static string STR_RESTORE_ANALIZING_TOMBSTONE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102849), resourceCulture);
            }
        }

        public static string STR_RESTORE_ANALYSIS_CONTINUE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102951), resourceCulture);
            }
        }

        public static string STR_RESTORE_ANALYSIS_DONE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102923), resourceCulture);
            }
        }

        public static string STR_RESTORE_ANALYSIS_TOMBSTONE_DONE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102507), resourceCulture);
            }
        }

        public static string STR_RESTORE_ANALYZING_CHANGES {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102581), resourceCulture);
            }
        }

        public static string STR_SAVE_REPORT {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102553), resourceCulture);
            }
        }

        public static string STR_SAVE_SUCCESS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102543), resourceCulture);
            }
        }

        public static string STR_SAVE_SUCCESS_OFF {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102632), resourceCulture);
            }
        }

        public static string STR_SAVE_SUCCESS_ON {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102593), resourceCulture);
            }
        }

        public static string STR_SEND_THIS_INFO_TO_ELLAVAN {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102715), resourceCulture);
            }
        }

        public static string STR_SESSION_ERR_LOG {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102687), resourceCulture);
            }
        }

        public static string STR_SNAPSHOTS_IN_BOUNDS_ONLY {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102265), resourceCulture);
            }
        }

        public static string STR_SPECIFY_EXCHANGE2010_USERNAME {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102238), resourceCulture);
            }
        }

        public static string STR_SPECIFY_EXCHANGE2010_USERPWD {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102310), resourceCulture);
            }
        }

        public static string STR_SPECIFYDOMAINNAME {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102283), resourceCulture);
            }
        }

        public static string STR_SURE_WRONG_ACC_ERROR {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102375), resourceCulture);
            }
        }

        public static string STR_SURE_WRONG_CHECK_ACCOUNT {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102344), resourceCulture);
            }
        }

        public static string STR_TASK_CANCELED {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102441), resourceCulture);
            }
        }

        public static string STR_TASK_IS_ALREADY_RUNNING {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403102401), resourceCulture);
            }
        }

        public static string STR_TEST_BODY {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403104035), resourceCulture);
            }
        }

        public static string STR_TEXT_CHECK_BUTTON {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403104023), resourceCulture);
            }
        }

        public static string STR_TEXT_FIX_BUTTON {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403104115), resourceCulture);
            }
        }

        public static string STR_TEXT_in_RED {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403104109), resourceCulture);
            }
        }

        public static string STR_TSLIFETIME_CHANGE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403104067), resourceCulture);
            }
        }

        public static string STR_WARNING {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403104191), resourceCulture);
            }
        }

        public static string STR_WIZARD_DETAILS_ADD {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403104145), resourceCulture);
            }
        }

        public static string STR_WIZARD_DETAILS_MODIFY {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403104144), resourceCulture);
            }
        }

        public static string STR_WIZARD_DETAILS_REMOVE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403104240), resourceCulture);
            }
        }

        public static string STR_WIZARD_FAILURE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403104208), resourceCulture);
            }
        }

        public static string STR_WIZARD_SUCCESS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103783), resourceCulture);
            }
        }

        public static string STR_WRN_DOMAIN_NAME {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103746), resourceCulture);
            }
        }

        public static string STR_WRN_FAIL_NOTIF_ADMIN {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103868), resourceCulture);
            }
        }

        public static string STR_WRN_GET_TOMBSTONE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103833), resourceCulture);
            }
        }

        public static string STR_WRN_LICENSE_COUNT {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103925), resourceCulture);
            }
        }

        public static string STR_WRN_NO_SNAPSHOTS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103889), resourceCulture);
            }
        }

        public static string STR_WRN_OBJECT_ALREADY_EXISTS {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103886), resourceCulture);
            }
        }

        public static string STR_WRN_SET_TASK {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103954), resourceCulture);
            }
        }

        public static string STR_WRN_SET_TOMBSTONE {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103943), resourceCulture);
            }
        }

        public static string STR_WRN_WORD {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103523), resourceCulture);
            }
        }

        public static string STR_YESNO_MESS_CLICK_STEP_NEXT {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103512), resourceCulture);
            }
        }

        public static string STR_YESNO_MESS_WRN_ROOT_CURRENT_DOMAIN {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103611), resourceCulture);
            }
        }

        public static string Title_AuditPolicySettingsReport {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103562), resourceCulture);
            }
        }

        public static string Title_AuditSettingsReport {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103664), resourceCulture);
            }
        }

        public static string Title_EventLogSettingsReport {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103632), resourceCulture);
            }
        }

        public static string WHERE_GENERATED {
            get {
                return ResourceManager.GetString(ResourceStrings.GetString(-1403103697), resourceCulture);
            }
        }
    
        public static string ADA_EVENT_DUMP_FILE_FINALIZING_CHAR {
            get {
                return ResourceManager.GetString("ADA_EVENT_DUMP_FILE_FINALIZING_CHAR", resourceCulture);
            }
        }
        
        public static string COMBINING_ROT_FILES_SUCCESSFULLY_FINISHED {
            get {
                return ResourceManager.GetString("COMBINING_ROT_FILES_SUCCESSFULLY_FINISHED", resourceCulture);
            }
        }
        
        public static string INST_WHENCHANGED_ATTRIBUTE_NAME {
            get {
                return ResourceManager.GetString("INST_WHENCHANGED_ATTRIBUTE_NAME", resourceCulture);
            }
        }
        
        public static string REMOVE_EXCESS_DETAILS_OPERATION_ERROR {
            get {
                return ResourceManager.GetString("REMOVE_EXCESS_DETAILS_OPERATION_ERROR", resourceCulture);
            }
        }
        
        public static string WHENCHANGED_ATTRIBUTE_NAME {
            get {
                return ResourceManager.GetString("WHENCHANGED_ATTRIBUTE_NAME", resourceCulture);
            }
        }
        
        public static string WHENCREATED_ATTRIBUTE_NAME {
            get {
                return ResourceManager.GetString("WHENCREATED_ATTRIBUTE_NAME", resourceCulture);
            }
        }
    }
}
