using System.Windows;
using ELREVEX.Model;
using ELREVEX.Views.Events;
using Prism.Events;
using ELREVEX.Infrastructure.Commands;

namespace ELREVEX.Views.Setup.SetupWizard
{
	public class NavigationController
	{
		public ISetupPresentationModel Model { get; }
		public IEventAggregator EventAggregator { get; }
		public IMag Mag { get; }
		public ISetupView SetupView { get; set; }

		/// <summary>
		/// Subscribes to wizard events at construction, so the controller reacts to page, structure
		/// and source changes from then on.
		/// </summary>
		public NavigationController(ISetupPresentationModel model, 
									IEventAggregator eventAggregator,
									IMag mag)
		{
			Model = model;
			EventAggregator = eventAggregator;
			Mag = mag;
			// Captured once; if the model's view is later replaced, SetupView must be reassigned.
			SetupView = model.View;

			SubscribeToEvents();
		}

		private void SubscribeToEvents()
		{
			EventAggregator.GetEvent<NewMagStructureSelected>()
				.Subscribe(OnNewMagStructureSelected);
			EventAggregator.GetEvent<SetupAnchorSelectionChangedEvent>()
				.Subscribe(OnSetupAnchorSelectionChanged);
			EventAggregator.GetEvent<SurveySourceChangedEvent>()
				.Subscribe(OnSurveySourceChangedEvent);
		}

		private void OnNewMagStructureSelected(NewMagStructureSelectedArgs obj)
		{
			UpdateView();
		}

		private void OnSurveySourceChangedEvent(SurveySourceChangedEventArgs args)
		{
			UpdateView();
		}

		/// <summary>
		/// Leaving the Sync page with a new survey source tries to create the survey before
		/// navigation settles. The Sync tab is the fourth, index 3, which is SetupAnchor.VectorMag.
		/// </summary>
		private void OnSetupAnchorSelectionChanged(SetupAnchorSelectionChangedEventArgs args)
		{
			if (args.Previous == SetupAnchor.VectorMag && Model.View.SurveySource is SurveySource.New)
			{
				// If we are leaving the Sync page with a new survey source,
				// attempt to create a survey; on failure go back to the Survey page.
				if (!Model.CreateSurvey())
				{
					ViewCommands.GotoSetupWizardPage.Execute(SetupAnchor.Survey);
					UpdateView();
				}
			}
			else
			{
				UpdateView();
			}
		}

		public void UpdateView()
		{
			// Pulls the latest view input into the model before the navigation state is worked out
			// from it.
			SetupView.UpdateModelFromView();
			// Next is allowed when a survey is loaded or a new one is being set up.
			bool nextNavEnabled = Model.Survey.IsLoaded || Model.View.SurveySource is SurveySource.New;
			// If this is an AUV, disable navigation and disconnect the devices
			if (Model.HasAuv)
			{
				nextNavEnabled = false;
				ProxyCommands.DisconnectAll.Execute(null);
				VectorMagCommands.DisconnectCommand.Execute(null);
				GPSCommands.DisconnectCommand.Execute(null);
			}
			SetupView.UpdateNavState(nextNavEnabled);
		}
	}
	
}
