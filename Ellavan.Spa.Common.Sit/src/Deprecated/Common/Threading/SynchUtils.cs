namespace Ellavan.Spa.Common.Sit.Deprecated.Common.Threading
{
    /// <summary>
    /// Lost type, written from its caller (SingleInstance): the name format of the machine-wide
    /// mutex that lets one process at a time work on an audited system. The text of the name is
    /// inferred; only its being global and keyed by the instance id matters to the callers.
    /// </summary>
    internal static class SynchUtils
    {
        public const string InstanceMutexFormat = "Global\\Ellavan.Spa.Sit.Instance.{0}";
    }
}
