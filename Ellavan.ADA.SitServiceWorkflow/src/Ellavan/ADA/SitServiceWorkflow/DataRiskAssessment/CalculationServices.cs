/*
 * Checks calculation definitions before they are used and reports the first problem as a trace
 * error with a false result instead of throwing. The consistency check makes sure every
 * calculation has a unique name and that any total-calculation reference names a calculation in
 * the same set. The condition checks walk each calculation's condition tree, and its scope
 * condition when one is present. They accept composite, string, integer, date-age and
 * empty-primary-membership conditions and reject any other kind.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment
{
    public class CalculationServices
    {
        /// <summary>
        /// Returns false on the first calculation with a missing or repeated name, or on the first
        /// dangling TotalCalculationName reference.
        /// </summary>
        public static bool CheckCalculationsConsistency(IEnumerable<Calculation> calculations)
        {
            // Collects the names seen so far, so that a repeat is found in one pass and the second
            // pass can check references.
            HashSet<String> calcNames = new HashSet<string>();
            foreach (Calculation calc in calculations)
            {
                if (String.IsNullOrEmpty(calc.Name))
                {
                    Trace.TraceError("Calculation Name isn't set");
                    return false;
                }
                if (calcNames.Contains(calc.Name))
                {
                    Trace.TraceError("Calculation with name '" + calc.Name + "' is duplicated");
                    return false;
                }
                calcNames.Add(calc.Name);
            }

            // Dependencies are checked only after all names are collected, so a calculation may
            // refer to one listed later. The sequence is enumerated a second time here.
            foreach (Calculation calc in calculations)
            {
                // An empty TotalCalculationName means there is no dependency. For example, "Total"
                // passes only if some calculation is named "Total".
                if (!String.IsNullOrEmpty(calc.TotalCalculationName) && !calcNames.Contains(calc.TotalCalculationName))
                {
                    Trace.TraceError("Calculation Names dependency with Name '" + calc.TotalCalculationName + "' doesn't exist");
                    return false;
                }
            }

            return true;
        }


        public static bool CheckAndPrepareConditions(IEnumerable<Calculation> calculations)
        {
            foreach (Calculation calc in calculations)
            {
                if (!CheckAndPrepareCondition(calc))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// A main Condition is required. The scope condition is checked only when
        /// AttributeScopeQuery is set, but once it is set its Condition is required.
        /// </summary>
        public static bool CheckAndPrepareCondition(Calculation calc)
        {
            if (calc.Condition == null)
            {
                Trace.TraceError("Calculation '" + calc.Name + "' doesn't contain Condition");
                return false;
            }
            if (!CheckAndPrepareCondition(calc.Condition))
                return false;
            if (calc.AttributeScopeQuery != null)
            {
                if (calc.AttributeScopeQuery.Condition == null)
                {
                    Trace.TraceError("Calculation '" + calc.Name + "' doesn't contain Scope Condition");
                    return false;
                }
                if (!CheckAndPrepareCondition(calc.AttributeScopeQuery.Condition))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Dispatches on the runtime type. Composites recurse into their children, and the whole
        /// composite fails as soon as any child fails.
        /// </summary>
        public static bool CheckAndPrepareCondition(ICondition condition)
        {
            if (condition is CompositeCondition)
            {
                CompositeCondition compositeCondition = (CompositeCondition)condition;
                foreach (Condition cond in compositeCondition.ConditionsList)
                {
                    if (!CheckAndPrepareCondition(cond))
                        return false;
                }
                return true;
            }

            if (condition is PropertyCondition)
            {
                return CheckAndPrepPropertyCond((PropertyCondition)condition);
            }

            // This condition has no settings to check, so it is accepted as it is.
            if (condition is EmptyPrimaryMembershipCondition)
                return true;
            // Any other condition kind is rejected so that it is not evaluated later.
            Trace.TraceError(String.Format("Condition '{0}' is not supported", condition));
            return false;
        }

        /// <summary>
        /// A property name is required before the type-specific check.
        /// </summary>
        public static bool CheckAndPrepPropertyCond(PropertyCondition propCondition)
        {
            if (String.IsNullOrEmpty(propCondition.PropertyName))
            {
                Trace.TraceInformation("Property Condition PropertyName isn't set");
                return false;
            }

            if (propCondition is StringPropertyCondition)
                return CheckAndPrepStrCond((StringPropertyCondition)propCondition);

            // Integer and date-age conditions need no further check once the property name is set.
            if (propCondition is IntPropertyCondition || propCondition is DateAgePropertyCondition)
                return true;
            Trace.TraceError(String.Format("Condition '{0}' is not supported", propCondition));
            return false;
        }

        public static bool CheckAndPrepStrCond(StringPropertyCondition condition)
        {
            // A value is required for every operator except Empty. For example, Empty with a blank
            // value passes, while any other operator with a blank value fails.
            if (condition.StringOperator != StringOperator.Empty && String.IsNullOrEmpty(condition.PropertyValue))
            {
                Trace.TraceInformation("Property Value of Property Condition '" + condition.PropertyName + "' is empty");
                return false;
            }

            return true;
        }
    }
}
