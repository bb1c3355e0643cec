/*
 * Public wrapper around a runspace CommandParameter that is set once in a constructor and only
 * read afterwards. Name and Value read through to the wrapped parameter, which internal code
 * reaches through Parameter.
 */
using System.Management.Automation.Runspaces;

namespace Ellavan.Common.Powershell
{
    public class PowershellCommandParameter
    {
        private CommandParameter _commandParameter;
        /// <summary>
        /// With only a name the parameter carries no value, so Value returns null.
        /// </summary>
        public PowershellCommandParameter(string name)
        {
            SetParameter(new CommandParameter(name));
        }

        public PowershellCommandParameter(string name, object value)
        {
            SetParameter(new CommandParameter(name, value));
        }

        internal CommandParameter Parameter
        {
            get { return _commandParameter; }
        }

        private void SetParameter(CommandParameter value)
        {
            this._commandParameter = value;
        }

        public string Name
        {
            get
            {
                return Parameter.Name;
            }
        }

        public object Value
        {
            get
            {
                return Parameter.Value;
            }
        }
    }
}
