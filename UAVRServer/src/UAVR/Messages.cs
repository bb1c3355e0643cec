// The strongly typed resources UAVR.Messages (missing from the tree), read from Messages.resx beside this
// file; the names are the ones its callers use.
namespace UAVR
{
    internal static class Messages
    {
        static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("UAVR.Messages", typeof(Messages).Assembly));

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string ErrorStateObjectMustBeValid => ResourceManager.GetString("ErrorStateObjectMustBeValid", Culture);

        internal static string ErrorStateInfoObjectMustBeValid => ResourceManager.GetString("ErrorStateInfoObjectMustBeValid", Culture);

        internal static string UnknownComputerName => ResourceManager.GetString("UnknownComputerName", Culture);

        internal static string ComputerIdentifierFormat2 => ResourceManager.GetString("ComputerIdentifierFormat2", Culture);

        internal static string AccuireComputerCalled => ResourceManager.GetString("AccuireComputerCalled", Culture);

        internal static string AccuireComputerFinished => ResourceManager.GetString("AccuireComputerFinished", Culture);

        internal static string ReleaseComputerCalled => ResourceManager.GetString("ReleaseComputerCalled", Culture);

        internal static string ReleaseComputerCurrentOwnerUpdated => ResourceManager.GetString("ReleaseComputerCurrentOwnerUpdated", Culture);

        internal static string ReleaseComputerSharedDataChanged => ResourceManager.GetString("ReleaseComputerSharedDataChanged", Culture);

        internal static string ReleaseComputerFinished => ResourceManager.GetString("ReleaseComputerFinished", Culture);

        internal static string ClearOrfanFoundGarbage => ResourceManager.GetString("ClearOrfanFoundGarbage", Culture);

        internal static string LoadOneComputer => ResourceManager.GetString("LoadOneComputer", Culture);
    }
}
