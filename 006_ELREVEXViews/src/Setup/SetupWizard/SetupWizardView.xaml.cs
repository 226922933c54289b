/*
 * A WPF setup wizard window lets the user choose whether a survey is new, the current one, or
 * loaded from a list, and then steps through tabs until the window can hide. Setting Model assigns
 * the DataContext and then builds the child views from the Unity container, so Model has to be set
 * before any panel is used. The radio button handlers write SurveySource. Its setter publishes
 * SurveySourceChangedEvent and syncs the radio buttons back. Tab changes and activation changes go
 * out through the event aggregator to listeners such as TestSamplingController. Closing the window
 * either exits the application or only hides the wizard, depending on whether the main window is
 * visible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events.Errors;
using Prism.Events;
using Prism.Regions;
using Unity;
using ELREVEX.DebugTools.SerialPortMonitor;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Properties;
using ELREVEX.Model;
using ELREVEX.Views.Dialogs.MagArrayConfigurator;
using ELREVEX.Views.Dialogs.SerialPortSelect;
using ELREVEX.Views.Error;
using ELREVEX.Views.Events;
using ELREVEX.Views.MagView;
using ELREVEX.Views.Setup;
using ELREVEX.Views.Setup.MagArrayConfigurator.MultiPortComposer;
using Boolean = System.Boolean;
using Utils = ELREVEX.Infrastructure.Utils;

namespace ELREVEX.Views.Setup.SetupWizard
{
    /// <summary>
    /// Interaction logic for SetupWizardView.xaml
    /// </summary>
    public partial class SetupWizardView : ISetupView
    {
        /// <summary>
        /// Holds default(SurveySource) until the first assignment, so a first assignment equal to
        /// that default publishes nothing.
        /// </summary>
        private SurveySource _surveySource;
        public SetupWizardView(IUnityContainer container, IEventAggregator eventAggregator, IRegionManager regionManager, IMag mag)
        {
            InitializeComponent();
            Container = container;
            EventAggregator = eventAggregator;
            RegionManager = regionManager;
            Mag = mag;

            // Loaded initialises the radio buttons. Activated, Deactivated and minimising each
            // publish SetupViewActivationChangedEvent.
            Loaded += SetupWizardView_Loaded;
            Closing += SetupWizardView_Closing;
            Deactivated += SetupWizardView_Deactivated;
            Activated += SetupWizardView_Activated;
            StateChanged += SetupWizardView_StateChanged;
        }
        public IUnityContainer Container { get; set; }

        public IEventAggregator EventAggregator { get; }
        private IRegionManager RegionManager { get; set; }

        public IMag Mag { get; }

        // ReSharper disable once UnusedMember.Global
        public ISetupPresentationModel Model
        {
            get => (ISetupPresentationModel)DataContext;
            set
            {
                // Assigning the same instance again is ignored, because InjectViews adds new
                // children to the placeholder panels every time it runs.
                if (!ReferenceEquals(DataContext, value))
                {
                    DataContext = value;
                    InjectViews();
                }
            }
        }

        // ReSharper disable once UnusedMember.Global
        public SurveySource SurveySource
        {
            get => _surveySource;
            set
            {
                // An unchanged value returns early, so the radio handlers can assign freely
                // without republishing the event or touching the buttons again.
                if (_surveySource == value)
                    return;

                var previous = _surveySource;
                _surveySource = value;

                // The event carries both the old and the new value and is sent before the radio
                // buttons are updated.
                EventAggregator.GetEvent<SurveySourceChangedEvent>()
                               .Publish(new SurveySourceChangedEventArgs(this, previous, _surveySource));
                SetRadioButtonsFromSurveySource(_surveySource);
            }
        }

        private void SetRadioButtonsFromSurveySource(SurveySource src)
        {
            switch (src)
            {
                case SurveySource.New: StartNewRadioButton.IsChecked = true; break;
                case SurveySource.Current: CurrentSurveyRadioButton.IsChecked = true; break;
                case SurveySource.Load: LoadRadioButton.IsChecked = true; break;
                // Any other value leaves the radio buttons as they are.
                default: return;
            }
        }

        private SurveySource GetSurveySourceFromRadioButtons()
        {
            if (StartNewRadioButton.IsChecked == true)
                return SurveySource.New;

            if (CurrentSurveyRadioButton.IsChecked == true)
                return SurveySource.Current;

            // With no button checked, the result falls back to New.
            return LoadRadioButton.IsChecked == true ? SurveySource.Load : SurveySource.New;
        }

        public void ShowView()
        {
            // Bring to front.
            Show();

            // Restore if minimized.
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;

            // Activate.
            Activate();
        }

        /// <summary>
        ///     This will only allow the window to be hidden if we have a survey to show.
        /// </summary>
        public void HideView()
        {
            // The wizard refuses to hide without a loaded survey, because nothing else would be
            // shown in its place.
            if (Model.Survey.IsLoaded)
            {
                // The wait cursor stays on while the main window is shown and is reset only after
                // Hide.
                Cursor = Cursors.Wait;
                
                // The user setting decides whether the terminal opens together with the main
                // window.
                if (UserSettings.Default.StartWithMainAndTerminal)
                {
                    ViewCommands.ShowMainAndTerminalCommand.Execute(null);
                }
                else
                {
                    ViewCommands.ShowMainWindowCommand.Execute(null);
                }
                
                Hide();
                Cursor = Cursors.Arrow;
            }
            else
                User.Tell("You must select a survey first.", MessageTypes.Warning, false);
        }

        public void GPSDataPulse() => GpsControlPanel.GPSDataPulse();

        public void OnSurveyLoaded() => InitSurveyRadioButtons();

        /// <summary>
        /// SetupAnchor values serve directly as tab indices, so the enum order must match the tab
        /// order. MainTabControl_SelectionChanged relies on the same mapping in reverse.
        /// </summary>
        public void GotoAnchor(SetupAnchor anchor) => MainTabControl.SelectedIndex = (int)anchor;

        private void SetupWizardView_Closing(object sender, CancelEventArgs e)
        {
            // With no main window, the close goes ahead without a prompt.
            if (Application.Current.MainWindow == null) return;

            // A hidden main window means the wizard is the only visible window, so closing it asks
            // to exit the application.
            if (!Application.Current.MainWindow.IsVisible)
            {
                if (MessageBox.Show("Are you sure you want to exit BOB?", "Exiting Application",
                        MessageBoxButton.OKCancel)
                    == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }

                e.Cancel = false;
                // Settings are saved before the explicit shutdown. Choosing Cancel skips both.
                Utils.SaveAppSettings();

                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                Application.Current.Shutdown();
            }
            else
            {
                // While the main window is visible, the wizard is never closed. It is kept alive
                // so ShowView can bring it back.
                e.Cancel = true;

                if (Model.Survey.IsLoaded)
                    HideView();
                else
                    User.Tell("Please select a survey.", MessageTypes.Warning, false);
            }
        }

        private void SetupWizardView_Loaded(object sender, RoutedEventArgs e) => InitSurveyRadioButtons();

        /// <summary>
        /// Called only from the Model setter, so Model is non-null here. Each child presentation
        /// model is resolved from the container and its view is added to a named placeholder panel.
        /// </summary>
        private void InjectViews()
        {
            setupNewSurveyPanel.Model = Model;
            var errorMonitor = Container.Resolve<IErrorMonitorPresentationModel>();
            var errorView = Container.Resolve<IErrorNotificationView>();
            errorView.Model = errorMonitor;
            SetupNotificationLayer.Children.Add((UIElement)errorView);

            // The mag, the GPS and the repeater each get their own selector through
            // GetPortSelector.
            ISerialPortSelectorPresentationModel selector = GetPortSelector(Model.Mag.Connection);
            MagPortSelectLayer.Children.Add((UIElement)selector.View);

            var multiPortConfigButton = Container.Resolve<MultiPortConfigButton>();
            MultiPortConfigPanel.Children.Add(multiPortConfigButton);
            var configPanel = Container.Resolve<MagArrayPanel>();
            MagArrayConfigLayer.Children.Add(configPanel);

            var gpsPortSelector = GetPortSelector(((IGPSBase)Model.GPS).Connection);
            GpsPortSelectLayer.Children.Add((UIElement)gpsPortSelector.View);

            var repeaterSelector = GetPortSelector(Model.Repeater);
            RepeaterPortSelectLayer.Children.Add((UIElement)repeaterSelector.View);

            SelectSurveyView.SurveyController = Model.SurveyController;
            // The new-survey structure editor becomes the view of NewStructureModel, so that model
            // drives the editor shown on the new-survey panel.
            Model.NewStructureModel.View = setupNewSurveyPanel.MagStructureEditor;

            SurveyPanel.MagAvatar2.DataContext = Model.CurrentStructureModel;
            ReviewConfigPanel.Model = Model;
            ReviewConfigPanel.SensorReviewView.DataContext = Model.CurrentStructureModel;

            FishGPSPanelView.DataContext = Model;
            FishGPSPanelView2.DataContext = Model;
            GpsPanelView.DataContext = Model;

            MagStatusViewHolder.Children.Add((UIElement)Model.MagStatusModel.View);
            IMagView magView = Model.GetMagPanelModel().View;
            magView.ShowTestSamplingButton = true;
            MagPanelViewHolder.Children.Add((UIElement)magView);

            // Two separate monitors are resolved. Only the mag monitor has AllowTwoWay set; the
            // GPS one keeps whatever the model defaults to.
            ISerialPortMonitorPresentationModel spm = Container.Resolve<ISerialPortMonitorPresentationModel>();
            spm.DeviceType = DeviceType.Mag;
            spm.AllowTwoWay = true;
            MagSetupTerminalHolder.Children.Add((UIElement)spm.View);

            ISerialPortMonitorPresentationModel spm2 = Container.Resolve<ISerialPortMonitorPresentationModel>();
            spm2.DeviceType = DeviceType.Gps;
            GpsSetupTerminalHolder.Children.Add((UIElement)spm2.View);
        }

        public ISerialPortSelectorPresentationModel GetPortSelector(IDeviceConnection deviceConnection)
        {
            // Repeater connections resolve the "RepeaterControl" registration and every other
            // device type resolves "UserControl". The chosen control becomes the view of a newly
            // resolved presentation model bound to the connection.
            var ctrlKey = deviceConnection.DeviceDescriptor.DeviceType == DeviceType.Repeater
                ? "RepeaterControl"
                : "UserControl";

            var portSelector = Container.Resolve<ISerialPortSelector>(ctrlKey);
            var model = Container.Resolve<ISerialPortSelectorPresentationModel>();

            model.View = portSelector;
            model.DeviceConnection = deviceConnection;

            return model;
        }

        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the first tab instead of going negative.
            if (MainTabControl.SelectedIndex > 0)
                MainTabControl.SelectedIndex -= 1;
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // On the survey tab with source New, the wizard stays put while the model reports that
            // a survey cannot be created yet.
            if (SurveySource == SurveySource.New && 
                Equals(MainTabControl.SelectedItem, SurveyTab) &&
                !Model.CanCreateSurvey()) return;

            // On the last tab, Next finishes the wizard instead of advancing.
            if (MainTabControl.SelectedIndex < MainTabControl.Items.Count - 1)
                MainTabControl.SelectedIndex += 1;
            else
                // Last step; hide the window.
                HideView();
        }

        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            // A failed create or load returns and keeps the wizard open. Current goes straight to
            // HideView, which still checks that a survey is loaded.
            switch (SurveySource)
            {
                case SurveySource.New:
                    if (!Model.CreateSurvey())
                        return;
                    break;
                case SurveySource.Load:
                    if (!SelectSurveyView.LoadSurvey())
                        return;
                    break;
            }

            HideView();
        }

        private void SelectSurveyView_OnSurveyOpened(object sender, EventArgs e)
        {
        }

        private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The initial selection has no removed item, so it publishes nothing.
            if (e.RemovedItems.Count <= 0 || e.AddedItems.Count <= 0) return;
            // SelectionChanged also bubbles up from selectors nested inside the tabs; only the tab
            // control's own changes count.
            if (e.OriginalSource != MainTabControl) return;

            // Tab indices become anchors. For example, moving from the first tab to the second
            // publishes previous (SetupAnchor)0 and next (SetupAnchor)1.
            var previous = (SetupAnchor)MainTabControl.Items.IndexOf((TabItem)e.RemovedItems[0]);
            var next = (SetupAnchor)MainTabControl.Items.IndexOf((TabItem)e.AddedItems[0]);

            EventAggregator.GetEvent<SetupAnchorSelectionChangedEvent>()
                           .Publish(new SetupAnchorSelectionChangedEventArgs(this, previous, next));
        }

        public void UpdateModelFromView()
        {
            // A Load source leaves the model unchanged here.
            switch (SurveySource)
            {
                case SurveySource.New:
                    setupNewSurveyPanel.UpdateModel();
                    break;
                case SurveySource.Current:
                    UpdateModelFromMag();
                    break;
            }
        }

        private void UpdateModelFromMag()
        {
            Model.HasAuv = Mag.Structure.Vehicle.IsAutonomous;
            Model.Vehicle = Mag.Structure.Vehicle;
            Model.Protocol = Mag.Structure.Protocol;
            // Connection count 1 sets neither flag, 2 sets MagHasTwoPorts, and 3 or more sets
            // IsMultiPortConnection.
            Model.MagHasTwoPorts = Mag.Structure.ConnectionCount == 2;
            Model.IsMultiPortConnection = Mag.Structure.ConnectionCount > 2;
        }

        public void UpdateNavState(Boolean canLeaveSurveyTab)
        {
            // canLeaveSurveyTab enables or disables every tab together, the survey tab included.
            EnableAllTabs(canLeaveSurveyTab);

            NumberTheTabs();

            FinishButton.IsEnabled = true;

            SetNavButtonVisibility(canLeaveSurveyTab);
        }

        private void NumberTheTabs()
        {
            // The sync-and-confirm step is labelled 5 when the mag has two ports and 4 otherwise.
            SyncAndConfirmTabNumber.Text = Model.MagHasTwoPorts ? "5" : "4";
        }

        private void InitSurveyRadioButtons()
        {
            // The user should always be able to start a new survey.
            StartNewRadioButton.IsChecked = !Model.Survey.IsLoaded;

            // If the survey isn't loaded, this option should be disabled.
            CurrentSurveyRadioButton.IsEnabled = Model.Survey.IsLoaded;
            CurrentSurveyRadioButton.IsChecked = Model.Survey.IsLoaded;
        }

        private void StartNewRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            SurveySource = GetSurveySourceFromRadioButtons();
            setupNewSurveyPanel.Visibility = Visibility.Visible;
        }

        private void StartNewRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            SurveySource = GetSurveySourceFromRadioButtons();
            setupNewSurveyPanel.Visibility = Visibility.Collapsed;
        }

        private void CurrentSurveyRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            SurveySource = GetSurveySourceFromRadioButtons();
        }

        private void LoadRadioButton_OnChecked(object sender, RoutedEventArgs e)
        {
            // The list is fetched only when the controller exists and its collection has at most
            // one entry. The wait cursor is reset in SelectSurveyView_OnListLoaded.
            if (Model.SurveyController != null
                && Model.SurveyController.SurveyCollection.Count <= 1) // can't get collection count if not initialized yet
            {
                Cursor = Cursors.Wait;
                // Background priority lets the check and the wait cursor render before the list
                // loads.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(SelectSurveyView.LoadSurveyList));
            }

            SurveySource = GetSurveySourceFromRadioButtons();
        }

        private void SetNavButtonVisibility(Boolean canLeaveSurveyTab)
        {
            PreviousButton.Visibility =
                MainTabControl.SelectedIndex > 0 ? Visibility.Visible : Visibility.Hidden;

            // Next stays hidden for AUV surveys, on the last tab, and whenever the survey tab
            // cannot be left.
            NextButton.Visibility = canLeaveSurveyTab
                                    && !Model.HasAuv
                                    && MainTabControl.SelectedIndex < MainTabControl.Items.Count - 1
                ? Visibility.Visible
                : Visibility.Hidden;
        }

        public void SetDefaultTabs()
        {
            EnableAllTabs(true);

            NumberTheTabs();
        }

        public void SetAuvTabs()
        {
            // Only the survey tab stays enabled in AUV mode.
            EnableAllTabs(false);

            SurveyTab.IsEnabled = true;

            NumberTheTabs();
        }

        public void EnableAllTabs(Boolean isEnabled)
        {
            foreach (TabItem item in MainTabControl.Items)
            {
                item.IsEnabled = isEnabled;
            }
        }

        public void EnableTabs(IEnumerable<TabItem> tabs, Boolean enabled)
        {
            foreach (var tabItem in tabs)
            {
                tabItem.IsEnabled = enabled;
            }
        }

        private void SelectSurveyView_OnListLoaded(object sender, EventArgs e)
        {
            Cursor = Cursors.Arrow;
        }

        private void SetupWizardView_StateChanged(object sender, EventArgs e)
        {
            // Minimising counts as deactivation. Restoring goes back through Activated.
            if (WindowState == WindowState.Minimized)
            {
                EventAggregator.GetEvent<SetupViewActivationChangedEvent>().Publish(new SetupViewActivationChangedEventArgs(this, false));
            }
        }

        private void SetupWizardView_Activated(object sender, EventArgs e)
        {
            EventAggregator.GetEvent<SetupViewActivationChangedEvent>().Publish(new SetupViewActivationChangedEventArgs(this, true));
        }

        private void SetupWizardView_Deactivated(object sender, EventArgs e)
        {
            EventAggregator.GetEvent<SetupViewActivationChangedEvent>().Publish(new SetupViewActivationChangedEventArgs(this, false));
        }
    }
}
