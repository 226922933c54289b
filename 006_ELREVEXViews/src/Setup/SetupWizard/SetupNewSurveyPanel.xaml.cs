/*
 * Edits a new survey through the setup presentation model: setting Model makes that model the data
 * context, while Survey reads and replaces the model's NewSurvey and rebinds the panel to it.
 * Choosing a mag preset copies it into the model, and the import button opens the mag/GPS import
 * view only when the model accepts the survey.
 */
using System.Windows.Controls;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.SensorSelector;

namespace ELREVEX.Views.Setup.SetupWizard
{
	/// <summary>
	/// Interaction logic for SetupNewSurveyPanel.xaml
	/// </summary>
	public partial class SetupNewSurveyPanel
	{
		SurveyVO _survey;
		private ISetupPresentationModel _model;

		public SetupNewSurveyPanel()
		{
			InitializeComponent();
		}

		public ISetupPresentationModel Model
		{
			get { return _model; }
			set
			{
				_model = value; 
				DataContext = _model;
			}
		}

		/// <summary>
		/// Model must be assigned before this property, Clear, UpdateModel or the import button are
		/// used, because each dereferences it.
		/// </summary>
		public SurveyVM Survey
		{
			get { return Model.NewSurvey; }
		    set
		    {
		        Model.NewSurvey = value;
		        DataContext = Model.NewSurvey;
            }
		}

		public void Clear()
		{
			Survey = new SurveyVM();
		}

		private void MagStructureEditor_OnPresetSelected(object sender, System.Windows.RoutedEventArgs e)
		{
			UpdateModel();
		}

		public void UpdateModel()
		{
			if (MagStructureEditor.Model.SelectedMagPreset != null)
			{
				Model.UpdateFromMagStructure(MagStructureEditor.Model.SelectedMagPreset);
			}
		}

		private void ImportButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
		{
			bool inputIsGood = Model.CreateSurvey();

			if (inputIsGood)
			{
				ViewCommands.ShowMagGpsImportView.Execute(null);
			}
		}
	}
}
