// Part of the product's EllaVanLib assembly, missing from the tree: its wizard framework, only what the
// change-reporter providers call. A WizardSheet is the wizard's window; each WizardPage is a control
// it shows in turn, with a headline, and asks OnNext before moving on.
using System.Collections.Generic;
using System.Windows.Forms;

namespace EllaVanLib.WizardFramework
{
    public class WizardSheet : Form
    {
        private readonly Panel pagePanel = new Panel { Dock = DockStyle.Fill };
        private readonly Label headlineLabel = new Label { Dock = DockStyle.Top, Height = 32 };
        private readonly Button nextButton = new Button { Text = "Next >", Dock = DockStyle.Bottom };
        private int current = -1;

        public WizardSheet()
        {
            Width = 540;
            Height = 460;
            Controls.Add(pagePanel);
            Controls.Add(headlineLabel);
            Controls.Add(nextButton);
            nextButton.Click += delegate { Next(); };
        }

        public List<WizardPage> Pages { get; } = new List<WizardPage>();

        /// <summary>The page shown now (156's name for CurrentPage).</summary>
        public WizardPage ActivePage
        {
            get { return CurrentPage; }
        }

        /// <summary>Whether the pages' headline banner is shown (156).</summary>
        public bool HeaderBanner
        {
            get { return headlineLabel.Visible; }
            set { headlineLabel.Visible = value; }
        }

        public WizardPage CurrentPage
        {
            get { return current >= 0 && current < Pages.Count ? Pages[current] : null; }
        }

        /// <summary>Shows the first page.</summary>
        public void Start()
        {
            current = -1;
            ShowPage(0);
        }

        /// <summary>The wizard's title (089).</summary>
        public string Title
        {
            get { return Text; }
            set { Text = value; }
        }

        public void AddPage(WizardPage page)
        {
            Pages.Add(page);
        }

        /// <summary>Shows the first page in a dialog over owner (null: none); OK when the last page was finished (089).</summary>
        public DialogResult Start(IWin32Window owner)
        {
            Start();
            return ShowDialog(owner);
        }

        /// <summary>Gives a navigation button the focus (089); this sheet has Next only.</summary>
        public void FocusButton(NavButtonType button)
        {
            if (button == NavButtonType.Next || button == NavButtonType.Finish)
                nextButton.Focus();
        }

        /// <summary>Moves to the next page when the current one agrees; false when it did not move.</summary>
        public bool Next()
        {
            WizardPage page = CurrentPage;
            if (page != null && !page.OnNext())
                return false;
            if (current + 1 >= Pages.Count)
            {
                if (page != null && !page.OnFinish())
                    return false;
                DialogResult = DialogResult.OK;
                return true;
            }
            ShowPage(current + 1);
            return true;
        }

        private void ShowPage(int index)
        {
            pagePanel.Controls.Clear();
            if (index >= Pages.Count)
                return;
            current = index;
            pagePanel.Controls.Add(Pages[index]);
            headlineLabel.Text = Pages[index].Headline;
            Pages[index].OnActivated();
        }

        /// <summary>Enables or disables one of the wizard's navigation buttons (156 subscription wizard); this sheet has Next only.</summary>
        public void EnableButton(NavButtonType button, bool enable)
        {
            if (button == NavButtonType.Next || button == NavButtonType.Finish)
                nextButton.Enabled = enable;
        }
    }

    public class WizardPage : UserControl
    {
        public WizardPage()
        {
        }

        public WizardPage(WizardSheet wizard)
        {
            Wizard = wizard;
        }

        public WizardSheet Wizard { get; }

        public string Headline { get; set; }

        public virtual bool OnNext()
        {
            return true;
        }

        /// <summary>Called when the user goes back from the page; false keeps it (089).</summary>
        public virtual bool OnPrevious()
        {
            return true;
        }

        /// <summary>Called each time the page is shown (156).</summary>
        public virtual void OnActivated()
        {
        }

        /// <summary>Called when the last page is left with Finish; false keeps the wizard open (156).</summary>
        public virtual bool OnFinish()
        {
            return true;
        }
    }

    public enum NavButtonType
    {
        Back,
        Next,
        Finish,
        Cancel
    }
}
