// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (176's
// CollectorHost.Main, started by 177 as "VmaHost.exe <item folder> <API folder> [-si] [-sn]"): the
// switches of a scope item collector run. 177 passes -si (write system info) and -sn (send
// notifications); each turns off the note that 176 shows when it is missing. The other switches
// have no caller in the tree and carry plain names.
namespace Ellavan.Vma.Common.Modes
{
    public static class ModeCommandLineArguments
    {
        /// <summary>177's -sn: the changes go out in the notification format (no format note).</summary>
        public const string ChangeEventsFormatArgument = "-sn";
        /// <summary>177's -si: the audited system's state is written (no audit state note).</summary>
        public const string AuditStateArgument = "-si";
        /// <summary>Debug run: the agent assemblies are loaded by hand (both notes off).</summary>
        public const string LoadActiveViewsFromAssemblyFileDebugArg = "-debugload";
        /// <summary>Matched as a substring of any argument.</summary>
        public const string LoadActiveViewsFromAssemblyFileUseCoreFactoriesDebugArg = "-debugcorefactories";
        public const string SupportArg = "-support";
        public const string CalculateChanges = "-calc";
        public const string RecalcChange = "-recalc";
    }

    public static class MonoModesFactory
    {
        /// <summary>Any argument holding this text turns the collect mode on.</summary>
        public const string MonoModeArgumentsPrefix = "-collect";
    }
}
