// Stand-in for this assembly's resource strings (trace texts, the upgrade's file masks and folder
// names), whose resource is not in the tree: nothing is decoded; each string is its key's name
// (the decoder stand-in's rule, ResourceStrings.Standin.cs). Written from the callers in
// Workflow.Common (LicenseHandler, LongTermArchiveManager, ProcessInfoCreatorFactory) and
// Workflow.Upgrade. Declared here, in the namespace that holds both, so that the callers bind to it
// and not to Ellavan.Common.Messaging's global Resources.
namespace Ellavan.ADA.Workflow
{
    internal static class Resources
    {
        internal const string AAL_File_With_Last_Processed_TimeWritten_Not_Found = "AAL_File_With_Last_Processed_TimeWritten_Not_Found";
        internal const string Aal_Upgrade_Directory = "Aal_Upgrade_Directory";
        internal const string Aal_Upgrade_Directory_Migration = "Aal_Upgrade_Directory_Migration";
        internal const string Aal_Upgrade_Directory_no_Aal_Files_and_file_not_Found = "Aal_Upgrade_Directory_no_Aal_Files_and_file_not_Found";
        internal const string Aal_Upgrade_Directory_no_Aal_Files_exchange_Aal_timestamp_not_udated = "Aal_Upgrade_Directory_no_Aal_Files_exchange_Aal_timestamp_not_udated";
        internal const string Aal_Upgrade_Directory_no_Aal_Files_exchange_Aal_timestamp_not_udated_dot_sign_end = "Aal_Upgrade_Directory_no_Aal_Files_exchange_Aal_timestamp_not_udated_dot_sign_end";
        internal const string Aal_Upgrade_Doesnt_Exist = "Aal_Upgrade_Doesnt_Exist";
        internal const string Aal_Upgrade_File_Mask_DACL = "Aal_Upgrade_File_Mask_DACL";
        internal const string Aal_Upgrade_File_Mask_SACL = "Aal_Upgrade_File_Mask_SACL";
        internal const string Archive_Directory = "Archive_Directory";
        internal const string Archives_Files_Will_Not_Be_Migrated = "Archives_Files_Will_Not_Be_Migrated";
        internal const string As_Last_Exchange_Processed_AalEvent = "As_Last_Exchange_Processed_AalEvent";
        internal const string Can = "Can";
        internal const string Can_Not_Read_Last_Exchange_Event = "Can_Not_Read_Last_Exchange_Event";
        internal const string Change_Exchange_Settings = "Change_Exchange_Settings";
        internal const string DataCollection_Files = "DataCollection_Files";
        internal const string Doesnt_Contains_Filtered_by = "Doesnt_Contains_Filtered_by";
        internal const string Doesnt_Exist = "Doesnt_Exist";
        internal const string Dot = "Dot";
        internal const string Event_Not_Found = "Event_Not_Found";
        internal const string Geting_Last_File_From_Recent_Eventlogs_Folder = "Geting_Last_File_From_Recent_Eventlogs_Folder";
        internal const string Last_Event_in_Last_Aal_File_Not_Found = "Last_Event_in_Last_Aal_File_Not_Found";
        internal const string Last_Exchange_Aal_File_Was_Processed = "Last_Exchange_Aal_File_Was_Processed";
        internal const string Migrating_Realtime = "Migrating_Realtime";
        internal const string Migration_StaPath_Migrate_Long_Term_Files = "Migration_StaPath_Migrate_Long_Term_Files";
        internal const string Moving_Aal = "Moving_Aal";
        internal const string Moving_Archive_File = "Moving_Archive_File";
        internal const string Moving_RealTime_File = "Moving_RealTime_File";
        internal const string Moving_Realtime_File = "Moving_Realtime_File";
        internal const string NLT_ARCHIVE_COPY_CRED_ERROR = "NLT_ARCHIVE_COPY_CRED_ERROR";
        internal const string NLT_ARCHIVE_COPY_FILE_SKIPPED = "NLT_ARCHIVE_COPY_FILE_SKIPPED";
        internal const string NLT_CREATOR_INIT_COLLECTING_GIVEN = "NLT_CREATOR_INIT_COLLECTING_GIVEN";
        internal const string NLT_CREATOR_INIT_COLLECTING_INST = "NLT_CREATOR_INIT_COLLECTING_INST";
        internal const string NLT_FINISH_TASK = "NLT_FINISH_TASK";
        internal const string NLT_LIC_CALCULATING = "NLT_LIC_CALCULATING";
        internal const string NLT_LIC_COUNTING_INVALID_TIME = "NLT_LIC_COUNTING_INVALID_TIME";
        internal const string NLT_LIC_COUNTING_SNAPSHOT_NOT_FOUND = "NLT_LIC_COUNTING_SNAPSHOT_NOT_FOUND";
        internal const string NLT_LIC_COUNT_ERROR = "NLT_LIC_COUNT_ERROR";
        internal const string NLT_LIC_COUNT_FAILED_MSPCREDS = "NLT_LIC_COUNT_FAILED_MSPCREDS";
        internal const string NLT_LIC_COUNT_PASSED_MSPCREDS = "NLT_LIC_COUNT_PASSED_MSPCREDS";
        internal const string NLT_LIC_COUNT_SNAP_HAS_ERRORS = "NLT_LIC_COUNT_SNAP_HAS_ERRORS";
        internal const string NLT_LIC_COUNT_UPDATED = "NLT_LIC_COUNT_UPDATED";
        internal const string NLT_LIC_COUNT_VALUE = "NLT_LIC_COUNT_VALUE";
        internal const string NLT_LIC_COUNT_WRITING_MSPCREDS = "NLT_LIC_COUNT_WRITING_MSPCREDS";
        internal const string NLT_LIC_FOLDER_PART_COUNT = "NLT_LIC_FOLDER_PART_COUNT";
        internal const string NLT_LIC_INIT_SCAN_OBJERR = "NLT_LIC_INIT_SCAN_OBJERR";
        internal const string NLT_LIC_INIT_SCAN_OBJTYPE_START = "NLT_LIC_INIT_SCAN_OBJTYPE_START";
        internal const string NLT_LIC_INIT_SCAN_OBJTYPE_STOP = "NLT_LIC_INIT_SCAN_OBJTYPE_STOP";
        internal const string NLT_LIC_MSPCREDS_OBJECT_COUNT_ZERO = "NLT_LIC_MSPCREDS_OBJECT_COUNT_ZERO";
        internal const string Not_Found_Nothing_To_Migrate = "Not_Found_Nothing_To_Migrate";
        internal const string Parent_Item = "Parent_Item";
        internal const string RealTimeDirectory = "RealTimeDirectory";
        internal const string Retriving_Aal_Event_From_Last_Processed_AAL_File_Orcurrence = "Retriving_Aal_Event_From_Last_Processed_AAL_File_Orcurrence";
        internal const string Set_Settings_By_Event = "Set_Settings_By_Event";
        internal const string Setting_AalEvent_From = "Setting_AalEvent_From";
        internal const string Setting_Last_Event_From_Last_Aal_File = "Setting_Last_Event_From_Last_Aal_File";
        internal const string Setting_Last_TimeWritten_From_TempFile_As_Last_Exchange_Processed_AAlFile = "Setting_Last_TimeWritten_From_TempFile_As_Last_Exchange_Processed_AAlFile";
        internal const string Upgrade_Item_With_Different_Guid_Container_Parent_Item_Found = "Upgrade_Item_With_Different_Guid_Container_Parent_Item_Found";
        internal const string Upgrade_Item_With_Different_Guid_Container_Parent_Item_not_Found = "Upgrade_Item_With_Different_Guid_Container_Parent_Item_not_Found";
        internal const string Upgrade_Local_Info_Is_In_Existing_Item = "Upgrade_Local_Info_Is_In_Existing_Item";
        internal const string Upgrade_More_Than_Item_With_Different_Guid_Container_On_Parent_Item_Found_choose_First = "Upgrade_More_Than_Item_With_Different_Guid_Container_On_Parent_Item_Found_choose_First";
        internal const string Upgrade_More_Than_One_Scope = "Upgrade_More_Than_One_Scope";
        internal const string Upgrade_More_Than_One_Scope_choose_first = "Upgrade_More_Than_One_Scope_choose_first";
        internal const string Upgrade_New_Types_Is_In_Existing_Item = "Upgrade_New_Types_Is_In_Existing_Item";
        internal const string Upgrade_Parent = "Upgrade_Parent";
        internal const string Upgrade_Realtime_At = "Upgrade_Realtime_At";
        internal const string Upgrade_Realtime_To = "Upgrade_Realtime_To";
    }
}
