using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.SQLChangeReporterProvider.Forms;
using SQLCRLib;
using SQLCRLib.ServerSessions.Version1;
using sessioninterfaces;
using System;
using System.Drawing;
using System.Windows.Forms;
using TreeNode = System.Windows.Forms.TreeNode;

namespace EllaVan.SQLChangeReporterProvider.Forms
{
    public partial class AdvancedDialog : Form
    {
        SQLCRLib.ServerSessions.Version1.AdvancedConfig _Config;

        /// <summary>
        /// Edits the passed config in place; changes are written only when Apply is clicked.
        /// </summary>
        public AdvancedDialog(SQLCRLib.ServerSessions.Version1.AdvancedConfig config)
        {
            InitializeComponent();
            Icon = Resources.GetIcon();
            _Config = config;
            InitFiltring();
        }

        void InitFiltring()
        {
            // Setting Checked raises CheckedChanged, which enables the attach box to match, since
            // it starts disabled.
            radioButtonHTML.Checked = _Config.ReportResultType == ReportResultType.HTML;
            checkBoxAttach.Checked = _Config.IsArchiveAttach;
        }

        /// <summary>
        /// The designer wires this handler to the Apply button; Close has no handler and leaves the
        /// config unchanged.
        /// </summary>
        void button1_Click(object sender, EventArgs e)
        {

            FillFilter();
            Close();
        }

        void FillFilter()
        {
            _Config.ReportResultType = radioButtonHTML.Checked ? ReportResultType.HTML : ReportResultType.CVSArchived;
            // Attach is stored as false unless HTML is chosen, because the box is enabled only
            // then.
            _Config.IsArchiveAttach = checkBoxAttach.Enabled ? checkBoxAttach.Checked : false;
        }

        void radioButtonHTML_CheckedChanged(object sender, EventArgs e)
        {
            checkBoxAttach.Enabled = radioButtonHTML.Checked;
        }

    }

}
