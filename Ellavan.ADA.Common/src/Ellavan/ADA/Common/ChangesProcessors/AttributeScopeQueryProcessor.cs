/*
 * Adds looked-up values to the object properties of created and modified changes, using
 * attribute-scoped directory queries. The processed-property settings for added and modified
 * objects are read for entries with the "@" prefix, each giving an object type, a scoping
 * attribute and a property to fetch. For each change whose type matches, the object is bound by
 * GUID and the property is read from the object that its scoping attribute refers to. Any
 * exception ends processing of the batch and is only traced.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Diagnostics;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory.ActiveDirectoryConnection;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common.ChangesProcessors
{
    public class AttributeScopeQueryProcessor : INativeChangeProcessor
    {
        public void ProcessChanges(IList<ADChangeElem> changes)
        {
            try
            {
                FillObjProps(changes);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception in ExtraPropsProcessor" + ex.ToString());
            }
        }

        public void FillObjProps(IList<ADChangeElem> changes)
        {
            if (changes == null || changes.Count == 0)
            {
                return;
            }

            List<string[]> tmpModProps = ProcessPropsContainer.GetPropWithPrefix(Singleton<ProcessPropsContainer>.Instance.ProcessModifiedProps, "@");
            List<string[]> tmpNewProps = ProcessPropsContainer.GetPropWithPrefix(Singleton<ProcessPropsContainer>.Instance.ProcessAddedProps, "@");
            // With no rules for either kind, no directory query is made.
            if (tmpModProps.Count == 0 && tmpNewProps.Count == 0)
                return;

            foreach (ADChangeElem chElement in changes)
            {
                // Changes of other types are left untouched.
                switch (chElement.ctChangeType)
                {
                    case ChangeType.NewCreated:
                        FillObjProps(chElement, tmpNewProps);
                        break;
                    case ChangeType.Modified:
                        FillObjProps(chElement, tmpModProps);
                        break;
                }
            }
        }

        public void FillObjProps(ADChangeElem adce, List<string[]> props)
        {
            foreach (string[] recprop in props)
            {
                // The object type comparison ignores case, and each rule array must hold at least
                // three entries.
                if (String.Compare(adce.strObjectType, recprop[0], true) != 0)
                    continue;

                string lookedupValue = LookupAttrScopeQuery(adce.strObjectGuid, recprop[1], recprop[2]);

                if (lookedupValue == null)
                {
                    Trace.TraceInformation("Couldn't get " + recprop[2] + " for object path: " +
                        recprop[1] + ", Found: " + adce.strObjectPath_New + ", The attribute will be kept as is.");
                }
                else
                {
                    // The key joins the scoping attribute and the property with three underscores,
                    // so "manager" and "mail" give "manager___mail"; an existing value under that
                    // key is replaced.
                    adce.htObjProps[recprop[1] + "___" + recprop[2]] = lookedupValue;
                }
            }
        }

        private string LookupAttrScopeQuery(string adobjGUID, string attrScopeSidPath, string propertyName)
        {
            string lookedUpValue = null;
            string objGUIDPath = "LDAP://<GUID=" + adobjGUID + ">";
            using (DirectoryEntry objGUIDPathDE = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(objGUIDPath))
            {
                DirectorySearcher dirSearcher = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(objGUIDPathDE);
                dirSearcher.PropertiesToLoad.Add(propertyName);
                // Attribute-scoped queries need base scope on the bound object. FindOne keeps only
                // the first referenced object, and only its first value is returned.
                dirSearcher.SearchScope = SearchScope.Base;
                dirSearcher.AttributeScopeQuery = attrScopeSidPath;

                SearchResult sr = dirSearcher.FindOne();

                if (sr != null)
                {
                    ResultPropertyCollection rpc = sr.Properties;
                    if (rpc.Contains(propertyName))
                    {
                        lookedUpValue = rpc[propertyName][0].ToString();
                    }
                }
            }
            // Null means either no result or no such property on it.
            return lookedUpValue;
        }
    }
}
