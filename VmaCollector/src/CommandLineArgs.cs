/*
 * Wraps the raw argument array and answers flag queries. Each query matches any argument that,
 * after its leading dashes are removed, equals a fixed word, ignoring case. IsValidInvocation
 * combines those queries into the accepted argument shapes, and LogMessage traces the whole array.
 */
using System.Linq;

internal sealed class CommandLineArgs
{
    /// <summary>
    /// Held as passed, not copied. Only LogMessage checks for null; the other members read Length
    /// directly.
    /// </summary>
    private readonly string[] parameters;

    public CommandLineArgs(string[] arguments)
    {
        this.parameters = arguments;
    }

    public bool HasLoggingFlag()
    {
        // A flag is recognised only when there are at least two arguments. Once there are, the
        // first argument can match too.
        if (this.parameters.Length <= 1)
        {
            return false;
        }

        return this.parameters.Any((string s) => "g".Equals(s.TrimStart('-'), System.StringComparison.InvariantCultureIgnoreCase));
    }

    public bool HasCleanFlag()
    {
        if (this.parameters.Length <= 1)
        {
            return false;
        }

        return this.parameters.Any((string s) => "right".Equals(s.TrimStart('-'), System.StringComparison.InvariantCultureIgnoreCase));
    }

    public bool HasForceFlag()
    {
        if (this.parameters.Length <= 1)
        {
            return false;
        }

        return this.parameters.Any((string s) => "a".Equals(s.TrimStart('-'), System.StringComparison.InvariantCultureIgnoreCase));
    }

    public bool HasAnyArguments()
    {
        // Unlike the other queries, this one needs just one argument, so a lone "cr" counts.
        if (this.parameters.Length == 0)
        {
            return false;
        }

        return this.parameters.Any((string s) => "cr".Equals(s.TrimStart('-'), System.StringComparison.InvariantCultureIgnoreCase));
    }

    public bool HasDryRunFlag()
    {
        if (this.parameters.Length <= 1)
        {
            return false;
        }

        return this.parameters.Any((string s) => "collect".Equals(s.TrimStart('-'), System.StringComparison.InvariantCultureIgnoreCase));
    }

    public bool HasQuietFlag()
    {
        if (this.parameters.Length <= 1)
        {
            return false;
        }

        return this.parameters.Any((string s) => "UNKNOWN_FLAG".Equals(s.TrimStart('-'), System.StringComparison.InvariantCultureIgnoreCase));
    }

    public bool IsValidInvocation()
    {
        if (this.parameters.Length == 0)
        {
            return false;
        }

        // Without "cr", the first argument must parse as a Guid: "cr" alone passes here, while
        // "foo" alone fails.
        if (!this.HasAnyArguments() && !System.Guid.TryParse(this.parameters[0], out _))
        {
            return false;
        }

        // The XOR accepts exactly one of "a" and "UNKNOWN_FLAG". With both present and nothing
        // else matching, the result falls to the "g" check.
        if (this.parameters.Length == 1
            || (this.HasForceFlag() ^ this.HasQuietFlag())
            || this.HasDryRunFlag()
            || this.HasAnyArguments())
        {
            return true;
        }

        return this.HasLoggingFlag();
    }

    public string GetFirstArgument()
    {
        // Returns empty rather than throwing when there are no arguments.
        return this.parameters.Length == 0 ? string.Empty : this.parameters[0];
    }

    public int GetArgumentCount()
    {
        return this.parameters.Length;
    }

    public void LogMessage(bool isError)
    {
        var paramsString = this.parameters != null
            ? string.Join(", ", this.parameters)
            : "null";
        var message = string.Empty;
        if (isError)
            message += "Error: ";
        message += "Arguments: " + paramsString;

        if (isError)
            System.Diagnostics.Trace.TraceError(message);
        else
            System.Diagnostics.Trace.TraceInformation(message);
    }
}
