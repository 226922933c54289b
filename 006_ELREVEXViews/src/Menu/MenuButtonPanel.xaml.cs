/*
 * Handles the menu panel's clicks. Each click goes to the presentation model held in DataContext,
 * to a static command, or to a window or licence object resolved from the Unity container at click
 * time. The constructor subscribes to survey reloads so the import-survey item's visibility
 * follows the vehicle type after each load. The licence items branch on Validate: activation opens
 * a dialog, and deactivation asks for confirmation and then reads the server's XML reply. Clicks
 * that use Model need the presentation model to have been assigned first; MenuPresentationModel
 * does this in its constructor.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using Unity;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using static ELREVEX.Infrastructure.Commands.ViewCommands;
using ELREVEX.Infrastructure.Dialogs;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Views.Dialogs;
using ELREVEX.Views.Setup;
using Prism.Events;
using ELREVEX.Infrastructure.Licensing;
using ELREVEX.DebugTools.SerialPortMonitor;
using ELREVEX.Model;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.TimeScale;
using ELREVEX.Views.AboutBox;
using ELREVEX.Views.TimeView;
using System.Windows;
using ELREVEX.Infrastructure.ExtensionMethods;
using System.Windows.Input;
using QlmLicenseLib;

namespace ELREVEX.Views.Menu
{
    /// <summary>
    /// Interaction logic for MenuButtonPanel.xaml
    /// </summary>
    public partial class MenuButtonPanel : IMenuView
    {
        #region fields

        /// <summary>
        /// Used to resolve licence, time view and test window objects on demand inside the click
        /// handlers rather than at construction.
        /// </summary>
        private IUnityContainer Container;
        private IEventAggregator EventAggregator;
        private readonly IMag _mag;
        #endregion

        /// <summary>
        /// Read at backup time, so the backup gets the survey's state at the moment of the click.
        /// </summary>
        public ISurvey Survey { get; }

        /// <summary>
        /// Used only when cast to FrameworkElement, to show a wait cursor during the exports.
        /// </summary>
        public ISetupView MainSetupView { get; }
        #region constructor and destructor

        public MenuButtonPanel(IUnityContainer container,  
            IEventAggregator eventAggregator, ISurvey survey,
            ISetupView mainSetupView, IMag mag)
        {
            Survey = survey;
            MainSetupView = mainSetupView;
            InitializeComponent();

            this.Container = container;
            this.EventAggregator = eventAggregator;
            _mag = mag;

            // ThreadOption.UIThread delivers the event on the UI thread, so OnSurveyReloaded can
            // change the menu item even when the event is published from another thread.
            eventAggregator.GetEvent<ReloadSurveyEvent>().Subscribe(OnSurveyReloaded, ThreadOption.UIThread);

            CommandHistory.UndoRedoHistoryChangedEvent += CommandHistoryOnUndoRedoHistoryChangedEvent;
        }

        private void OnSurveyReloaded(ReloadSurveyEventArgs args)
        {
            // The event is raised both before and after a load; only the after-load call changes
            // visibility.
            if (args.IsBeforeLoad) return;
            // Hidden only for Vehicle.Boat and shown for every other vehicle value.
            ImportSurveyMenuItem.Visibility = _mag.Structure.Vehicle != Vehicle.Boat ?
                Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region properties

        /// <summary>
        /// A typed view of DataContext; setting it rebinds the XAML to the new model. The getter's
        /// cast throws if DataContext holds some other type and returns null if it is unset.
        /// </summary>
        public IMenuPresentationModel Model
        {
            get { return (IMenuPresentationModel)DataContext; }
            set { DataContext = value; }
        }

        #endregion

        #region control event handlers

        private void SerialPortMonitorMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The string becomes the terminal window's title; OpenDeviceTerminal turns on two-way
            // traffic only for the Mag device.
            Model.OpenDeviceTerminal(DeviceType.Mag, "Mag");
        }

        private void GpsSerialPortMonitorMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Model.OpenDeviceTerminal(DeviceType.Gps, "GPS");
        }

        private void SyncViewMenuItem_Click(object sender, RoutedEventArgs e)
        {

            // The resolved model's View is shown only when it is a Window; otherwise the
            // null-conditional call does nothing.
            var presentationModel = Container.Resolve<ITimeViewPresentationModel>();
            ((presentationModel.View) as Window)?.Show();
        }
        private void MenuItem_TestTimelineview_Click(object sender, RoutedEventArgs e)
        {
            TestWindowViewModel model = Container.Resolve<TestWindowViewModel>();
            model.View.Show();

        }

        private void OpenLogsItem_Click(object sender, RoutedEventArgs e)
        {
            AppPath.GetLogFolder().AutoLaunch();
        }

        private void SupportMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Reads the "SupportSiteURL" app setting and falls back to the built-in default when
            // the setting is missing.
            var supportSiteUrl = Utils.SafeGetAppSetting("SupportSiteURL", "http://vendor.example/support");
            try
            {
                // UseShellExecute lets the operating system shell open the URL with its default
                // handler; without it Process.Start would try to run the string as an executable.
                Process.Start(new ProcessStartInfo(supportSiteUrl) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // A failure is reported in a message box rather than escaping the click handler.
                MessageBox.Show("Could not reach support site. \n\t" + ex.Message);

            }
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Model.ShowAboutBox();
        }

        private void ActivateMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var licence = Container.Resolve<ILicence>();
            var val = string.Empty;
            // Validate fills the validation message by reference; only its boolean result is used
            // here.
            if (licence.Validate(ref val))
            {
                User.Tell("License is activated already.");
            }
            else
            {
                var activationView = new Licensing.LicenceActivationView(licence);
                activationView.ShowDialog();
            }
        }

        private void DeactivateMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var licence = Container.Resolve<ILicence>();
            var vali = string.Empty;
            // A failed validation is taken to mean the licence is already deactivated, so nothing
            // is released.
            if (!licence.Validate(ref vali))
            {
                User.Tell("License is deactivated already.");
            }
            else
            {
                // Any answer other than Ok cancels before the server is contacted.
                if (User.Ask(new Question { Name = "DeactivateLicence", Title = "Deactivate License", UserPrompt = "Are you sure you want to deactivate your BAM license?" }) != ModalMessageBox.Ok)
                {
                    return;
                }

                string response = null;
                try
                {
                    // If Release throws, the error is shown and response stays null, so the check
                    // below also shows "No Response".
                    response = licence.Release();
                }
                catch (Exception)
                {
                    User.Tell("Exception trying to release license from server", MessageTypes.Error);
                }
                // A null, empty or whitespace-only reply stops here.
                if (string.IsNullOrWhiteSpace(response))
                {
                    User.Tell("No Response", MessageTypes.Error);
                    return;
                }
                try
                {
                    // Malformed XML makes LoadXml throw, and the outer catch shows the raw reply
                    // as a plain message.
                    var xmlSummary = new XmlDocument();
                    xmlSummary.LoadXml(response);
                    if (xmlSummary.DocumentElement == null)
                    {
                        User.Tell("No Response", MessageTypes.Error);
                        return;
                    }
                    // The root's "error" child is checked first and wins: for a root holding error
                    // "E" and result "R", only "E" is shown, as an error.
                    var errorNode = xmlSummary.DocumentElement.SelectSingleNode("error");
                    var error = errorNode?.InnerText;
                    if (!string.IsNullOrWhiteSpace(error))
                    {
                        User.Tell(error, MessageTypes.Error);
                        return;
                    }
                    // Reached only when no non-blank error exists; a non-blank result is shown as
                    // an ordinary message.
                    var resultNode = xmlSummary.DocumentElement.SelectSingleNode("result");
                    var result = resultNode?.InnerText;
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        User.Tell(result);
                        return;
                    }
                    // Well-formed XML with neither a non-blank error nor a non-blank result is
                    // echoed back to the user.
                    User.Tell("Unexpected server response: \n" + response, MessageTypes.Error);
                }
                catch (Exception)
                {
                    User.Tell("Unexpected server response: \n" + response);
                }
            }
        }

        private void LicenseInfoMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var licence = Container.Resolve<ILicence>();
            var val = string.Empty;
            // Validate runs before Information, and its validation message is written only to the
            // console.
            var ok = licence.Validate(ref val);
            Console.WriteLine("validate message: " + val);
            // The information text is shown whatever Validate returned.
            var message = licence.Information();
            User.ShowMessageBox(message, "BAM License Info");
        }
        private void UpdateMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Model.GoToUpdateSite();
        }
        private void BackupMenuItemClick(object sender, RoutedEventArgs e)
        {
            // The backup command receives a one-element list holding the current survey as a VO.
            ShowBackupDatabaseDialogCommand.Execute(new SurveyVO[] { Survey.ToSurveyVO() }.ToList());
        }

        private void ZeroDepthSensorMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            // The depth sensor is zeroed only after the user confirms; the command takes no
            // parameter.
            if (User.Ask(Question.ZeroDepthSensor) == ModalMessageBox.Ok)
            {
                MagCommands.ZeroDepthSensor.Execute(null);
            }
        }

        private void ExportVectorMagStatusMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            var p = MainSetupView as FrameworkElement;
            // The wait cursor is set on the setup view around a synchronous Execute and then set
            // to Arrow, not back to whatever cursor was there before.
            p.Cursor = Cursors.Wait;
            ExportVectorMagStatusCommand.Execute(null);
            p.Cursor = Cursors.Arrow;
        }

        private void ExportVectorMagLogMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            var p = MainSetupView as FrameworkElement;
            p.Cursor = Cursors.Wait;
            ExportVectorMagLogCommand.Execute(null);
            p.Cursor = Cursors.Arrow;
        }

        private void EditPreferencesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowPreferencesDialogCommand.Execute(null);
        }

        private void ImportGridsMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            // The folder dialog starts at AppPath.ImportFolder, and the lambda writes a folder
            // string back into it. The grid import runs only when GetFolderPath returns true.
            if (GetPathDialog.GetFolderPath(AppPath.ImportFolder, out var path,
            (s) => AppPath.ImportFolder = s))
            {
                SurveyCommands.GuideGridImportCommand.Execute(path);
            }

        }
        private void StartWobServerItem_OnClick(object sender, RoutedEventArgs e)
        {
            User.Tell("Web server is not enabled in this release.", false);

        }
        private void StopWobServerItem_OnClick(object sender, RoutedEventArgs e)
        {
            User.Tell("Web server is not enabled in this release.", false);
        }

        private void UndoButton_OnClick(object sender, RoutedEventArgs e)
        {
            // CommandScopes.All applies the undo across every command scope; the redo below does
            // the same.
            SurveyCommands.UndoLastCommand.Execute(CommandScopes.All);
        }

        private void RedoButton_OnClick(object sender, RoutedEventArgs e)
        {
            SurveyCommands.RedoLastCommand.Execute(CommandScopes.All);
        }
        private void CommandHistoryOnUndoRedoHistoryChangedEvent(CommandHistoryChangedEventArgs args)
        {
        }

        private void RecoverSerialNumberItem_OnClick(object sender, RoutedEventArgs e)
        {
            // The prompt asks for a single connected node because the command that follows sets
            // every node to master; it runs only on OK.
            var r = MessageBox.Show(
                "Set the connected node to master and retrieve the serial number.\r\n\r\n" +
                "Ensure that only one node is connected.",
                "Recover Node Serial Number", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            if (r == MessageBoxResult.OK)
            {
                MagCommands.SetAllToMaster.Execute(null);
            }
        }

        private void ClearAllMastersItem_OnClick(object sender, RoutedEventArgs e)
        {
            // Demoting every master runs only on OK; the prompt warns that one master is needed to
            // operate.
            var r = MessageBox.Show(
                "Set all master nodes to client mode.\r\n\r\n" +
                "Note you need one master to operate synapse.",
                "Demote all master nodes", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            if (r == MessageBoxResult.OK)
            {
                MagCommands.ClearMagArrayMaster.Execute(null);
            }
        }

        #endregion
    }
}
