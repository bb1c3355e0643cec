/*
 * Pairs a component execution result with the scope settings it belongs to. Both values are fixed
 * by the constructor and exposed read-only. Because the class is marked Serializable, both field
 * types must also be serializable for binary serialization to succeed.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using System;

namespace Ellavan.Auditing.Workflow
{
    [Serializable]
    public class ScopeItemWorkflowExecutionResult
    {
        /// <summary>
        /// This field holds the execution result.
        /// </summary>
        private WorkflowComponentExecutionResult editionResult;
        private ScopeCommonSettings scopeitem;

        public ScopeItemWorkflowExecutionResult(WorkflowComponentExecutionResult executionResult, ScopeCommonSettings scopeItem)
        {
            setExecutionResult(executionResult);
            setScopeItem(scopeItem);
        }

        public WorkflowComponentExecutionResult ExecutionResult
        {
            get { return this.editionResult; }
        }

        void setExecutionResult(WorkflowComponentExecutionResult executionResult)
        {
            this.editionResult = executionResult;
        }

        public ScopeCommonSettings ScopeItem
        {
            get { return this.scopeitem; }
        }

        void setScopeItem(ScopeCommonSettings scopeItem)
        {
            this.scopeitem = scopeItem;
        }
    }
}
