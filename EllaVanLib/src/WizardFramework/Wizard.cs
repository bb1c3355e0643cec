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

        /// <summary>Moves to the next page when the current one agrees; false when it did not move.</summary>
        public bool Next()
        {
            WizardPage page = CurrentPage;
            if (page != null && !page.OnNext())
                return false;
            if (current + 1 >= Pages.Count)
            {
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
    }
}
