namespace Ellavan.Spa.Common.Sit
{
    /// <summary>
    /// Lost type, written from its callers (the container upload tasks): the messages a task gives
    /// when it is cancelled because another session or the original session could not be used.
    /// Plain texts written from their names.
    /// </summary>
    internal sealed class AppSettings
    {
        public static AppSettings Current { get; } = new AppSettings();

        public string TaskOtherSessionErrorMessage => "The task was cancelled: another session could not be used.";

        public string TaskOriginalSessionErrorMessage => "The task was cancelled: the original session could not be used.";
    }
}
