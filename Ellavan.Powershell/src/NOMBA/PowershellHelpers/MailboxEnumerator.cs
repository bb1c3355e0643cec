/*
 * Lists the mailboxes of one Exchange database through a PowerShell connection. Before paging,
 * getBoundaryPolicy sends probe Get-Mailbox queries over part of the GUID range and turns the
 * result count into a GUID paging policy. paginatorManagerFactory then sets up a paginator with
 * the same database and type filters plus the optional filter expression. That paginator fills a
 * MailboxResultHolder, and GetMailboxes returns its list as PSMailbox objects.
 */
using Ellavan.Powershell;
using Ellavan.Powershell.PowershellHelpers;
using Ellavan.Powershell.PowershellHelpers.PowershellGuidPaginator;
using Ellavan.Powershell.PowershellHelpers.PowershellGuidPaginator.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management.Automation;

namespace NOMBA.PowershellHelpers
{
    #region DTO

    public class PSMailbox
    {
        public string DisplayName { get; set; }
        public string DistinguishedName { get; set; }
        public string Identity { get; set; }
        public string PrimarySmtpAddress { get; set; }
        public Guid Guid { get; set; }
        public Guid ArchiveGuid { get; set; }
        public bool AuditEnabled { get; set; }
        public string[] AuditAdmin { get; set; }
        public string[] AuditDelegate { get; set; }
        public int AuditLogAgeLimit { get; set; }

        public override string ToString()
        {
            return $"Name:{DisplayName}     Id:{Identity}     mailboxGUID:{Guid.ToString()}     archiveGUID:{ArchiveGuid.ToString()}     email:{PrimarySmtpAddress}";
        }
    }

    #endregion

    #region Enumerators

    public class MailboxEnumerator
    {
        public const string CmdletName = "Get-Mailbox";
        /// <summary>
        /// Used as the -RecipientTypeDetails list in both the probe query and the paged query.
        /// </summary>
        private ICollection<string> _supportedMailboxTypes = new List<string> {"user"};
        private uint _resultSize;
        private string _filterExpr = string.Empty;

        public MailboxEnumerator(uint getMailboxResultSize)
        {
            _resultSize = getMailboxResultSize;
        }
        public MailboxEnumerator(uint getMailboxResultSize, ICollection<string> supportedMailboxTypes)
        {
            _resultSize = getMailboxResultSize;
            // Goes through the property setter, so an empty list keeps the default "user".
            SupportedMailboxTypes = new List<string>(supportedMailboxTypes);
        }

        public ICollection<string> SupportedMailboxTypes
        {
            get
            {
                return _supportedMailboxTypes;
            }
            set
            {
                // Both branches store a new list, so later changes to the caller's collection have
                // no effect. An empty value keeps a copy of the current types.
                _supportedMailboxTypes = value.Count == 0 ? new List<string>(_supportedMailboxTypes) : new List<string>(value);
            }
        }

        public void SetFilterExpr(string filterExpr)
        {
            _filterExpr = filterExpr;
        }

        /// <summary>
        /// Get mailboxes
        /// </summary>
        /// <param name="powershellConnection">Connection.</param>
        /// <param name="databaseDn">Database unique name</param>
        /// <returns>List of mailboxes from the specified database.</returns>
        private MailboxResultHolder getMailboxesCollector(IPowershellConnection powershellConnection, string databaseDn)
        {
            var mailboxes = new MailboxResultHolder();
            // The probe starts by splitting the GUID range into 10 parts, and uses _resultSize as
            // the page size.
            var guidPolicy = getBoundaryPolicy(powershellConnection, databaseDn, _resultSize, 10);
            // The paginator manager writes into mailboxes. DoCollect runs the paging, and the
            // holder then has the results.
            var paginatorManager = paginatorManagerFactory(powershellConnection, databaseDn, mailboxes, guidPolicy);
            paginatorManager.DoCollect();
            var CollectedMailboxes = mailboxes.GetMailboxes().Count;
            Trace.TraceInformation(nameof(CollectedMailboxes) + ": " + CollectedMailboxes);

            return mailboxes;
        }

        private IPowershellGuidPolicy getBoundaryPolicy(IPowershellConnection powershellConnection, string databaseDn, uint PageSize, uint initialConstantBoundary)
        {
            // The probe query does not apply _filterExpr, so its count covers every mailbox of the
            // listed types in the database.
            var command = new MailboxQueryRunner(powershellConnection, "Get-Mailbox", "PSMailbox");
            command.AddFilter("-Database '" + CommonHelper.EscapeString(databaseDn) + "'");
            command.AddFilter("-ResultSize Unlimited");
            command.AddFilter("-RecipientTypeDetails " + string.Join(",", SupportedMailboxTypes));

            List<PSObject> output;
            int iteration = 0;
            long standartDeviation = 0;
            var currentConstantBoundary = initialConstantBoundary;

            while (true)
            {
                // Only the first GUID part from each split is queried. Its count stands in for
                // every part.
                var boundedGuids = new PowershellGuidBounds().Split(currentConstantBoundary);
                output = command.QueryMailboxes(boundedGuids.First(), PageSize, true);
                // If the first part has fewer results than a page, the current split is fine
                // enough and the loop stops.
                if (output.Count < PageSize)
                {
                    if (output.Count == 0)
                    {
                        Trace.TraceInformation("No records found. While splitting all guids range to equal parts.");
                        return new PowershellGuidPolicy(PageSize, initialConstantBoundary, 2, null);
                    }
                    else
                    {
                        // The part count times the number of parts gives an estimate of the total,
                        // and 10% is added as margin. Example: 400 results with 10 parts gives
                        // 4000, then 4400.
                        standartDeviation = output.Count * currentConstantBoundary;
                        standartDeviation += standartDeviation/10;

                        Trace.TraceInformation("StandartDeviation: " + standartDeviation);

                        break;
                    }
                }
                // A full page means the part may hold more results, so the next try splits the
                // range ten times finer.
                currentConstantBoundary *= 10;

                // At most 8 probes run, with splits of 10 up to 10^8 parts. If all are full, the
                // loop ends with the split at 10^9.
                if (++iteration >= 8)
                    break;
            }

            // A zero here means no probe returned less than a full page. The policy then doubles
            // the last split, giving 2×10^9 when starting from 10, and passes 4 in place of 2.
            if (standartDeviation == 0)
            {
                Trace.TraceInformation("Every boundary contains exact or more records than the page size. Using redundant boundaries: " + currentConstantBoundary);

                return new PowershellGuidPolicy(PageSize, currentConstantBoundary * 2, 4, null);
            }

            // The estimated total divided by the page size gives the part count, plus 2. For
            // example, 4400 with a page size of 1000 gives 4 + 2 = 6 parts.
            return new PowershellGuidPolicy(PageSize, (uint)(standartDeviation / PageSize) + 2, 2, null);
        }

        private PowershellGuidPaginatorManager paginatorManagerFactory(IPowershellConnection connection, string databaseDn, MailboxResultHolder collectingWhere, IPowershellGuidPolicy guidPolicy)
        {
            var paginatorManager = new PowershellGuidPaginatorManager(connection, 
                "Get-Mailbox", 
                "PSMailbox", 
                collectingWhere, 
                guidPolicy) { TraceVerbose = true };
            // These parameters repeat the probe's filters so the paged results match the
            // estimate's scope.
            paginatorManager.AddCmdletParam("-Database '" + CommonHelper.EscapeString(databaseDn) + "'");
            paginatorManager.AddCmdletParam("-ResultSize Unlimited");
            paginatorManager.AddCmdletParam("-RecipientTypeDetails " + string.Join(",", SupportedMailboxTypes));
            // Only the paged query gets the filter expression. It is empty unless SetFilterExpr
            // was called first.
            paginatorManager.SetFilterExpression(_filterExpr);
            return paginatorManager;
        }



        public IList<PSMailbox> GetMailboxes(IPowershellConnection connection, string serverName, string databaseName)
        {
            // serverName only appears in this trace. The query uses databaseName alone, passed as
            // the database identity.
            Trace.TraceInformation("Non paginated mailbox enumerator / serverName:{0}  databaseName{1}", serverName, databaseName);

            return getMailboxesCollector(connection, databaseName).GetMailboxes();
        }

        #endregion
    }
}
