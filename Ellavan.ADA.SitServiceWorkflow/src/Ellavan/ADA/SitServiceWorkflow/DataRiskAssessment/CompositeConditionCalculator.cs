/*
 * Evaluates a group of condition calculators against one object's properties and combines their
 * results with the configured And or Or operator. Evaluation stops at the first result that
 * decides the outcome. An unrecognised operator gives false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment
{
    public class CompositeConditionCalculator : IConditionCalculator
    {
        private readonly IEnumerable<IConditionCalculator> conditions;
        private readonly CompositeOperator conditionOperator;

        public CompositeConditionCalculator(IEnumerable<IConditionCalculator> calculators, CompositeOperator conditionOperator)
        {
            conditions = calculators;
            this.conditionOperator = conditionOperator;
        }

        /// <summary>
        /// With And, an empty group gives true. With Or, an empty group gives false.
        /// </summary>
        public Boolean GetResult(IObjectPropertiesReadContext confObject)
        {
            switch (conditionOperator)
            {
                case CompositeOperator.And:
                    // The first false result ends evaluation, so later calculators are not run.
                    foreach (IConditionCalculator calc in conditions)
                    {
                        if (!calc.GetResult(confObject))
                            return false;
                    }
                    return true;

                case CompositeOperator.Or:
                    // The first true result ends evaluation, so later calculators are not run.
                    foreach (IConditionCalculator calc in conditions)
                    {
                        if (calc.GetResult(confObject))
                            return true;
                    }
                    return false;
            }

            // Any operator other than And or Or is logged and treated as a non-match.
            Trace.TraceError(string.Format("Composite Operator '{0}' is not supported", conditionOperator));
            return false;
        }
    }
}
