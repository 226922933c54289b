/*
 * Writes survey text edits back to the setup model in one batch when a text box loses focus.
 * TextBox_TextChanged marks the panel dirty. TextBox_LostFocus acts only if the panel is dirty: it
 * copies the model's current survey, overwrites the four text fields from the boxes, passes the
 * copy to UpdateSurvey and clears the flag.
 */
using System.Windows;
using System.Windows.Controls;
using ELREVEX.Infrastructure.VO;


namespace ELREVEX.Views.Setup
{
    /// <summary>
    /// Interaction logic for SetupSurveyPanel.xaml
    /// </summary>
    public partial class SetupSurveyPanel : UserControl
    {

        private bool TextChanged;


        public SetupSurveyPanel( )
        {
            this.InitializeComponent( );
        }



        public ISetupPresentationModel Model
        {
            get => ( ISetupPresentationModel )this.DataContext;
            set => this.DataContext = value;
        }








        private void TextBox_LostFocus( object sender, RoutedEventArgs e )
        {
            // Losing focus without any typing since the last save skips the copy and the
            // UpdateSurvey call.
            if ( !this.TextChanged ) return;
            SurveyVO svo     = this.Model.Survey.ToSurveyVO( );
            svo.SurveyName = this.SurveyNameTB.Text;
            svo.Surveyor   = this.SurveySurveyorTB.Text;
            svo.Location   = this.SurveyLocationTB.Text;
            svo.Notes      = this.SurveyNotesTB.Text;
            this.Model.UpdateSurvey( svo );
            this.TextChanged = false;
        }

        private void TextBox_TextChanged( object sender, TextChangedEventArgs e )
        {
            this.TextChanged = true;
        }
    }
}
