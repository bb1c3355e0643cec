/*
 * Turns an Exchange admin audit log event into a path, using a cmdlet-to-path template list loaded
 * for one domain. TryResolvePath checks the event's cmdlet against the list's keys as wildcards,
 * then fetches the template by the cmdlet name. It then strips the domain or server prefix from
 * the modified object's name, substitutes placeholders in the template, and joins the two with one
 * backslash. Any exception is logged and makes the result false.
 */
using System;
using Ellavan.ADA.Common.AalResult;
using Ellavan.ADA.Common.Configurations;
using Ellavan.Auditing.Services.FileStorage;
using System.Diagnostics;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common.Exchange2010
{
    public class ExEMCPathResolver : IPathResolver
    {
        private PropContainer cmdPathMap;
        private string domainName = string.Empty;

        public ExEMCPathResolver(string domainName)
        {
            // The list is loaded once here, so later changes to the stored list are not seen by
            // this instance.
            this.cmdPathMap = ContainerLoader.LoadPropContainer(domainName, UserListNames.AalCmdletPaths, EllaVanFolders.OmitLists);
            this.domainName = domainName;
        }

        public bool TryResolvePath(AALResult._Event aalResultEvent, out String newPath)
        {
            var resolved = false;

            newPath = null;

            if (ResolvesCmdlet(aalResultEvent.Cmdlet))
            {
                try
                {
                    string s = cmdPathMap.GetPropValue(aalResultEvent.Cmdlet);
                    string originatingServer = GetServerName(aalResultEvent.OriginatingServer);
                    string domain = string.Empty;
                    // The check runs on the raw template. With the domain placeholder present, the
                    // leading domain segment is cut off, so "dom\Users\Bob" gives "\Users\Bob".
                    // Otherwise the server name is removed instead.
                    if (s.Contains(ExchangePath.DomainPlaceholder))
                    {
                        domain = GetDomainName(aalResultEvent.ObjectModified);
                        newPath = aalResultEvent.ObjectModified.Substring(domain.Length);
                    }
                    else
                    {
                        newPath = trimServerName(aalResultEvent.ObjectModified, originatingServer);
                    }

                    // An empty template leaves the result false even though newPath already holds
                    // the stripped object name.
                    if (!String.IsNullOrEmpty(s))
                    {
                        s = s.Replace(ExchangePath.DomainPlaceholder, ExchangePath.DomainGroup);
                        s = s.Replace(ExchangePath.ExchangeFolderPlaceholder, Singleton<Exchange2010Info>.Instance.GetExchangeOrganizationName(domainName));
                        s = s.Replace(ExchangePath.MailboxDatabasePlaceholder, ExchangePath.MailboxDatabaseGroup);
                        s = s.Replace(ExchangePath.DomainPlaceholder, domain);
                        // Joining with trimmed slashes gives exactly one separator. For example,
                        // "X\" and "\Users\Bob" give "X\Users\Bob".
                        newPath = s.TrimEnd('\\') + @"\" + newPath.TrimStart('\\');
 
                        resolved = true;
                    }
                }
                catch (Exception ex)
	            {
                    Trace.TraceError("Error in AAL event parsing. {0}", new object[] { ex.ToString() });
	            }
            }

            return resolved;
        }

        private string GetDomainName(string objectModified)
        {
            int firstSlashPosition = objectModified.IndexOf('\\');
            if (firstSlashPosition > -1)
            {
                return objectModified.Substring(0, firstSlashPosition);
            }

            return string.Empty;
        }

        /// <summary>
        /// An object name equal to the server name, ignoring case, is returned unchanged. Otherwise
        /// the first case-insensitive occurrence of the trimmed server name is removed. For
        /// example, "EX01\Db1" with server "EX01" gives "\Db1".
        /// </summary>
        private string trimServerName(string objectModified, string originatingServer)
        {
            string newPath = objectModified;
            if (String.Compare(objectModified, originatingServer, true) != 0)
            {
                try
                {
                    int validationOUPosition = objectModified.ToLower().IndexOf(originatingServer.Trim().ToLower());
                    if (validationOUPosition > -1)
                    {
                        newPath = objectModified.Remove(validationOUPosition, originatingServer.Length);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Error in AAL event parsing. {0}", new object[] { ex.ToString() });
                }
            }
            return newPath;
        }

        private string GetServerName(string originatingServer)
        {
            // Drops everything from the first '(' onward and trims the rest, so "EX01 (x)" gives
            // "EX01".
            int firstOpenBraketPosition = originatingServer.IndexOf('(');
            if (firstOpenBraketPosition > -1)
            {
                originatingServer = originatingServer.Substring(0, firstOpenBraketPosition);
            }
            return originatingServer.Trim();
        }

        /// <summary>
        /// Returns true as soon as any key in the list matches the cmdlet through
        /// AD_Utils.IsInWildcards.
        /// </summary>
        public bool ResolvesCmdlet(string param)
        {
            foreach (var key in cmdPathMap.Properties.Keys)
            {
                if (AD_Utils.IsInWildcards(param, key))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
