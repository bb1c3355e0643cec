/*
 * Turns LDAP search results into change elements. Each entry is classified as create, delete,
 * modify or modify-with-rename from whether two attributes are present and from the first value of
 * one of them, and is then passed to the handler registered for that class. The four handlers are
 * built once in the constructor from the shared connection and schema, and they are reused for
 * every entry. Failures are contained at two levels: a handler that throws loses only its own
 * output, and an entry that fails entirely is traced and skipped, so ParseEntries returns whatever
 * could be parsed.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Diagnostics;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;

internal sealed class ChangeEntryParser
{
    /// <summary>
    /// Receives entries classified as Create.
    /// </summary>
    private IChangeHandler operationObjectProcessor;
    /// <summary>
    /// Receives entries classified as Delete.
    /// </summary>
    private IChangeHandler permissionObjectProcessor;
    /// <summary>
    /// Receives entries classified as Modify.
    /// </summary>
    private IChangeHandler sitesAndSubnetsProcessor;
    /// <summary>
    /// Receives entries classified as ModifyWithRename.
    /// </summary>
    private IChangeHandler attributeChangeSetProcessor;
    private LdapConnection connection;
    private Ellavan.Common.ActiveDirectory.ActiveDirectorySchema schema;

    public ChangeEntryParser(LdapConnection connection, Ellavan.Common.ActiveDirectory.ActiveDirectorySchema schema)
    {
        this.connection = connection;
        this.schema = schema;

        // The handlers take the connection and schema, so they are created only after both fields
        // are set.
        InitializeObjectProcessors();
    }

    private void InitializeObjectProcessors()
    {
        operationObjectProcessor = new LdapChangeElemBuilder(connection, schema);
        sitesAndSubnetsProcessor = new LdapChangeParser(connection, schema);
        permissionObjectProcessor = new DeleteChangeHandler(connection);
        attributeChangeSetProcessor = new ClonedChangeSearchParser(connection);
    }

    /// <summary>
    /// Elements are collected in input order. When one entry throws, the error is traced with its
    /// distinguished name and the loop moves on, so the result can be shorter than the input. Empty
    /// input yields an empty list.
    /// </summary>
    public IList<ADChangeElem> ParseEntries(IEnumerable<SearchResultEntry> results)
    {
        List<ADChangeElem> resultActivityList = new List<ADChangeElem>();
        foreach (var result in results)
        {
            SearchResultEntry ent = result;
            try
            {
                resultActivityList.AddRange(ParseEntry(ent));
            }
            catch (Exception ex)
            {
                Trace.TraceError(ResourceStrings.GetString(-1403040575), ent.DistinguishedName, ex);
            }
        }
        return resultActivityList;
    }

    private List<ADChangeElem> ParseEntry(SearchResultEntry result)
    {
        List<ADChangeElem> resList = new List<ADChangeElem>();
        Ellavan.Common.Services.TraceHelper.TraceVerbose(ResourceStrings.GetString(-1403040520), result.DistinguishedName);
        try
        {
            IList<ADChangeElem> res;
            // The list holds at most one handler, and none for NotDefined, in which case the entry
            // contributes nothing.
            foreach (IChangeHandler processor in GetProcessorList(result))
            {
                try
                {
                    res = processor.ProcessObjectChange(result);
                    // The per-element trace runs only at verbose level or above, so ToString is
                    // not called on every element otherwise.
                    if (Ellavan.Common.Services.TraceHelper.TraceLevel >= Ellavan.Common.Services.RichTraceLevel.Verbose)
                    {
                        foreach (ADChangeElem elem in res)
                        {
                            Ellavan.Common.Services.TraceHelper.TraceVerbose(elem.ToString());
                        }
                    }
                    // Elements are added only after the handler returns normally, so a handler
                    // that throws adds nothing for this entry.
                    resList.AddRange(res);
                }
                catch (Exception ex)
                {
                    Trace.TraceError(ResourceStrings.GetString(-1403040635), result.DistinguishedName, ex);
                }
            }
        }
        catch (Exception e)
        {
            // Catches failures outside the handler call, such as those raised while classifying
            // the entry.
            Trace.TraceError(ResourceStrings.GetString(-1403040580), e);
        }
        return resList;
    }

    /// <summary>
    /// Sends Create to LdapChangeElemBuilder, Delete to DeleteChangeHandler, Modify to
    /// LdapChangeParser and ModifyWithRename to ClonedChangeSearchParser. Any other value leaves
    /// the list empty.
    /// </summary>
    private List<IChangeHandler> GetProcessorList(SearchResultEntry entryResponce)
    {
        List<IChangeHandler> processList = new List<IChangeHandler>();
        ChangeType changeType = DetermineChangeType(entryResponce);

        switch (changeType)
        {
            case ChangeType.Create:
                {
                    processList.Add(operationObjectProcessor);
                    break;
                }
            case ChangeType.Delete:
                {
                    processList.Add(permissionObjectProcessor);
                    break;
                }
            case ChangeType.Modify:
                {
                    processList.Add(sitesAndSubnetsProcessor);
                    break;
                }
            case ChangeType.ModifyWithRename:
                {
                    processList.Add(attributeChangeSetProcessor);
                    break;
                }
        }
        return processList;
    }

    /// <summary>
    /// Gets ChangeType of SearchResultEntry.
    /// </summary>
    /// <param name="entry">SearchResultEntry to process</param>
    /// <returns>ChangeType of SeacrhResult entry</returns>
    public ChangeType DetermineChangeType(SearchResultEntry entry)
    {
        // The result stays NotDefined when the first attribute holds a non-empty first value that
        // matches neither of the compared strings.
        ChangeType currSearchEntryType = ChangeType.NotDefined;

        if (entry.Attributes.Contains(ResourceStrings.GetString(-1403024508)))
        {
            // If the attribute is present but has no values, the entry counts as Create.
            if (entry.Attributes[ResourceStrings.GetString(-1403024508)].Count == 0)
            {
                currSearchEntryType = ChangeType.Create;
            }
            else if (entry.Attributes[ResourceStrings.GetString(-1403024508)][0].ToString() == ResourceStrings.GetString(-1403002439))
            {
                // For this first value, the presence of the second attribute decides between
                // ModifyWithRename and Delete.
                currSearchEntryType = entry.Attributes.Contains(ResourceStrings.GetString(-1403025394)) ? ChangeType.ModifyWithRename : ChangeType.Delete;
            }
            else if ((entry.Attributes[ResourceStrings.GetString(-1403024508)][0].ToString() == ResourceStrings.GetString(-1403020291)) || string.IsNullOrEmpty(entry.Attributes[ResourceStrings.GetString(-1403024508)][0].ToString()))
            {
                currSearchEntryType = ChangeType.Create;
            }
        }
        else if (entry.Attributes.Contains(ResourceStrings.GetString(-1403025394)))
        {
            // With the first attribute absent, the second attribute alone marks the entry as
            // Create.
            currSearchEntryType = ChangeType.Create;
        }
        else
        {
            // Entries that carry neither attribute are treated as Modify.
            currSearchEntryType = ChangeType.Modify;
        }

        return currSearchEntryType;
    }
}
