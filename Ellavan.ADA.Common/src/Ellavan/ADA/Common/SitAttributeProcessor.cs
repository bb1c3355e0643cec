/*
 * Adjusts attribute name/value pairs of directory objects through an ADChangeBuilder bound to one
 * domain. For GPO object types, member and managedBy values are first converted from distinguished
 * names. The builder may then rewrite both name and value in place.
 */
using Common.AuditDatabase;
using Ellavan.Common.Database;
using Ellavan.Common.Logs;
using System;
using System.Data.SQLite;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Management;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Resources;
using System.Security.Cryptography;
using System.Security.Principal;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Common.Errors;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.AuditCoreConfiguration;
using Ellavan.Common.Services;
using Microsoft.Win32;
using System.Diagnostics;

namespace Ellavan.ADA.Common
{
    public class SitAttributeProcessor : IAttributeProcessor
    {
        private readonly ADChangeBuilder changeBuilder;

        public SitAttributeProcessor(string domainName)
        {
            changeBuilder = new ADChangeBuilder(domainName);
        }

        public void Process(string objectType, ref string name, ref string value)
        {
            try
            {
                // This is a case-sensitive substring test, so any type containing "GPO" qualifies.
                // A null type goes straight to the builder.
                if (objectType != null && objectType.Contains("GPO"))
                {
                    if (name.EqualsOrdinalIgnoreCase("member") ||
                        name.EqualsOrdinalIgnoreCase("managedBy"))
                    {
                        value = StringFunctions.GroupMembersDNToPath(value);
                    }
                }

                changeBuilder.ProcessPropNames(objectType, ref name, ref value);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed. Because name and value are ref parameters,
                // the caller keeps any change made before the exception, such as an already
                // converted value.
                Trace.TraceError("SitAttributeProcessor.Process() failed ONLY to process: object type = " + (objectType ?? "") + ", attribute name = " + (name ?? "") + ", attribute value = " + (value ?? "") + " " + string.Format("Error: {0}", ex));
            }
        }

        public bool TryGetName(string objectType, string sourceName, out string name)
        {
            return changeBuilder.TryGetName(objectType, sourceName, out name);
        }
    }
}
