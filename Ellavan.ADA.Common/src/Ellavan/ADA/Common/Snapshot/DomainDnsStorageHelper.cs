/*
 * Reads the domainDNS object of a snapshot and turns it into an AuditDataModel.DomainDnsObject.
 * Both TryGetDomainDnsObject overloads first locate the domainDNS context. One looks it up in an
 * object-type storage keyed by class name; the other scans a sequence for objectClass "domainDNS".
 * GetDomainDnsObject then parses the password-age and lockout values and the SID, and uses
 * crossRef contexts to set the forest-root flag. Lookup failures are traced and reported as false
 * rather than thrown, and missing numeric values fall back to fixed defaults.
 */
using AuditDataModel = Ellavan.ADA.Common.AuditDataModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;

namespace Ellavan.ADA.Common.Snapshot
{
    public class DomainDnsStorageHelper
    {
        public static bool TryGetDomainDnsObject(IObjectPropertiesReadOnlyStorage<string> objectTypeStorage, out AuditDataModel.DomainDnsObject domainDns)
        {
            IObjectPropertiesContext domainDnsCtx;
            if (!TryGetDomainDnsContext(objectTypeStorage, out domainDnsCtx))
            {
                domainDns = null;
                return false;
            }

            IEnumerable<IObjectPropertiesContext> list;
            // A failed crossRef lookup does not stop the build: the object is still created with
            // an empty list, so the crossRef match cannot set IsForestRootDomain.
            if (!TryGetCrossRefs(objectTypeStorage, out list))
            {
                list = new List<IObjectPropertiesContext>();
            }

            domainDns = GetDomainDnsObject(domainDnsCtx, list);
            return true;
        }

        public static bool TryGetDomainDnsObject(IEnumerable<IObjectPropertiesContext> storageObjects, out AuditDataModel.DomainDnsObject domainDns)
        {
            IObjectPropertiesContext domainDnsCtx;
            if (!TryGetDomainDnsContext(storageObjects, out domainDnsCtx))
            {
                domainDns = null;
                return false;
            }

            // This overload passes no crossRef contexts, so the forest-root check in
            // GetDomainDnsObject finds no match.
            domainDns = GetDomainDnsObject(domainDnsCtx, new List<IObjectPropertiesContext>());
            return true;
        }

        public static AuditDataModel.DomainDnsObject GetDomainDnsObject(IObjectPropertiesContext domainDnsCtx, IEnumerable<IObjectPropertiesContext> crossRefs)
        {
            long maxPwdAge;
            AuditDataModel.DomainDnsObject domainDns;
            // A missing or non-numeric maxPwdAge is traced as a warning and replaced by the fixed
            // negative tick value named in the message; lockoutDuration below is handled the same
            // way, and construction continues in both cases.
            if (!TryGetMaxPwdAge(domainDnsCtx, out maxPwdAge))
            {
                Trace.TraceWarning(TracePrefixes.DB_MODEL_ERROR_PREFIX + " Failed to parse MaxPwdAge parameter from Domain DNS object. The software will use the default value: {0} tics.", -36288000000000L);
                maxPwdAge = -36288000000000L;
            }

            long lockoutDuration;

            if (!TryGetLockoutDuration(domainDnsCtx, out lockoutDuration))
            {
                Trace.TraceWarning(TracePrefixes.DB_MODEL_ERROR_PREFIX + " Failed to parse LockoutDuration parameter from Domain DNS object. The software will use the default value: {0} tics.", -18000000000L);
                lockoutDuration = -18000000000L;
            }

            domainDns = new AuditDataModel.DomainDnsObject
            {
                MaxPwdAgeRaw = maxPwdAge,
                LockoutDurationRaw = lockoutDuration
            };

            SecurityIdentifier securityIdentifier;
            string spaceName, nameForest;
            // objectSid is stored as a string, and SidHelper.GetSnapshotSidBytes turns it into the
            // byte form that is read from offset 0. Without it, Sid is left unset and only a
            // warning is traced.
            if (domainDnsCtx.TryGetPropertyValue("objectSid", out nameForest))
            {
                securityIdentifier = new SecurityIdentifier(SidHelper.GetSnapshotSidBytes(nameForest), 0);
                domainDns.Sid = securityIdentifier;
            }
            else
                Trace.TraceWarning(TracePrefixes.DB_MODEL_ERROR_PREFIX + " Failed to create domain instance because objectSID isn't present for Domain DNS object.");

            string nCName;
            // The forest-root flag is set only when some crossRef has an nCName equal to this
            // object's nCName, compared ignoring case. The flag then depends on the domainDNS
            // subRefs value alone: missing or empty gives true, any other value gives false.
            // Several matching crossRefs therefore all assign the same result, and with no match
            // the flag is not assigned.
            if (domainDnsCtx.TryGetPropertyValue("nCName", out nCName))
            {
                foreach (var objectPropertiesContext in crossRefs)
                {
                    if (objectPropertiesContext.TryGetPropertyValue("nCName", out spaceName) && spaceName != null && string.Equals(spaceName, nCName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        string parentCName;
                        if (domainDnsCtx.TryGetPropertyValue("subRefs", out parentCName))
                            domainDns.IsForestRootDomain = string.IsNullOrEmpty(parentCName);
                        else
                            domainDns.IsForestRootDomain = true;
                    }
                }
            }

            Trace.TraceInformation(TracePrefixes.DB_MODEL_ERROR_PREFIX + "Failed to set IsForestRootDomain parameter from Domain DNS object because nCName isn't present for Domain DNS object: " + domainDns.ToString());

            return domainDns;
        }

        public static bool TryGetDomainDnsContext(IObjectPropertiesReadOnlyStorage<string> objectTypeStorage, out IObjectPropertiesContext domainDns)
        {
            try
            {
                // ToList forces the query inside the try, so errors raised while enumerating are
                // caught here. Only the first domainDNS entry is used and any further ones are
                // ignored.
                var list = objectTypeStorage.GetObjectProperties("domainDNS").ToList<IObjectPropertiesContext>();
                if (list.Count == 0)
                {
                    Trace.TraceError(TracePrefixes.DB_MODEL_ERROR_PREFIX + " Failed to get Domain DNS object from database.");
                    domainDns = null;
                    return false;
                }

                domainDns = list[0];
                return true;
            }
            catch (System.Exception ex)
            {
                Trace.TraceError(TracePrefixes.DB_MODEL_ERROR_PREFIX + " Failed to get Domain DNS context from file. Error: {0}", ex.ToString());
                domainDns = null;
                return false;
            }
        }

        private static bool TryGetCrossRefs(IObjectPropertiesReadOnlyStorage<string> storage, out IEnumerable<IObjectPropertiesContext> objectsInfo)
        {
            try
            {
                // This list is also built inside the try, and on failure the out value is an empty
                // list, not null.
                var crossRefList = storage.GetObjectProperties("crossRef").ToList<IObjectPropertiesContext>();
                Trace.TraceInformation(TracePrefixes.DB_MODEL_ERROR_PREFIX + " Collected {0} cross ref entries.", crossRefList.Count);
                objectsInfo = crossRefList;
                return true;
            }
            catch (System.Exception ex)
            {
                Trace.TraceError(TracePrefixes.DB_MODEL_ERROR_PREFIX + " Failed to get cross ref context from file. Error: {0}", ex);
                objectsInfo = new List<IObjectPropertiesContext>();
                return false;
            }
        }
        public static bool TryGetDomainDnsContext(IEnumerable<IObjectPropertiesContext> storageObjects, out IObjectPropertiesContext domainDns)
        {
            try
            {
                foreach (var objectPropertiesContext in storageObjects)
                {
                    IObjectPropertiesContext domainDnsContext = objectPropertiesContext;
                    string objectClass;
                    if (!domainDnsContext.TryGetPropertyValue("objectClass", out objectClass)) continue;
                    // Uses an ordinal, case-sensitive comparison. The first context whose
                    // objectClass is exactly "domainDNS" wins, and contexts without an objectClass
                    // are skipped.
                    if (string.Equals(objectClass, "domainDNS"))
                    {
                        domainDns = domainDnsContext;
                        return true;
                    }
                }
                Trace.TraceError(TracePrefixes.DB_MODEL_ERROR_PREFIX + " Failed to get Domain DNS context.");
                domainDns = null;
                return false;
            }
            catch (System.Exception ex)
            {
                Trace.TraceError(TracePrefixes.DB_MODEL_ERROR_PREFIX + " Failed to get Domain DNS context. Error: {0}", ex.ToString());
                domainDns = null;
                return false;
            }
        }

        public static bool TryGetMaxPwdAge(IObjectPropertiesContext domainDns, out long maxPwdAgeTicks)
        {
            return TryParseLongProperty(domainDns, "maxPwdAge", out maxPwdAgeTicks);
        }

        public static bool TryGetLockoutDuration(IObjectPropertiesContext domainDns, out long lockoutDuration)
        {
            return TryParseLongProperty(domainDns, "lockoutDuration", out lockoutDuration);
        }

        /// <summary>
        /// Shared by the maxPwdAge and lockoutDuration readers. A missing property, or text that
        /// long.TryParse rejects, yields 0 and false. For example, "-600" gives -600 and true,
        /// while "abc" gives 0 and false.
        /// </summary>
        private static bool TryParseLongProperty(IObjectPropertiesReadContext domainDns, string propertyName, out long maxPwdAgeTicks)
        {
            string s;
            if (!domainDns.TryGetPropertyValue(propertyName, out s))
            {
                maxPwdAgeTicks = 0L;
                return false;
            }
            long result;
            if (!long.TryParse(s, out result))
            {
                maxPwdAgeTicks = 0L;
                return false;
            }
            maxPwdAgeTicks = result;
            return true;
        }
    }
}
