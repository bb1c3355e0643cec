// Stands in for Microsoft.ManagementConsole.View and FormView (MMC 3.0 SDK): a result-pane view of a
// scope node; a FormView shows a WinForms control. Called members only.
using System.Windows.Forms;

namespace Microsoft.ManagementConsole
{
    public class View
    {
        public ScopeNode ScopeNode { get; internal set; }

        protected virtual void OnInitialize(AsyncStatus status)
        {
        }

        protected virtual void OnShow()
        {
        }

        protected virtual void OnHide()
        {
        }

        protected virtual void OnShutdown(SyncStatus status)
        {
        }

        /// <summary>Asks the console to select a node; here it only records it (SelectedScopeNode).</summary>
        public void SelectScopeNode(ScopeNode scopeNode)
        {
            SelectedScopeNode = scopeNode;
        }

        public ScopeNode SelectedScopeNode { get; private set; }

        internal void Initialize(ScopeNode scopeNode)
        {
            ScopeNode = scopeNode;
            OnInitialize(new AsyncStatus());
        }

        internal void Show()
        {
            OnShow();
        }
    }

    public class FormView : View
    {
        public Control Control { get; internal set; }
    }

    public interface IFormViewControl
    {
        void Initialize(FormView view);
    }
}
