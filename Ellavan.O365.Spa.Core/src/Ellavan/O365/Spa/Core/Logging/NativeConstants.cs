using System.CodeDom.Compiler;

namespace Ellavan.O365.Spa.Core.Logging
{
    [GeneratedCode("PInvoke", "1.0")]
    public static class NativeConstants
    {
        public const int CATEGORY_GENERAL = 1;

        public const int CATEGORY_COLLECT_DATA = 2;

        public const int CATEGORY_AUDITARCHIVE = 3;

        public const int CATEGORY_EMAIL = 4;

        public const int CATEGORY_REPOSITORY = 5;

        public const int COLLECT_TASK_START = 2010;

        public const int COLLECT_TASK_COMPLETE_SUCCESS = 2011;

        public const int COLLECT_TASK_COMPLETE_WARNING = 2012;

        public const int COLLECT_TASK_COMPLETE_ERROR = 2013;

        public const int HOST_START_SERVICE_SUCCESS = 3101;

        public const int HOST_STOP_SERVICE_SUCCESS = 3102;

        public const int HOST_ADD_INSTANCE_ERROR = 3106;

        public const int HOST_UPGRADE_INSTANCE_ERROR = 3107;

        public const int HOST_VALIDATE_INSTANCE_ERROR = 3108;

        public const int HOST_REMOVE_INSTANCE_ERROR = 3109;

        public const int HOST_CONFIGURATION_HAS_DUPLICATED_ITEMS = 3110;

        public const int HOST_SYNC_TASK_INCOMPLETE = 3111;

        public const int HOST_SERVICE_UNEXPECTED_ERROR = 3117;

        public const int HOST_UNEXPECTED_ERROR = 3118;

        public const int HOST_CONFIGURATION_SERVICE_CONNECTION_ERROR = 3119;

        public const int HOST_SEND_MAIL_ERROR = 3120;

        public const int HOST_SEND_MAIL_UNEXPECTED_ERROR = 3121;

        public const int HOST_DELETE_TEMPORARY_DATA_ERROR = 3122;

        public const int HOST_OPEN_REPOSITORY_OBJECT_ERROR = 3123;

        public const int HOST_LOAD_REPOSITORY_RECORD_ERROR = 3124;

        public const int HOST_SIT_COMMON_ERROR = 3125;

        public const int HOST_SIT_COMMON_WARNING = 3126;

        public const int HOST_SIT_CONTAINER_ERROR = 3127;

        public const int HOST_SIT_CONTAINER_WARNING = 3128;

        public const int HOST_SIT_ITEM_ERROR = 3129;

        public const int HOST_SIT_ITEM_WARNING = 3130;

        public const int HOST_SIT_CONTAINER_IMPORT_HISTORICAL_SESSION_ERROR = 3131;

        public const int HOST_SIT_ITEM_IMPORT_HISTORICAL_SESSION_WARNING = 3132;

        public const int HOST_SIT_ITEM_IMPORT_HISTORICAL_SESSION_ERROR = 3133;

        public const int HOST_AIC_COMMON_ERROR = 3134;

        public const int HOST_AIC_COMMON_WARNING = 3135;

        public const int HOST_AIC_CONTAINER_ERROR = 3136;

        public const int HOST_AIC_CONTAINER_WARNING = 3137;

        public const int HOST_AIC_ITEM_ERROR = 3138;

        public const int HOST_AIC_ITEM_WARNING = 3139;

        public const int REMOTE_SERVICE_CONNECTION_ERROR = 3204;

        public const int UNEXPECTED_ERROR = 3205;

        public const int CONFIGURATION_SERVICE_CONNECTION_ERROR = 3206;

        public const int STORE_EVENTS_TO_AUDIT_ACRHIVE_ERROR = 3207;

        public const int SYNC_TASK_INCOMPLETE2 = 3208;

        public const int COPY_EVENTS_FILE_ERROR = 3211;

        public const int COPY_EVENTS_FILES_UNEXPECTED_ERROR = 3212;

        public const int DELETE_EVENT_FILE_ERROR = 3213;

        public const int DELETE_TEMPORARY_DATA_ERROR = 3214;

        public const int GENERATE_REPOSITORY_REPORT_UNEXPECTED_ERROR = 3215;

        public const int OPEN_REPOSITORY_OBJECT_ERROR = 3216;

        public const int LOAD_REPOSITORY_RECORD_ERROR = 3217;

        public const int DELETE_AUDIT_ARCHIVE_FILE_ERROR = 3218;

        public const int OPEN_AUDIT_ARCHIVE_POSITION_FILE_ERROR = 3220;

        public const int LOAD_CACHE_ERROR = 3221;

        public const int SAVE_CACHE_ERROR = 3222;

        public const int SHAREPOINT_EVENT_PARSE_ERROR = 3223;

        public const int GET_INVALID_SUBSCRIPTION_CONFIGURATION_ERROR = 3224;

        public const int CANNOT_GET_SUBSCRIPTION = 3225;

        public const int CANNOT_GET_SUBSCRIPTION_CONTENT_EVENTS = 3226;

        public const int GET_COLLECT_AUDIT_RECORDS_UNEXPECTED_ERROR = 3227;

        public const int COLLECT_SIT_ERROR = 3228;

        public const int COLLECT_SIT_FAILED = 3229;

        public const int COLLECT_SIT_WARNING = 3230;

        public const int RECEIVE_SENSITIVE_DATA_COMMON_WARNING = 3231;

        public const int RECEIVE_SENSITIVE_DATA_COMMON_ERROR = 3232;

        public const int RECEIVE_SENSITIVE_DATA_ITEM_WARNING = 3233;

        public const int RECEIVE_SENSITIVE_DATA_ITEM_ERROR = 3234;

        public const int USE_CUSTOM_ENDPOINTS_TEMPLATE_WARNING = 3235;

        public const int COLLECT_AIC_ERROR = 3236;

        public const int COLLECT_AIC_FAILED = 3237;

        public const int COLLECT_AIC_WARNING = 3238;
    }
}
