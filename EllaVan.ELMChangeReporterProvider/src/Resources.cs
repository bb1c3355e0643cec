// The provider's resource classes (ProviderResources, ProviderInfo, ResourcesStrings, ResourcesEx,
// ELMResources, Resources, Properties.Resources, Properties.strings), whose .resx files and designer
// classes were not in the tree. Their values are plain texts made from the names and from how the code
// uses them; the images and icons are the system's. The hidden-string decoders (k, f) are in
// HiddenStrings.cs.
using System.Drawing;

namespace EllaVan.ELMChangeReporterProvider
{
    internal static class ProviderResources
    {
        public static string ProviderName() { return "ELM"; }
        public static string ProviderDisplayName() { return "EllaVan Event Log Manager"; }
        public static string ProviderDescription() { return "Collects the event logs of the computers, archives them and alerts on the events the rules name."; }
        public static Icon ProviderIcon() { return SystemIcons.Application; }
        public static Icon ProviderTypeIcon() { return SystemIcons.Application; }
        public static string EntityTypeName() { return "Computer Collection"; }
    }

    internal static class ProviderInfo
    {
        /// <summary>Comma-separated product codes of the installed product (none here).</summary>
        public static string ProductCodes() { return string.Empty; }
        public static string ProductName() { return "EllaVan Event Log Manager"; }
        public static string ProductCode() { return string.Empty; }
        /// <summary>The provider's number in the product database: sessioninterfaces.eSessionProvider.ELM.</summary>
        public static string DbProductCode() { return "70"; }
        public static string DbVersion() { return "1"; }
        public static string DbScriptName() { return "ELM.sql"; }
    }

    internal static class ResourcesStrings
    {
        public static string AgentsModeHelpIconMessage { get { return "In agents mode, an agent on each computer collects its event logs."; } }
        public static Bitmap ProviderIcon { get { return SystemIcons.Application.ToBitmap(); } }
        public static Bitmap DatabaseIcon { get { return SystemIcons.Application.ToBitmap(); } }
        /// <summary>Takes the provider's display name; holds NetWrxiSupport, which becomes the link.</summary>
        public static string InvalideLicenseMessageClient { get { return "{0} is not licensed. Contact EllaVan Support."; } }
        public static string NetWrxiSupport { get { return "EllaVan Support"; } }
        public static string MailRecepientsHintVisible4Provider { get { return "The recipients of the event log reports."; } }
    }

    internal static class ResourcesEx
    {
        public static Bitmap Success { get { return SystemIcons.Information.ToBitmap(); } }
        public static Bitmap Warning { get { return SystemIcons.Warning.ToBitmap(); } }
        public static Bitmap Error { get { return SystemIcons.Error.ToBitmap(); } }
        public static string SuccessStatus { get { return "Success"; } }
        public static string WarningStatus { get { return "Warning"; } }
        public static string ErrorStatus { get { return "Error"; } }
        public static string SessionLabel { get { return "Session"; } }
        public static string CannotOpenDialogMessage { get { return "The dialog cannot be opened."; } }
    }

    internal static class ELMResources
    {
        public static Icon Portfolio_Green_Box { get { return SystemIcons.Application; } }
        public static Icon Portfolio_Blue_Box { get { return SystemIcons.Application; } }
    }

    internal static class Resources
    {
        public static Bitmap IcoNewRule { get { return SystemIcons.Application.ToBitmap(); } }
        public static string PhoneInvalidFormat { get { return "The phone number is not valid."; } }
        public static string InvalidDataTitle { get { return "Invalid data"; } }
    }
}

namespace EllaVan.ELMChangeReporterProvider.Properties
{
    internal static class Resources
    {
        public static Bitmap ELMSettings { get { return SystemIcons.Application.ToBitmap(); } }
    }

    /// <summary>The texts and control names of the pages, by their resource names.</summary>
    internal static class strings
    {
        public static string ArchivingFiltersUserControl_idc_134 { get { return "ArchivingFiltersUserControl"; } }
        public static string ArchivingFiltersWizardPage_idc_142 { get { return "ArchivingFiltersWizardPage"; } }
        public static string CancelIDOK_1_idc_270 { get { return "Cancel"; } }
        public static string Cancel_button_idc_271 { get { return "buttonCancel"; } }
        public static string DescriptionEditor_idc_273 { get { return "DescriptionEditor"; } }
        public static string DescriptionTextBox_idc_267 { get { return "DescriptionTextBox"; } }
        public static string Exclude_event_rules_tagif_ULme { get { return "Exclude the events that match these filters"; } }
        public static string Fileters_Config_ELM_idc_138 { get { return "Filters"; } }
        public static string FiltersListIncluding_idc_135 { get { return "FiltersListIncluding"; } }
        public static string FiltersListVie_ws_idc_136 { get { return "FiltersListVie_ws"; } }
        public static string Filtershort_ULmaset_idc_140 { get { return "Specify the filters of the events to archive."; } }
        public static string Give_filter_ELM_cat_ULmset_1_idc { get { return "Specify the filters of the events to archive."; } }
        public static string Give_the_rule_descriptio_idc { get { return "Give the rule's description:"; } }
        public static string IncludeDescriptionEditor_idc_272 { get { return "Description"; } }
        public static string Include_event_rules_tagif_melse_ULe { get { return "Include the events that match these filters"; } }
        public static string L_idc_139 { get { return "infoLabelView"; } }
        public static string Save_button1_idc_268 { get { return "Save"; } }
        public static string Save_button_idc_269 { get { return "buttonSave"; } }
        public static string Se_idc_141 { get { return "labelView"; } }
        public static string SegoeUI_ { get { return "Segoe UI"; } }
        public static string Select_ELM_Filte_ULsettidc { get { return "Select the archiving filters"; } }
        public static string Select_filters_ELM_catch_rec_ULm_setidc { get { return "Select the filters of the events to archive."; } }
        public static string SeprovidersDescriptioni_IDc_ { get { return "pictureboxView"; } }
        public static string Syslog_ServerT_ULmldasetfidc { get { return "Syslog messages"; } }
        public static string label1_idc_188 { get { return "label1"; } }
        public static string line_idc_137 { get { return "line"; } }
    }
}
