/*
 * Builds a PowerShell command string for a mailbox query and runs it over an
 * IPowershellConnection. Callers configure the runner with AddFilter and SetAdditionalFilter,
 * which persist across calls, then call QueryMailboxes once per GUID page. That method turns the
 * page bounds and state filter into a where clause, prefixes it with the cmdlet and its filters
 * from BuildQuery, appends the take count and executes the text.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Ellavan.Powershell;

internal sealed class MailboxQueryRunner
{
    private readonly IPowershellConnection _connection;
    private List<string> _args = new List<string>();
    private string _cmdlet = string.Empty;
    private readonly string _stateFilter;
    private string _timeout = string.Empty;

    public MailboxQueryRunner(IPowershellConnection connection, string cmdlet, string stateFilter)
    {
        _connection = connection;
        _cmdlet = cmdlet;
        this._stateFilter = stateFilter;
    }

    public void AddFilter(string arg)
    {
        this._args.Add(arg);
    }

    private string BuildQuery(string query)
    {
        StringBuilder builder = new StringBuilder(2048);
        builder.Append(query);
        // Filters are appended in the order AddFilter added them, each preceded by the same
        // looked-up separator.
        foreach (var arg in _args)
        {
            builder.Append(StringLookup.Lookup(-2060008577) + arg);
        }

        return builder.ToString();
    }

    public void SetAdditionalFilter(string timeout)
    {
        _timeout = timeout;
    }

    public List<System.Management.Automation.PSObject> QueryMailboxes(Ellavan.Powershell.PowershellHelpers.PowershellGuidPaginator.PowershellGuidBounds bounds, uint take, bool debug)
    {
        string where = string.Empty;
        // Three of the four bound combinations add conditions on the state filter. The right bound
        // alone is used when the left is at its lower bound, and the left bound alone when the
        // right is higher. Both are used when neither holds. When the left is at its lower bound
        // and the right is higher, no GUID condition is added.
        if (bounds.IsLeftLowerBound() && !bounds.IsRightHigher())
        {
            where = StringLookup.Lookup(-2060008601) + _stateFilter + StringLookup.Lookup(-2060008595) + bounds.GetRightBound() + StringLookup.Lookup(-2060008688);
        }
        else if (!bounds.IsLeftLowerBound() && bounds.IsRightHigher())
        {
            where = StringLookup.Lookup(-2060008601) + _stateFilter + StringLookup.Lookup(-2060008697) + bounds.GetLeftBound() + StringLookup.Lookup(-2060008688);
        }
        else if(!bounds.IsLeftLowerBound() && !bounds.IsRightHigher())
        {
            where = StringLookup.Lookup(-2060008601) + _stateFilter + StringLookup.Lookup(-2060008595) + bounds.GetRightBound() + StringLookup.Lookup(-2060008694) + _stateFilter + StringLookup.Lookup(-2060008697) + bounds.GetLeftBound() + StringLookup.Lookup(-2060006583);
        }

        if (!string.IsNullOrEmpty(_timeout))
        {
            where += StringLookup.Lookup(-2060008644) + _timeout;
        }

        where += StringLookup.Lookup(-2060008657);

        List<System.Management.Automation.PSObject> res = null;
        using (var executer = _connection.CreateCommand())
        {
            string query = BuildQuery(_cmdlet);
            if (!string.IsNullOrEmpty(where))
            {
                query += StringLookup.Lookup(-2060008491) + where;
            }

            query += StringLookup.Lookup(-2060008507) + take.ToString();

            if (debug)
            {
                Trace.TraceInformation(StringLookup.Lookup(-2060008463) + query);
            }

            // ToList reads all results before the using block disposes the command.
            res = executer.Execute(query).ToList();
        }

        return res;
    }
}
