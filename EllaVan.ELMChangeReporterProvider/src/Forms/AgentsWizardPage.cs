/*
 * Wizard page that turns agent-based event log collection on or off. When the page loads, it reads
 * the proxy's provider configuration into its own ELMConfigurator and sets the checkbox from
 * UseAgents. Each checkbox change writes the flag back and replaces the proxy's configuration with
 * the saved result. Setting the checkbox during load raises CheckedChanged if the value differs,
 * which saves at once.
 */
using System.ComponentModel;
using System.Windows.Forms;
using ELMLib;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVanLib.WizardFramework;
using sessioninterfaces;

namespace EllaVan.ELMChangeReporterProvider.Forms
{
    public class AgentsWizardPage : WizardPage
    {
        private IContainer components;
        private Label label1;
        private CheckBox chUseAgents;
        private readonly IChangeReporterProviderClientProxy proxy;
        /// <summary>
        /// Shared by the Load and CheckedChanged handlers, so a change saves the configuration most
        /// recently loaded from the proxy.
        /// </summary>
        private readonly ELMConfigurator ELMConfigurator = new ELMConfigurator();

        public AgentsWizardPage(WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy, ChangeReporterProvider changeReporterProvider) : base(wizard)
        {
            proxy = clientProxy;
            InitializeComponent();

            Headline = Localization.ELMAgentsModeNewProviderDialogPageHeadline;
        }

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AgentsWizardPage));
            this.label1 = new System.Windows.Forms.Label();
            this.chUseAgents = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            //
            // label1
            //
            this.label1.Location = new System.Drawing.Point(21, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(454, 142);
            this.label1.TabIndex = 0;
            this.label1.Text = resources.GetString("label1.Text");
            //
            // chUseAgents
            //
            this.chUseAgents.AutoSize = true;
            this.chUseAgents.Location = new System.Drawing.Point(24, 164);
            this.chUseAgents.Name = "chUseAgents";
            this.chUseAgents.Size = new System.Drawing.Size(272, 17);
            this.chUseAgents.TabIndex = 1;
            this.chUseAgents.Text = "Use agents for event log data collecting";
            this.chUseAgents.UseVisualStyleBackColor = true;
            this.chUseAgents.CheckedChanged += (_o, _e) =>
            {
                ELMConfigurator.Configuration.UseAgents = chUseAgents.Checked;
                proxy.ProviderConfiguration = ELMConfigurator.Save();
            };
            //
            // AgentsWizardPage
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chUseAgents);
            this.Controls.Add(this.label1);
            this.Name = "AgentsWizardPage";
            this.Size = new System.Drawing.Size(500, 329);

            Load += (_o, _e) =>
            {
                ELMConfigurator.Load(proxy.ProviderConfiguration);
                chUseAgents.Checked = ELMConfigurator.Configuration.UseAgents;
            };
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
