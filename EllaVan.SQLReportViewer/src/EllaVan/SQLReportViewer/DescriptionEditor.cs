using System;
using System.Windows.Forms;

namespace EllaVan.SQLReportViewer
{
  /// <summary>
  /// class to work with report description user console. 
  /// </summary>
  
  public partial class DescriptionEditor : Form
  {
    
    public DescriptionEditor()
    {
      InitializeComponent();
    }


    /// <summary>
    /// OK sets DialogResult itself because its button, unlike Cancel, has none set in the designer.
    /// </summary>
    private void OKB_Click(object sender, EventArgs e)
    {
      DialogResult = DialogResult.OK;
      Close();      
    }


    private void description_KeyDown(object sender, KeyEventArgs e)
    {
    }
  }  
}
