/*
 * Keeps one configured password credential present and current on an Application's password list
 * and sends changes through GraphObjectsHelper.Update. Verify is the entry point. It adds the
 * credential directly when the list is empty. Otherwise it finds the credential by key id and
 * rebuilds the list through the UpdatePasswords pair when the credential is missing, a reset is
 * forced, or it is within 100 minutes of its end date. The rebuild keeps only credentials that
 * started within the sliding window, capped by count, then appends a fresh clone of the configured
 * credential.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.AzureApi.GraphAPI.Models;
using Ellavan.Common.AzureApi.GraphApi.Helpers;
using System.Diagnostics;

namespace Ellavan.Common.AzureApi.GraphApi
{
    /// <summary>
    /// Application authorization manager for authorization with password
    /// </summary>
    public class PasswordAuthorizationManager : IApplicationAuthorizationManager
    {
        /// <summary>
        /// Template credential; every add uses a clone of it, so this instance itself is never
        /// placed in the app's list.
        /// </summary>
        private readonly PasswordCredential passwordCredential;
        /// <summary>
        /// Set from forceReset; when true, Verify replaces a found credential even if it is far
        /// from expiry.
        /// </summary>
        private readonly bool isRewriteRequired;
        /// <summary>
        /// IsPasswordExpired applies this value as months, so 5 keeps credentials
        /// started within the last five months.
        /// </summary>
        private readonly int slidingMonths = 5;
        /// <summary>
        /// Cap on the older credentials the rebuild keeps; the new clone is added after the cap, so
        /// the list can reach 11 entries.
        /// </summary>
        private readonly int maxCreddentialsCount = 10;
        /// <summary>
        /// Create new instance of <see cref="PasswordAuthorizationManager"/>
        /// </summary>
        /// <param name="pass">Password to authorize</param>
        /// <param name="forceReset">Reset password in Azure machine</param>
        public PasswordAuthorizationManager(PasswordCredential pass, bool forceReset = false)
        {
            this.passwordCredential = pass;
            this.isRewriteRequired = forceReset;
        }

        /// <summary>
        /// Verifies passwords validity by existsing in Azure and expiration
        /// </summary>
        /// <param name="connection">Connection to Azure directory</param>
        /// <param name="app">Application</param>
        /// <returns>True - pasword is verified and contains in collection, otherwise false</returns>
        public bool Verify(IGraphApiConnection connection, Application app)
        {
            // An empty list only gets the clone in memory and then returns true; this branch sends
            // no Graph update, and it is the only path that returns true.
            if (app.passwordCredentials == null || app.passwordCredentials.IsCollectionNullOrEmpty())
            {
                Trace.TraceInformation("Password credentials are empty. Adding new password.");
                app.passwordCredentials = new List<PasswordCredential>
                {
                    this.passwordCredential.ClonePasswordCredential()
                };

                return true;
            }

            // Matches on keyId alone; SingleOrDefault throws InvalidOperationException if two
            // stored credentials share that id.
            var passCreds = app.passwordCredentials.SingleOrDefault(sd => sd.keyId == this.passwordCredential.keyId);

            if (passCreds == null)
            {
                Trace.TraceInformation("Password credential with key id = [{0}] is not found. Will add new one.", this.passwordCredential.keyId.ToString());

                // Not found: the list is rebuilt and the clone appended, with nothing removed
                // first.
                this.UpdatePasswords(connection, app);

                return false;
            }

            Trace.TraceInformation("EllaVan password with key id = [" + this.passwordCredential.keyId.ToString() + "] is found. Expire date = [" + string.Format("{0:u}", this.passwordCredential.EndDate) + "]");

            if (this.isRewriteRequired)
            {
                Trace.TraceInformation("EllaVan password with key id = [" + this.passwordCredential.keyId.ToString() + "] will be updated");
                this.UpdatePassword(connection, app, passCreds);

                return false;
            }

            // 100 * 60 seconds is 100 minutes, so an end date 90 minutes away triggers renewal and
            // one 2 hours away does not. The check uses the stored credential's end date, not the
            // configured one's.
            if (DateTime.UtcNow.AddSeconds(100 * 60) > passCreds.EndDate)
            {
                Trace.TraceInformation("Password with key id = [{0}] is near to expire. Creating + 100 minutes before expiration.", this.passwordCredential.keyId.ToString());
                this.UpdatePassword(connection, app, passCreds);

                return false;
            }

            // A credential that is found, not forced and not near expiry leaves the app untouched.
            return false;
        }

        private void UpdatePassword(IGraphApiConnection connection, Application app, PasswordCredential passCreds)
        {
            this.UpdatePasswords(connection, app, passCreds);
        }

        /// <summary>
        /// Removes the matched credential and sends that change as its own update before the
        /// rebuild sends a second one, so each renewal makes two Graph updates.
        /// </summary>
        private void UpdatePasswords(IGraphApiConnection connection, Application app, PasswordCredential passCreds)
        {
            app.passwordCredentials.Remove(passCreds);
            GraphObjectsHelper.Update(connection, app);

            this.UpdatePasswords(connection, app);
        }

        private void UpdatePasswords(IGraphApiConnection connection, Application app)
        {
            // The filter keeps entries that started within the last slidingMonths; with 12 such
            // entries, the 10 newest by StartDate survive and the clone makes 11.
            var lastPassMonths = app.passwordCredentials.Where(this.IsPasswordExpired);
            var latestPasses = lastPassMonths.OrderByDescending(o => o.StartDate).Take(this.maxCreddentialsCount).ToList();

            // Clearing and re-adding reuses the list instance the app already holds and leaves the
            // kept entries ordered newest first.
            app.passwordCredentials.Clear();
            if (latestPasses.IsCollectionNullOrEmpty() == false)
            {
                app.passwordCredentials.AddRange(latestPasses);
            }

            var passCreds = this.passwordCredential.ClonePasswordCredential();

            app.passwordCredentials.Add(passCreds);

            GraphObjectsHelper.Update(connection, app);

            // The clone's value is nulled only after the update is sent, so the secret does not
            // stay in the app object the caller still holds.
            passCreds.value = null;
        }

        private bool IsPasswordExpired(PasswordCredential password)
        {
            var startDate = password.StartDate;
            var nowDateTime = DateTime.UtcNow;

            // True when the start is within the last slidingMonths months; future start dates are
            // kept too.
            return startDate >= nowDateTime.AddMonths(-this.slidingMonths);
        }
    }
}
