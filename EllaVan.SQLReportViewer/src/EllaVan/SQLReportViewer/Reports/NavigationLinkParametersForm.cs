/*
 * Edits two navigation link parameters of a NavigationLinkParametersConfiguration. On load, the
 * text box is filled from the Default of the parameter matched by IsFirstParameterName, and one of
 * three radio buttons is checked from the Default of the parameter matched by
 * IsSecondParameterName. When OK is clicked, the text box content and the checked radio's state
 * are written into the Value of the same two parameters. The Radios list maps each ApproveState to
 * its radio button and is shared by loading and saving.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using sessioninterfaces;

#endregion

namespace EllaVan.SQLReportViewer.Reports
  {
  public partial class NavigationLinkParametersForm: Form
    {
    public NavigationLinkParametersForm( )
      {
      InitializeComponent();
      // Reading is deferred to Load, so Configuration must be set before the form is shown; the
      // parameterless constructor leaves it null.
      Load += NavigationLinkParametersForm_Load;
      }

    public NavigationLinkParametersForm( NavigationLinkParametersConfiguration configuration )
      : this( )
      {
      Configuration = configuration;
      }

    private void NavigationLinkParametersForm_Load( object sender, EventArgs e )
      {
      try
        {
        ReadData();
        LoadData();
        }
      catch( Exception err )
        {
        // Any failure in reading, such as an unparsable or unmapped state, is shown to the user
        // instead of propagating.
        ErrorHandlerHelper.ErrorBox( LocalizedResources.LocalizedString02(), err, (Control)this );
        }
      }

    private void ReadData( )
      {
      var navigationLinkParameter = Configuration.NavigationLinkParameters.
        Find( q => NavigationLinkHelper.IsFirstParameterName( q ));

      if( navigationLinkParameter != null )
        {
        txbSqlReportValue.Text = SubstituteNewLines( navigationLinkParameter.Default );
        }
      }

    private void LoadData( )
      {
      var navigationLinkParameter = Configuration.NavigationLinkParameters.
        Find( q => NavigationLinkHelper.IsSecondParameterName( q ));

      if( navigationLinkParameter != null )
        {
        // Enum.Parse takes an enum member name or a numeric string, so "2" and a member name are
        // both accepted.
        var state = ( NavigationParameterNames.ApproveState )Enum.Parse( typeof( NavigationParameterNames.ApproveState ), navigationLinkParameter.Default );
        // Find on a list of structs returns a default pair rather than null when nothing matches,
        // so the match is checked first.
        if( !Radios.Exists( e => Compare( e, state )))
          throw new ArgumentException( "The required state wasn't found." );

        var pair = Radios.Find( e => Compare( e, state ));
        var radio = pair.Value;
        radio.Checked = true;
        }
      }

    private bool Compare( KeyValuePair<NavigationParameterNames.ApproveState, RadioButton> e, NavigationParameterNames.ApproveState state )
      {
      return e.Key == state;
      }

    private void btnOk_Click( object sender, EventArgs e )
      {
      SaveFile();
      }

    private void SaveFile()
      {
      SaveSqlReportValue();
      SaveDocusignState();
      }

    private void SaveSqlReportValue()
      {
      var navigationLinkParameter = Configuration.NavigationLinkParameters.
        Find( q => NavigationLinkHelper.IsFirstParameterName( q ));

      if( navigationLinkParameter != null )
        {
        navigationLinkParameter.Value = txbSqlReportValue.Text;
        }
      }

    private void SaveDocusignState()
      {
      var navigationLinkParameter = Configuration.NavigationLinkParameters.
        Find( q => NavigationLinkHelper.IsSecondParameterName( q ));

      if( navigationLinkParameter != null )
        {
        // Writes the enum's integer value rather than its name; LoadData can parse either form
        // back.
        navigationLinkParameter.Value = Convert.ToInt32( Radios.Find( e => e.Value.Checked ).Key ).ToString();
        }
      }

    #region privates

    private NavigationLinkParametersConfiguration Configuration { get; set; }

    private List<KeyValuePair<NavigationParameterNames.ApproveState, RadioButton>> _radio;
    private List<KeyValuePair<NavigationParameterNames.ApproveState, RadioButton>> Radios
      {
      get
        {
        if( _radio == null )
          {
            _radio = new List<KeyValuePair<NavigationParameterNames.ApproveState, RadioButton>>();
            // _rbGreen is checked by default in the designer, so one radio is always checked when
            // saving.
            _radio.Add( new KeyValuePair<NavigationParameterNames.ApproveState, RadioButton>( NavigationParameterNames.ApproveState.NotSet, _rbGreen ) );
            _radio.Add( new KeyValuePair<NavigationParameterNames.ApproveState, RadioButton>( NavigationParameterNames.ApproveState.Approved, _rbBlack ) );
            _radio.Add( new KeyValuePair<NavigationParameterNames.ApproveState, RadioButton>( NavigationParameterNames.ApproveState.Rejected, _rbRed ) );
          }
        return _radio;
        }
      }

    #endregion privates

    private string SubstituteNewLines( string input )
      {
      // Converts literal backslash-n sequences in the stored text into real line breaks for the
      // multiline text box.
      var result = input.
        Replace( @"\n", Environment.NewLine ).
        Replace( Environment.NewLine, Environment.NewLine );
      return result;
      }
    }
  }
