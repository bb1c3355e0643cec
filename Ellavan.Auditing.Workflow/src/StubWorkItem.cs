/*
 * Work item whose Process does nothing and whose name is fixed at construction. A null or empty
 * name is replaced by a new GUID formatted as 32 hex digits without hyphens.
 */
using System;

namespace Ellavan.Auditing.Workflow
{
    public class StubWorkItem : IWorkItem
    {
        private string _name;

        public StubWorkItem(string name = null)
        {
            SetName(name);
            if (string.IsNullOrEmpty(Name))
            {
                var id = Guid.NewGuid();
                SetName(id.ToString("N"));
            }
        }

        #region IWorkItem Members

        public string Name => _name;

        public void Process()
        {
        }

        #endregion IWorkItem Members

        private void SetName(string name)
        {
            _name = name;
        }
    }
}
