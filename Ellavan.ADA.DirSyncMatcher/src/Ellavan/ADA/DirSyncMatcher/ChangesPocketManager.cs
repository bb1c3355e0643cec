/*
 * Splits out "problematic" AD changes, meaning those made by accounts the injected comparer
 * matches, into a separate ADChanges collection. Created and deleted changes are taken whole,
 * after the optional object filter. Modified changes are split per detail, after the optional
 * attribute filter, into a copy that holds only the matching details. When removeChanges is true,
 * taken items are also removed from the input list, which is changed in place. Other change types
 * are left untouched.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.DirSyncMatcher.ChangesServices;
using Ellavan.Common.Services;
using Ellavan.ADA.AuditDataModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.ADA.DirSyncMatcher
{
    public class ChangesPocketManager
    {
        private readonly IChangeAccountsComparer m_problematicAccountsComparer;

        public ChangesPocketManager(IChangeAccountsComparer problematicAccountsComparer)
        {
            m_problematicAccountsComparer = problematicAccountsComparer;
        }

        /// <summary>
        /// A null objectFilter or attributeFilter accepts everything. Example: a Modified change
        /// with details d0, d1 and d2, where d0 and d2 match. The copy gets [d2, d0] in that
        /// reverse order. With removeChanges set, only d1 remains on the original.
        /// </summary>
        public ADChanges GetProblematicChanges(IList<ADChangeElem> changes, IFilter<ADChangeElem> objectFilter, IFilter<ADChangeDetails> attributeFilter, bool removeChanges)
        {
            ADChangeElem currentChange;
            int i;
            ADChangeElem problematics;
            ChangeType ct;
            ADChangeDetails ad;
            int j;

            ADChanges problematicChanges = new ADChanges();
            try
            {
                // The loop runs backwards so RemoveAt(i) does not shift elements that have not
                // been visited yet.
                for (i = changes.Count - 1; i >= 0; i--)
                {
                    currentChange = changes[i];
                    ct = currentChange.ctChangeType;
                    switch (ct)
                    {
                        case ChangeType.Created:
                        case ChangeType.Del:

                            // For whole-object changes the account check uses the change-level
                            // hWhoChanged table.
                            if ((objectFilter == null || objectFilter.Filter(currentChange)) && m_problematicAccountsComparer.CompareConditions(currentChange.hWhoChanged))
                            {
                                problematicChanges.changes.Add(currentChange);
                                if (removeChanges)
                                {
                                    changes.RemoveAt(i);
                                }
                                TraceHelper.TraceVerbose("Pocketed change ({0}) of object: {1} {2}", currentChange.ctChangeType.ToString(), currentChange.strObjectPath_New, currentChange.strObjectGuid);
                            }

                            break;

                        case ChangeType.Modified:

                            // A copy of the change with its details cleared, which collects only
                            // the pocketed details.
                            problematics = new ADChangeElem(currentChange);
                            problematics.arrDetails.Clear();
                            // The loop runs backwards for the same reason as the outer loop, since
                            // details may be removed by index.
                            for (j = currentChange.arrDetails.Count - 1; j >= 0; j--)
                            {
                                ad = (ADChangeDetails)currentChange.arrDetails[j];
                                if ((attributeFilter == null || attributeFilter.Filter(ad))
                                    && m_problematicAccountsComparer.CompareConditions(ad.hWhoChanged))
                                {
                                    // The flag is set on the detail object itself, so the original
                                    // change sees it too when removeChanges is false.
                                    ad.bRepeat = true;
                                    problematics.arrDetails.Add(ad);

                                    if (removeChanges)
                                    {
                                        currentChange.arrDetails.RemoveAt(j);
                                    }
                                    TraceHelper.TraceVerbose("Pocketed change ({0}) of object: {1} {2}", currentChange.ctChangeType.ToString(), currentChange.strObjectPath_New, currentChange.strObjectGuid);
                                    TraceHelper.TraceVerbose("Pocketed change detail full info: Property {0}: {1} --> {2}", ad.strPropName_Full, ad.strOldVal_Full, ad.strNewValOrigin);
                                    TraceHelper.TraceVerbose("Pocketed change detail: {0} --> {1}", ad.strOldVal, ad.strNewVal);
                                }
                            }
                            // The copy is added only if at least one detail matched, which avoids
                            // empty Modified entries.
                            if (problematics.arrDetails.Count > 0)
                            {
                                problematicChanges.changes.Add(problematics);
                            }

                            // This runs whether or not removeChanges is set. When it is false,
                            // only a Modified change that had no details to begin with is dropped
                            // here.
                            if (currentChange.arrDetails.Count == 0)
                            {
                                changes.RemoveAt(i);
                            }

                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                Trace.TraceWarning("Error occurred at sending problematic events:{0}", exception.ToString());
                return new ADChanges();
            }

            return problematicChanges;
        }
    }
}
