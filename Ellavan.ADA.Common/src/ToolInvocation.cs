/*
 * Holds the items, name and domain for one run of an external tool, and Execute starts that tool
 * hidden, with arguments built from them. The items are joined with a separator and placed into an
 * argument format together with the prefixed name and the enclosed domain, all taken from resource
 * strings. Execute waits up to ten seconds and kills the process on timeout; any exception is
 * wrapped with the invocation's name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

sealed class ToolInvocation
{
    private List<string> _items;
    private string _name;
    private string _domain;

    public ToolInvocation(List<string> items, string name, string domain)
    {
        _items = items;
        _name = name;
        _domain = domain;
    }

    public List<string> GetItems()
    {
        return _items;
    }

    public void SetItems(List<string> items)
    {
        _items = items;
    }

    public string GetName()
    {
        return _name;
    }

    public void SetName(string name)
    {
        _name = name;
    }

    public string GetDomain()
    {
        return _domain;
    }

    public void SetDomain(string domain)
    {
        _domain = domain;
    }

    public static void Execute(ToolInvocation invocation)
    {
        try
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            string joinedItems = string.Empty;

            // A null or empty item list leaves the joined text empty.
            if (invocation.GetItems() != null && invocation.GetItems().Count != 0)
            {
                foreach (string item in invocation.GetItems())
                {
                    // An item is taken as-is while the joined text is still empty, so leading
                    // empty items vanish: "", "a", "b" joins to a, separator, b.
                    if (string.IsNullOrEmpty(joinedItems))
                        joinedItems = item;
                    else
                        joinedItems = joinedItems + ResourceStrings.GetString(-1403022838) + item;
                }
            }

            startInfo.Arguments = string.Format(ResourceStrings.GetString(-1403009426),
                ResourceStrings.GetString(-1403001643) + invocation.GetName(),
                ResourceStrings.GetString(-1403022658) + invocation.GetDomain() + ResourceStrings.GetString(-1403022658),
                joinedItems);
            Trace.TraceInformation(ResourceStrings.GetString(-1403009521) + startInfo.Arguments);
            startInfo.FileName = ResourceStrings.GetString(-1403009502);
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.RedirectStandardOutput = false;
            startInfo.UseShellExecute = false;

            Process process = new Process();
            process.StartInfo = startInfo;
            process.Start();
            // A timeout is only logged before the process is killed; the caller gets no exception
            // for it.
            if (!process.WaitForExit(10000))
            {
                Trace.TraceError(ResourceStrings.GetString(-1403009477) + invocation.GetName());
                process.Kill();
            }
        }
        catch (Exception e)
        {
            // The new message is the formatted name text followed directly by the inner message,
            // and the original exception is kept as InnerException.
            throw new Exception(string.Format(ResourceStrings.GetString(-1403009043), invocation.GetName()) + e.Message, e);
        }
    }
}
