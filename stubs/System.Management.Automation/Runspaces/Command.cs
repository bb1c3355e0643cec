// Stand-in for System.Management.Automation.Runspaces.Command, CommandParameter and their collections:
// a command or script with its parameters, as the product builds them for a pipeline.
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
    public sealed class Command
    {
        public Command(string command) : this(command, false)
        {
        }

        public Command(string command, bool isScript) : this(command, isScript, false)
        {
        }

        public Command(string command, bool isScript, bool useLocalScope)
        {
            CommandText = command ?? throw new ArgumentNullException(nameof(command));
            IsScript = isScript;
            UseLocalScope = useLocalScope;
        }

        public string CommandText { get; }

        public bool IsScript { get; }

        public bool UseLocalScope { get; }

        public bool IsEndOfStatement { get; internal set; }

        public CommandParameterCollection Parameters { get; } = new CommandParameterCollection();

        public override string ToString()
        {
            return CommandText;
        }
    }

    public sealed class CommandParameter
    {
        public CommandParameter(string name) : this(name, null)
        {
        }

        /// <summary>A null name makes a positional argument.</summary>
        public CommandParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }

    public sealed class CommandParameterCollection : Collection<CommandParameter>
    {
        public void Add(string name)
        {
            Add(new CommandParameter(name));
        }

        public void Add(string name, object value)
        {
            Add(new CommandParameter(name, value));
        }
    }

    public sealed class CommandCollection : Collection<Command>
    {
        internal CommandCollection()
        {
        }

        public void Add(string command)
        {
            Add(new Command(command));
        }

        public void AddScript(string scriptContents)
        {
            Add(new Command(scriptContents, true));
        }
    }
}
