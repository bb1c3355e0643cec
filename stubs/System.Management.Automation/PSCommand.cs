// Stand-in for System.Management.Automation.PSCommand: the list of commands, parameters and
// statements that a PowerShell instance runs.
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    public sealed class PSCommand
    {
        private readonly CommandCollection _commands = new CommandCollection();
        private Command _current;

        public CommandCollection Commands => _commands;

        public PSCommand AddCommand(string command)
        {
            return AddCommand(new Command(command, false));
        }

        public PSCommand AddCommand(string cmdlet, bool useLocalScope)
        {
            return AddCommand(new Command(cmdlet, false, useLocalScope));
        }

        public PSCommand AddCommand(Command command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }
            _commands.Add(command);
            _current = command;
            return this;
        }

        public PSCommand AddScript(string script)
        {
            return AddCommand(new Command(script, true));
        }

        public PSCommand AddScript(string script, bool useLocalScope)
        {
            return AddCommand(new Command(script, true, useLocalScope));
        }

        public PSCommand AddParameter(string parameterName)
        {
            CurrentCommand().Parameters.Add(parameterName);
            return this;
        }

        public PSCommand AddParameter(string parameterName, object value)
        {
            CurrentCommand().Parameters.Add(parameterName, value);
            return this;
        }

        public PSCommand AddArgument(object value)
        {
            CurrentCommand().Parameters.Add(null, value);
            return this;
        }

        /// <summary>Ends the current statement, so the next command starts a new pipeline.</summary>
        public PSCommand AddStatement()
        {
            if (_current != null)
            {
                _current.IsEndOfStatement = true;
            }
            return this;
        }

        public void Clear()
        {
            _commands.Clear();
            _current = null;
        }

        private Command CurrentCommand()
        {
            if (_current == null)
            {
                throw new InvalidOperationException("A command is required to add a parameter. A command must be added to the PowerShell instance before adding a parameter.");
            }
            return _current;
        }
    }
}
