/*
 * Writes every change element to the trace at information level. For each element it writes the
 * type, new path, change type and bIsExchangeAAL flag, then each subject's initiator and time,
 * then each detail's property name with its old and new values and its own subjects.
 * changes.changes must be an ArrayList of ADChangeElem and each arrDetails must hold
 * ADChangeDetails, otherwise the casts throw.
 */
using System.Collections;
using System.Diagnostics;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.Tracing
{
    public class ChangesTracer
    {
        public static void TraceADChanges ( ADChanges changes )
        {
            // The "[i]" and "[j]" in the messages are literal text; only the first line of each
            // element carries the real index.
            for (int i = 0; i < ((ArrayList)changes.changes).Count; i++)
            {
                ADChangeElem element = (ADChangeElem)((ArrayList)changes.changes)[i];

                Trace.TraceInformation("ChangesTracer.ADChanges.changes[{0}] ",i);
                Trace.TraceInformation("ChangesTracer.ADChanges.changes[i].strObjectType '{0}' ", element.strObjectType);
                Trace.TraceInformation("ChangesTracer.ADChanges.changes[i].strObjectPath_New '{0}' ", element.strObjectPath_New);
                Trace.TraceInformation("ChangesTracer.ADChanges.changes[i].ctChangeType '{0}' ", element.ctChangeType.ToString());
                Trace.TraceInformation("ChangesTracer.ADChanges.changes[i].bIsExchangeAAL {0} ", element.bIsExchangeAAL);

                // Element-level subjects are written before any detail lines for that element.
                foreach (Subject subject in element.Subjects )
                {
                    Trace.TraceInformation("ChangesTracer.ADChanges.changes[i].Subject[i].Initiator {0}", subject.Initiator);
                    Trace.TraceInformation("ChangesTracer.ADChanges.changes[i].Subject[i].ModificationTime {0}", subject.ModificationTime);
                }

                Trace.TraceInformation("ChangesTracer.ADChanges.changes[i].arrDetails {0}",element.strObjectType);

                // Details are indexed from zero in list order, and an element with an empty
                // arrDetails writes only the header line above.
                for (int j = 0; j < element.arrDetails.Count; j++)
                {
                    ADChangeDetails detail = (ADChangeDetails)element.arrDetails[j];

                    Trace.TraceInformation("ChangesTracer.ADChanges.changes[j].strPropName {0}", detail.strPropName);
                    Trace.TraceInformation("ChangesTracer.ADChanges.changes[j].strOldVal {0}", detail.strOldVal);
                    Trace.TraceInformation("ChangesTracer.ADChanges.changes[j].strNewVal {0}", detail.strNewVal);

                    foreach (Subject subject in detail.Subjects)
                    {
                        Trace.TraceInformation("ChangesTracer.ADChanges.changes[j].Subject[i].Initiator {0}", subject.Initiator);
                        Trace.TraceInformation("ChangesTracer.ADChanges.changes[j].Subject[i].ModificationTime {0}", subject.ModificationTime);
                    }
                }
            }
        }
    }
}
