/*
 * Picks a reachable domain controller for a domain, trying the cached validDC first, then the
 * controllers listed in the file, then a general locator search. The winner is stored as validDC
 * on the cached list so later calls test it first, and it is appended to the list file only when
 * it did not come from that list. Returns null and logs an error when every step fails.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.Common.DirectorySynchronization
{
    public class DirSyncDcListManager
    {
        public const string DomainControllersListName = "dclist.txt";

        /// <summary>
        /// userName and password default to null and are passed unchanged to every locator call.
        /// </summary>
        public static string GetValidDcName(string domainName, string strFileListName, string userName = null, System.Security.SecureString password = null)
        {
            System.Diagnostics.Trace.TraceInformation("DirSyncDcListContainer.GetValidDcName Started to Get valid dcList from file " + strFileListName);
            string validDC = null;
            bool bNeedUpdateDCList = true;

            DirSyncDcListContainer.DomainDCList domainDCList = DirSyncDcListContainer.GetDcList(domainName, strFileListName);

            if (domainDCList != null)
            {
                if ((domainDCList.validDC != null) && (domainDCList.validDC.Length > 0))
                {

                    // Test  gthe DC in list
                    validDC = Singleton<DomainControllerLocator>.Instance.FindDomainControllerName(domainName, new List<string>(new[] { domainDCList.validDC }), userName, password);
                    // If the single cached controller does not answer, validDC stays null and the
                    // broader searches below run.
                    if (validDC != null)
                    {
                        System.Diagnostics.Trace.TraceInformation("DirSyncDcListManager.GetValidDcName - Found VALID DC for DOMAIN - {0}(from file - {1}) - {2}", domainName, strFileListName, validDC);
                        return validDC;
                    }
                }
            }

            // Also reached after the cached controller failed, so the search covers that
            // controller again along with the rest of the list.
            if ((domainDCList != null) && (domainDCList.dcLists.Count > 0))
            {
                validDC = Singleton<DomainControllerLocator>.Instance.FindDomainController(domainName, domainDCList.dcLists, userName, password);
                // Found a new DC - we don't need to write it to file.
                if (validDC != null)
                    bNeedUpdateDCList = false;

            }

            if (validDC == null)
            {
                // Runs when no list was loaded, the list was empty or no listed controller
                // answered; a controller found here is later written to the file.
                validDC = Singleton<DomainControllerLocator>.Instance.FindDomainController(domainName, userName, password);
            }

            if ((domainDCList != null) && (validDC != null))
            {
                // Save to domain description
                domainDCList.validDC = validDC;
            }

            // Example: the file lists dc1 and dc2, neither answers, and the locator returns dc3;
            // dc3 becomes validDC and is appended to the file, while the cached dcLists still
            // holds only dc1 and dc2.
            if (bNeedUpdateDCList && validDC != null)
            {
                DirSyncDcListContainer.SaveDcList(domainName, new List<string>(new[] { validDC }), strFileListName);
            }

            if (validDC == null)
            {
                System.Diagnostics.Trace.TraceError("DirSyncDcListContainer.GetValidDcName Cannot Get valid dcName. from file "+ strFileListName);
            }
            return validDC;
        }
    }
}
