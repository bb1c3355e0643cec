/*
 * Named value attached to a team or user, with settable internal name, friendly name and value;
 * the constructor sets no friendly name, so it stays null until assigned.
 */
using System.Diagnostics;

namespace Ellavan.O365.Teams.Snapshots.AzureAD.Model
{
    [DebuggerDisplay("{InternalName}: {Value}")]
    public class StateProperty
    {
        private string internalName;
        private string friendlyName;
        private object value;

        public StateProperty(string internalName, object value)
        {
            this.InternalName = internalName;
            this.Value = value;
        }

        public string InternalName { get => internalName; set => internalName = value; }

        public string FriendlyName { get => friendlyName; set => friendlyName = value; }

        public object Value { get => value; set => this.value = value; }
    }
}
