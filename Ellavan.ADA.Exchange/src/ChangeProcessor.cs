/*
 * Rewrites Active Directory changes in place so that Exchange entries show display names and
 * readable values. ProcessChanges loads override CSV mappings and two value-mapping tables from
 * the schema path, lists the forest's Exchange servers, then walks each change not flagged as AAL.
 * For each such change it trims the object path, picks an Exchange version tag from the servers or
 * from path patterns, and for every non-deleted detail converts values, resolves SIDs or DNs and
 * maps property names, before mapping the object type itself. The 2010 mappings are tried first;
 * the 2007 ones apply only when the 2010 step changed nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectoryServices;
using Ellavan.ADA.Common.ChangeProcessors;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Exchange;

internal sealed class ChangeProcessor : IChangesProcessor
{
    /// <summary>
    /// Root path handed to every mapping-file lookup, the server query and SID resolution.
    /// </summary>
    private string _schemaPath;

    public ChangeProcessor(string firstSchemaPath) { _schemaPath = firstSchemaPath; }

    public void ProcessChanges(IList<Ellavan.ADA.AuditDataModel.IChange> changes)
    {
        ProcessChangeList(changes);
    }

    /// <summary>
    /// All mapping files are read again on each call, so edits to them take effect with the next
    /// batch.
    /// </summary>
    private void ProcessChangeList(IList<Ellavan.ADA.AuditDataModel.IChange> changeList)
    {

        // Each CSV fills two tables: the names table feeds MapPropertyName for display names, and
        // the conversion table is looked up by ConvertPermissionData to find the attribute behind
        // a key.
        var overridePropNamesHash = new Hashtable();
        var overridePropConversionHash = new Hashtable();
        var overridePropNames = string.Empty;
        overridePropNames = Ellavan.ADA.Common.PropertyNamesProcessor.GetFilePathByExecModule(@"Resign_2013\PropNamesOverrideMapping.csv", _schemaPath);
        Ellavan.ADA.Common.PropertyNamesProcessor.PropnamesToHash(overridePropNames, overridePropNamesHash, overridePropConversionHash);

        var overrideobjNamesHash = new Hashtable();
        var overrideObjConversionHash = new Hashtable();
        var overrideobjNames = string.Empty;
        overrideobjNames = Ellavan.ADA.Common.PropertyNamesProcessor.GetFilePathByExecModule(@"Resign_2013\ObjNamesOverrideMapping.csv", _schemaPath);
        Ellavan.ADA.Common.PropertyNamesProcessor.PropnamesToHash(overrideobjNames, overrideobjNamesHash, overrideObjConversionHash);

        System.Diagnostics.Trace.TraceInformation(@"Permissions file: " + overrideobjNames);

        var filePath = Ellavan.ADA.Common.PropertyNamesProcessor.GetFilePathByExecModule(@"Resign_2013\PropValMapping.csv", _schemaPath);
        // This value mapping serves the 2007 branch; the Ex2010 file loaded below serves the 2010
        // branch.
        var schemaHandler = new PropVal(filePath);

        filePath = Ellavan.ADA.Common.PropertyNamesProcessor.GetFilePathByExecModule(@"Ex2010\PropValMapping.csv", _schemaPath);
        var schema2010Handler = new PropVal(filePath);

        List<ServerCatalog> servers = null;
        try
        {
            // The two filters are joined with OR, so a server passing either one is returned.
            var exchangeServerFilter = new CompositeFilter<ServerCatalog, OrOperation>(() => new OrOperation());
            exchangeServerFilter.Add(new Exchange2003Filter());
            exchangeServerFilter.Add(new Exchange2007Filter());
            servers = Singleton<ExchangeConfiguration>.Instance.GetForestExchangeServers(_schemaPath, exchangeServerFilter);
        }
        catch (Exception ex)
        {
            // With an empty list, DefineServerVersionByChange falls back to matching patterns in
            // the object path.
            Trace.TraceWarning(@"Error during retrieving exchange servers from pathsToSchema. Continuing with empty list.", ex);
            servers = new List<ServerCatalog>();
        }

        for (var i = 0; i < changeList.Count; i++)
        {

            // Every element must be an ADChangeElem; the cast throws for any other IChange.
            var change = (ADChangeElem)changeList[i];

            // Changes flagged as AAL are left untouched.
            if (!change.bIsExchangeAAL)
            {
                const string exchangeBasePath = "Microsoft Exchange/";
                // Strips everything up to and including the marker, e.g. 'org/Microsoft
                // Exchange/Servers/EX1' becomes 'Servers/EX1'; a path ending in the marker becomes
                // 'Microsoft Exchange'. The version lookup below sees the trimmed path.
                var idx = change.strObjectPath.IndexOf(exchangeBasePath);
                if (idx > -1)
                {
                    change.strObjectPath = change.strObjectPath.Remove(0, idx + exchangeBasePath.Length);
                    if (change.strObjectPath.Length == 0)
                    {
                        change.strObjectPath = "Microsoft Exchange";
                    }
                }

                string objectType;
                objectType = change.strObjectType;
                if (string.IsNullOrEmpty(objectType))
                {
                    // A missing type is treated as Permissions both for building keys and for the
                    // type mapping.
                    objectType = "Permissions";
                }

                var exchangeServerVersion = DefineServerVersionByChange(change, servers);
                // Every non-empty tag contains both '2007' and '2010', so the two flags are true
                // together; both are false only when the lookup threw and returned an empty
                // string.
                var is2007 = exchangeServerVersion.IndexOf("2007") > -1;
                var is2010 = exchangeServerVersion.IndexOf("2010") > -1;
                string propName = null;

                if (change.arrDetails != null)
                {
                    foreach (ADChangeDetails dtl in change.arrDetails)
                    {
                        if (!dtl.bDeleted)
                        {
                            // Reset per detail so a name mapped for an earlier detail is not
                            // applied to this one.
                            propName = null;
                            // Key is the object type and full property name joined by '_', e.g.
                            // type 'Permissions' and property 'x' give 'Permissions_x'.
                            var displayPropNameKey = objectType + "_" + dtl.strPropName_Full;
                            // Originals are kept to detect whether the 2010 mapping changed either
                            // value; the 2007 mapping runs only if it changed neither.
                            string newVal = dtl.strNewVal;
                            string oldVal = dtl.strOldVal;
                            if (is2010)
                            {
                                dtl.strNewVal = schema2010Handler.GetDisplayPropertyValue(displayPropNameKey, dtl.strNewVal);
                                dtl.strOldVal = schema2010Handler.GetDisplayPropertyValue(displayPropNameKey, dtl.strOldVal);
                            }
                            if (is2007 && newVal == dtl.strNewVal && oldVal == dtl.strOldVal)
                            {
                                dtl.strNewVal = schemaHandler.GetDisplayPropertyValue(displayPropNameKey, dtl.strNewVal);
                                dtl.strOldVal = schemaHandler.GetDisplayPropertyValue(displayPropNameKey, dtl.strOldVal);
                            }
                            // The mapped values become the new baseline, so the same fallback rule
                            // applies to the SID and DN conversion.
                            newVal = dtl.strNewVal;
                            oldVal = dtl.strOldVal;

                            if (is2010)
                            {
                                ConvertPermissionData(displayPropNameKey, overrideObjConversionHash, ref dtl.strNewVal, ref dtl.strOldVal);
                            }

                            if (is2007 && newVal == dtl.strNewVal && oldVal == dtl.strOldVal)
                            {
                                ConvertPermissionData(displayPropNameKey, overridePropConversionHash, ref dtl.strNewVal, ref dtl.strOldVal);
                            }

                            if (is2010)
                            {
                                propName = Ellavan.ADA.Common.PropertyNamesProcessor.MapPropertyName(displayPropNameKey, overrideobjNamesHash);
                            }

                            if (is2007)
                            {
                                // The 2007 names table is consulted only when the 2010 lookup gave
                                // nothing or returned the key itself.
                                if (propName == null || propName == displayPropNameKey)
                                {
                                    propName = Ellavan.ADA.Common.PropertyNamesProcessor.MapPropertyName(displayPropNameKey, overridePropNamesHash);
                                }
                            }

                            // Without any mapping the existing strPropName stays.
                            if (propName != null)
                            {
                                dtl.strPropName = propName;
                            }
                        }
                    }
                }

                // The object type is mapped in the same 2010-then-2007 order, keyed by the type
                // alone.
                propName = null;
                if (is2010)
                {
                    propName = Ellavan.ADA.Common.PropertyNamesProcessor.MapPropertyName(objectType, overrideobjNamesHash);
                }

                if (is2007)
                {
                    if (propName == null || propName == objectType)
                    {
                        propName = Ellavan.ADA.Common.PropertyNamesProcessor.MapPropertyName(objectType, overridePropNamesHash);
                    }
                }

                if (propName != null)
                {
                    // Keeps the lowercased type used for mapping before it is replaced by the
                    // display name; a null strObjectType yields the "Permissions" default.
                    change.strObjectTypeInSchema = objectType.ToLower();
                    change.strObjectType = propName;
                }
            }
        }
    }

    /// <summary>
    /// Scans servers whose lowercased organization name appears in the lowercased path next to a
    /// '/'; 'Version 15' marks 2010 and any 'Version 8' prefix marks 2007, and if both match the
    /// two tags are concatenated. With no match, a path containing CN=Servers, or CN=Database
    /// together with CN=Configuration, yields the 2007 tag and every other path the 2010 tag. Any
    /// exception is traced and an empty string is returned.
    /// </summary>
    private String DefineServerVersionByChange(ADChangeElem change, IEnumerable<ServerCatalog> servers)
    {
        var hasEx2010 = false;
        var hasEx2007 = false;
        var res = string.Empty;
        try
        {

            foreach (var serv in servers)
            {
                var orgName = serv.Organization.ToLower();
                if ((change.strObjectPath.ToLower().IndexOf(orgName + "/") > -1) ||
                    (change.strObjectPath.ToLower().IndexOf("/" + orgName) > -1))
                {
                    var serverVersion = serv.Version;
                    switch (serverVersion)
                    {
                        case @"Version 15":
                            hasEx2010 = true;
                            break;
                        default:
                            if (serverVersion.StartsWith(@"Version 8"))
                            {
                                hasEx2007 = true;
                            }
                            break;
                    }
                }
            }

            if (hasEx2007)
            {
                res += @"Exchange_2007(%2010)";
            }

            if (hasEx2010)
            {
                res += @"Exchange_2010(%2007)";
            }

            if (!hasEx2010 && !hasEx2007)
            {
                var objectPath = change.strObjectPath;

                if (objectPath.IndexOf(@"CN=Servers") > -1 ||
                    (objectPath.IndexOf(@"CN=Database") > -1 && objectPath.IndexOf(@"CN=Configuration") > -1))
                {
                    res = @"Exchange_2007(%2010)";
                }
                else if (change.strObjectType == @"protocolConfig")
                {
                    res = @"Exchange_2010(%2007)";
                }
                else if ((objectPath.IndexOf(@"CN=Database") > -1) && (objectPath.IndexOf(@"CN=Client Access, CN=Protocols") > -1))
                {
                    res = @"Exchange_2010(%2007)";
                }
                else
                {
                    res = @"Exchange_2010(%2007)";
                }
            }
        }
        catch (Exception exc)
        {
            Trace.TraceError(@"Exchange DefineServerVersionByChange(ADChangeElem change) catch: ", exc);
        }

        return res;
    }

    /// <summary>
    /// Maps the key through the given conversion table; if the result names msExchSID, the
    /// ';'-separated values are resolved as SIDs, if it names msExchAuditDelegate they are
    /// rewritten as DN paths, and any other or missing name leaves both values as they are. Both
    /// sides are lowercased, so the match ignores case.
    /// </summary>
    private void ConvertPermissionData(string displayPropNameKey, Hashtable overrideobjNamesHash, ref string newValue, ref string oldValue)
    {
        var _PropName = Ellavan.ADA.Common.PropertyNamesProcessor.MapPropertyName(displayPropNameKey, overrideobjNamesHash);
        if (_PropName != null)
        {
            _PropName = _PropName.ToLower();
            Trace.TraceInformation(@"Resign(propname) " + _PropName);
            if (_PropName == @"msExchSID".ToLower())
            {
                Trace.TraceInformation(@"Resign(new) " + newValue);
                var newArr = newValue.Split(';');
                newValue = ConvertSid(newArr);

                var oldArr = oldValue.Split(';');
                oldValue = ConvertSid(oldArr);
            }
            else if (_PropName == @"msExchAuditDelegate".ToLower())
            {
                var newArr = newValue.Split(';');
                newValue = ConvertDNArray(newArr);

                var oldArr = oldValue.Split(';');
                oldValue = ConvertDNArray(oldArr);
            }
        }
    }

    /// <summary>
    /// Converts each non-empty entry with ConvertDN and rejoins with ';', so 'CN=a,DC=b;;CN=c,DC=d'
    /// becomes 'b/a;d/c'.
    /// </summary>
    private string ConvertDNArray(string[] values)
    {
        var arrayString = string.Empty;
        for (var i = 0; i < values.Length; i++)
        {
            if (!string.IsNullOrEmpty(values[i]))
            {
                arrayString = arrayString + ConvertDN(values[i]) + ";";
            }
        }

        if (arrayString.Length > 1)
        {
            // Removes the trailing ';': "a/b;" becomes "a/b".
            arrayString = arrayString.Remove(arrayString.Length - 1);
        }

        return arrayString;
    }

    private string ConvertSid(string[] values)
    {
        var arrayString = string.Empty;
        var sid = string.Empty;
        var dn = string.Empty;
        for (var i = 0; i < values.Length; i++)
        {
            try
            {
                var divIdx = values[i].IndexOf(@",");
                if (divIdx > -1)
                {
                    sid = values[i].Substring(0, divIdx);
                    dn = values[i].Substring(divIdx);
                }
                else
                {
                    sid = values[i];
                    dn = string.Empty;
                }

                string result;
                if (Singleton<SidResolver>.Instance.TryResolveSIDToNT4(sid, _schemaPath, out result))
                {
                    arrayString = arrayString + result + dn + @";";
                }
                else
                {
                    arrayString = arrayString + sid + dn + @";";
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(@"Resign(sid) Ex ConvertSid " + sid);
                Trace.TraceError(@"Resign convsid catch: " + ex.ToString());
                if (sid.Length > 0)
                {
                    arrayString = arrayString + sid + @";";
                }
            }

            Trace.TraceInformation(@"Resign(all) " + arrayString);
        }

        if (arrayString.Length > 1)
        {
            // As in ConvertDNArray, the trailing ';' is removed.
            arrayString = arrayString.Remove(arrayString.Length - 1);
        }

        return arrayString;
    }

    /// <summary>
    /// Turns a DN into a slash path from the root down: 'CN=John,OU=Users,DC=corp' becomes
    /// 'corp/Users/John'. Only input containing both 'CN=' and a comma is converted; anything else,
    /// and any input that throws, comes back unchanged. Parts without '=' are kept whole.
    /// </summary>
    private string ConvertDN(string dn)
    {
        string[] arrayOfParts = null;
        int i = default(int);
        string res = string.Empty;

        try
        {
            if (!string.IsNullOrEmpty(dn) && dn.IndexOf(@"CN=") > -1 && dn.IndexOf(@",") > -1)
            {
                arrayOfParts = dn.Split(',');
                for (i = arrayOfParts.Length - 1; i >= 0; i--)
                {
                    var curr = arrayOfParts[i];
                    var divIdx = curr.IndexOf('=');
                    if (divIdx > -1)
                    {
                        if (curr.Length > 1)
                        {
                            curr = curr.Substring(divIdx + 1);
                        }
                    }

                    res = res + curr + @"/";
                }

                if (res.Length > 1)
                {
                    res = res.Remove(res.Length - 1);
                }
            }
            else
            {
                res = dn;
            }
        }
        catch (Exception exc)
        {
            res = dn;
            Trace.TraceWarning(@"Resign(sid) - ConvertDN catched:" + dn + Environment.NewLine + exc.ToString());
        }

        return res;
    }
}
