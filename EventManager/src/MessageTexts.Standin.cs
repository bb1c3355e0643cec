// Stand-in for EventManager's hidden message texts (MessageTexts, a resource class whose accessors
// the obfuscator renamed; its resources are not in the tree). Nothing is decoded or recreated here:
// each member returns its own name as text.
internal static class MessageTexts
{
    internal static string AppProductName() => "AppProductName";
    internal static string GetCaption() => "GetCaption";
    internal static string GetErrorCaption() => "GetErrorCaption";
    internal static string GetLogFileProcessedWithErrorsMessage() => "GetLogFileProcessedWithErrorsMessage";
    internal static string ImportingDataMsg() => "ImportingDataMsg";
    internal static string ImportingDataMsg2() => "ImportingDataMsg2";
    internal static string LogPathDublicate() => "LogPathDublicate";
    internal static string OpeningCompressingFile() => "OpeningCompressingFile";
    internal static string ParsingData() => "ParsingData";
    internal static string WritingData() => "WritingData";
    internal static string sl() => "sl";
    internal static string sm() => "sm";
    internal static string sr() => "sr";
    internal static string ss() => "ss";
    internal static string su() => "su";
    internal static string sv() => "sv";
    internal static string sw() => "sw";
    internal static string sx() => "sx";
    internal static string sz() => "sz";
    internal static string tb() => "tb";
    internal static string tc() => "tc";
    internal static string td() => "td";
    internal static string te() => "te";
    internal static string tf() => "tf";
    internal static string tg() => "tg";
    internal static string th() => "th";
    internal static string tj() => "tj";
    internal static string tk() => "tk";
    internal static string tm() => "tm";
    internal static string tt() => "tt";
    internal static string tu() => "tu";
    internal static string tw() => "tw";
    internal static string tx() => "tx";
    internal static string tz() => "tz";
    internal static string ua() => "ua";
    internal static string uc() => "uc";
    internal static string ue() => "ue";
    internal static string uf() => "uf";
    internal static readonly string ContainerErrorInName = "ContainerErrorInName";
    internal static readonly string EmailNotificationsDetailsName = "EmailNotificationsDetailsName";
    internal static readonly string OmissionErrorPostfix = "OmissionErrorPostfix";
    internal static readonly string OmissionFailedEvent = "OmissionFailedEvent";
    internal static readonly string sErrorMissingFile = "sErrorMissingFile";
    internal static readonly string sInvalidFileRecordGa = "sInvalidFileRecordGa";
    internal static readonly string strNoProcessedOfLogFile = "strNoProcessedOfLogFile";
}
