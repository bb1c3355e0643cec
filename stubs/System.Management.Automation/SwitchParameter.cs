// Stand-in for System.Management.Automation.SwitchParameter: the called members only (115's
// mailbox permission parser reads a switch value and casts it to bool).
namespace System.Management.Automation
{
    public struct SwitchParameter
    {
        public SwitchParameter(bool isPresent)
        {
            IsPresent = isPresent;
        }

        public bool IsPresent { get; }

        public static implicit operator SwitchParameter(bool value)
        {
            return new SwitchParameter(value);
        }

        public static implicit operator bool(SwitchParameter value)
        {
            return value.IsPresent;
        }
    }
}
