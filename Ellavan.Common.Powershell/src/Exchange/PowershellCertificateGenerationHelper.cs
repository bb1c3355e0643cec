/*
 * Generates a self-signed certificate through a local PowerShell runspace. The helper builds an
 * ordered list of commands that share script variables ($DNName, $StartDate, $EndDate,
 * $certificate). Those variables persist only because every command runs in the same runspace, one
 * after another. The generator runs them, reads the result from the CurrentUser\My store by
 * subject, deletes it from the store and returns the loaded object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management.Automation;
using System.Management.Automation.Language;
using System.Management.Automation.Runspaces;
using System.Security.Cryptography.X509Certificates;
using Ellavan.Common.Powershell.Host;

namespace Ellavan.Common.Powershell.Exchange
{
    /// <summary>
    /// Each method returns one PSCommand. The state between them lives in runspace variables, so
    /// they only work in the order set by CreateCertificateCommand(string, DateTime, DateTime).
    /// </summary>
    internal class PowershellCertificateGenerationHelper
    {
        /// <summary>
        /// The name is escaped for a single-quoted literal, so a quote in it cannot end the string;
        /// null becomes an empty name. The error preference persists in the runspace and also
        /// affects later commands.
        /// </summary>
        private static PSCommand CreateSetupCommand(string certificateName)
        {
            var psCommand = new PSCommand();
            psCommand.AddScript(
                    "$errorActionPreference = 'SilentlyContinue'")
                .AddStatement()
                .AddScript(
                    "$DNName = '" + CodeGeneration.EscapeSingleQuotedStringContent(certificateName ?? string.Empty) + "' ");

            return psCommand;
        }

        private static PSCommand CreateAddAssemblyCommand()
        {
            var psCommand = new PSCommand();
            psCommand.AddScript(
                "Add-Type -assembly system.security");

            return psCommand;
        }

        /// <summary>
        /// Deletes any CurrentUser\My certificate whose Subject equals $DNName, so the later lookup
        /// by subject meets fewer stale matches.
        /// </summary>
        private static PSCommand CreateRemoveExistingCertificateCommand()
        {
            var psCommand = new PSCommand();
            psCommand.AddScript(
                "$certificate = Get-ChildItem -Path cert:\\CurrentUser\\My | where-object { $_.Subject -eq $DNName }")
                .AddStatement()
                .AddScript(
                    "if ($certificate -NE $null){Remove-Item -Verbose:$false -LiteralPath $certificate.PSPath}");

            return psCommand;
        }

        /// <summary>
        /// Only the date part is used, so the time of day is dropped and validity starts at
        /// midnight. The date is formatted with the calling thread's culture and then parsed by
        /// get-date inside the runspace.
        /// </summary>
        private static PSCommand CreateSetupDatesCommand(DateTime startDateToCertificate, DateTime endDateToCertificate)
        {
            var psCommand = new PSCommand();
            psCommand.AddScript(
                "$errorActionPreference = 'SilentlyContinue'")
                .AddStatement()
                .AddScript(
                    "$CertDurationMonths = 12")
                .AddStatement()
                .AddScript(
                    "$StartDate = get-date")
                .AddStatement()
                .AddScript(
                    string.Format("$StartDate = get-date \"{0}\"", startDateToCertificate.Date))
                .AddStatement()
                .AddScript(
                    string.Format("$EndDate = get-date \"{0}\"", endDateToCertificate.Date))
                .AddStatement()
                .AddScript(
                    "$temp = New-TimeSpan -Days 1 -Hours 2 -Minutes 5 -Seconds 30");

            return psCommand;
        }

        /// <summary>
        /// Depends on $EndDate, $StartDate and $DNName from the earlier commands; without them the
        /// cmdlet gets empty values.
        /// </summary>
        private static PSCommand CreateCertificateCommand()
        {
            var psCommand = new PSCommand();
            psCommand.AddScript(
                "$certificate = New-SelfSignedCertificate -KeySpec Signature -NotAfter $EndDate  -NotBefore $StartDate -FriendlyName $DNName -CertStoreLocation Cert:\\CurrentUser\\My -DnsName $DNName");

            return psCommand;
        }

        /// <summary>
        /// The order is required: $DNName must exist before the removal and creation steps, and the
        /// dates must be set before creation.
        /// </summary>
        public static ICollection<PSCommand> CreateCertificateCommand(string certificateName, DateTime startDate, DateTime endDate)
        {
            var psCommands = new List<PSCommand>();
            psCommands.Add(CreateSetupCommand(certificateName));
            psCommands.Add(CreateAddAssemblyCommand());
            psCommands.Add(CreateRemoveExistingCertificateCommand());
            psCommands.Add(CreateSetupDatesCommand(startDate, endDate));
            psCommands.Add(CreateCertificateCommand());
            return psCommands;
        }
    }
    
    public sealed class PowershellCertificateGenerator
    {
        #region public interface

        /// <summary>
        /// Passed to RetryExecutionPolicy.Execute as its attempt count.
        /// </summary>
        private readonly int _numberOfRetryAttempts = 2;

        public PowershellCertificateGenerator()
        {
        }

        /// <summary>
        ///     Generates new ssl certificate.
        /// </summary>
        /// <param name="certificateName">ssl certificate name.</param>
        /// <param name="startDate">certificate validity start date.</param>
        /// <param name="endDate">certificate validity end date.</param>
        /// <returns>Generated ssl certificate.</returns>
        public X509Certificate2 GenerateCertificate(string certificateName, DateTime startDate, DateTime endDate)
        {
            Trace.TraceInformation("Starting to generate certificate.");
            // Each call gets its own runspace, which the finally block closes on success and on
            // failure.
            var rs = RunspaceFactory.CreateRunspace(new DefaultHost(new DefaultHostUserInterface()));
            rs.Open();
            var powershell = PowerShell.Create();
            powershell.Runspace = rs;
            var proxy = new PowershellProxy(powershell);
            X509Certificate2 certificate = null;
                try
                {
                    // The execution policy is set before any generated script runs in this
                    // runspace.
                    PowershellHelper.SetExecutionPolicy(powershell);
                    var psCommands = PowershellCertificateGenerationHelper.CreateCertificateCommand(certificateName, startDate, endDate);
                    RetryExecutionPolicy.Execute(
                        () =>
                        {
                            try
                            {
                                // Assigning Commands replaces the previous batch, so each invoke
                                // runs exactly one prepared command on the same runspace.
                                foreach (var psCommand in psCommands)
                                {
                                    powershell.Commands = psCommand;
                                    PowershellHelper.Invoke(proxy);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any script failure becomes E_NOT_GENERATED, which
                                // HandleCertificateException rethrows rather than absorbing.
                                throw new Exceptions.CertificateException(Exceptions.CertificateErrorCode.E_NOT_GENERATED,
                                    string.Format(Properties.Resources.GenerateCertificateYorselfWarningFormat, certificateName), ex, certificateName);
                            }

                            // The certificate is loaded before the store is cleared; the returned
                            // object is the in-memory copy, not a store entry.
                            certificate = this.TryToGetGeneratedCertificate(certificateName);
                            this.RemoveCertificateFromCertificatesStorage(certificateName);
                        },
                        this._numberOfRetryAttempts,
                        ex => this.HandleCertificateException(ex, certificateName));
                }
                catch (Exception ex)
                {
                    // Every exception that escapes the retry, including a CertificateException, is
                    // rewrapped as E_NOT_GENERATED with the generation-failed message.
                    Trace.TraceError("Exception: " + ex.Message + ". Stack trace:" + ex.StackTrace);
                    throw new Exceptions.CertificateException(Exceptions.CertificateErrorCode.E_NOT_GENERATED, 
                        string.Format(Properties.Resources.ExchangeOnlinePowershellCertificateGenerationFailed, certificateName), ex, certificateName);
                }
                finally
                {
                    powershell.Dispose();
                    rs.Close();
                }

            Trace.TraceInformation("Certificate generation is finished.");
            // Stays null unless TryToGetGeneratedCertificate returned inside the retried action.
            return certificate;
        }
        
        #endregion
        #region private members
        
        /// <summary>
        /// Adds the CN= prefix unless it is already present in any letter case: "MyCert" becomes
        /// "CN=MyCert", while "cn=MyCert" is kept as is. A null name throws.
        /// </summary>
        private string FixCN(string certificateName)
        {
            var rv = certificateName;
            if(!certificateName.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
            {
                rv = "CN=" + certificateName;
            }

            return rv;
        }

        /// <summary>
        /// validOnly is false, so expired or untrusted certificates with the same subject are
        /// removed as well.
        /// </summary>
        private void RemoveCertificateFromCertificatesStorage(string certificateName)
        {
            var cn = this.FixCN(certificateName);

            X509Certificate2Collection oldCertificatesWithSameName = null;
            // This searches CurrentUser, the store the scripts write to.
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            var certificates = store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, cn, false);
            // remove all certificates with same name
            if (certificates != null)
            {
                oldCertificatesWithSameName = certificates;
            }
            store.RemoveRange(oldCertificatesWithSameName);
            store.Close();
        }

        /// <summary>
        /// Exactly one match is required: more than one throws E_NOT_SINGLE and none throws
        /// E_NOT_FOUND. The store is closed on each path before returning or throwing.
        /// </summary>
        private X509Certificate2 TryToGetGeneratedCertificate(string certificateName)
        {
            // search in CurrentUser store for certificate
            var certificateFound = this.FixCN(certificateName);
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            var certificates = store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, certificateFound, false);
            if (certificates.Count > 1)
            {
                store.Close();
                throw new Exceptions.CertificateException(Exceptions.CertificateErrorCode.E_NOT_SINGLE, certificateName);
            }

            if (certificates.Count == 0)
            {
                store.Close();
                throw new Exceptions.CertificateException(Exceptions.CertificateErrorCode.E_NOT_FOUND, certificateName);
            }
            store.Close();
            // return certificate
            return certificates[0];
        }

        /// <summary>
        /// E_NOT_FOUND returns quietly, and E_NOT_SINGLE returns after clearing matching
        /// certificates so the next attempt starts clean. E_NOT_GENERATED and any other code
        /// rethrow. A non-certificate exception returns without action.
        /// </summary>
        private void HandleCertificateException(Exception ex, string certificateName)
        {
            if (ex is Exceptions.CertificateException cert)
            {
                switch (cert.Code)
                {
                    // if not found, OK, proceed
                    case Exceptions.CertificateErrorCode.E_NOT_FOUND:
                        return;

                    case Exceptions.CertificateErrorCode.E_NOT_GENERATED:
                        // new certificate generation exception
                        throw ex;

                    case Exceptions.CertificateErrorCode.E_NOT_SINGLE:
                        // clear certificates from storage
                        this.RemoveCertificateFromCertificatesStorage(certificateName);
                        return;

                    default:
                        throw ex;
                }
            }
        }
        #endregion
    }
}
