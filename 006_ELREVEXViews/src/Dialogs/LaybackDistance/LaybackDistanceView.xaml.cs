/*
 * A WPF dialog for entering a cable length and offset for the layback resolved under the name
 * "Main", used either to set the current layback, to add a history entry or to edit one. The mode
 * comes from SetMode and must be set before the window loads, because the Loaded handler reads it
 * once to choose the title, button text and visible panels. OK and Apply both run SaveChanges,
 * which validates both text boxes and then acts according to the mode; Apply also starts a
 * recalculation command. The dialog subscribes to RecalculateLaybackCompletedEvent in its
 * constructor, closes whenever that event fires, and unsubscribes in Closing.
 */
using Microsoft.Win32;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Views.Layback;
using Prism.Events;
using Unity;
using System;
using System.ComponentModel;
using System.Windows;
using ELREVEX.Views.ValidationControls;

namespace ELREVEX.Views.Dialogs.LaybackDistance
{
    /// <summary>
    /// Interaction logic for LaybackDistanceView.xaml
    /// </summary>
    public partial class LaybackDistanceView : Window
    {
        public IMarker Marker { get; }
        public ILaybackHistory LaybackHistory { get; }
        public ILayback Layback { get; }
        /// <summary>
        /// Acts as a typed view of DataContext: it returns null when DataContext holds anything
        /// else, and assigning it replaces the binding source for the whole window.
        /// </summary>
        public LaybackChangeVM? ViewModel
        {
            get { return DataContext as LaybackChangeVM; }
            set { DataContext = value; }
        }

        private DialogMode _mode;
        protected IEventAggregator EventAggregator;
        protected IMag Mag;
        private SubscriptionToken recalcLaybackEvent;
        private bool recalcLaunched = false;

        public LaybackDistanceView(IUnityContainer container, IEventAggregator eventAggregator, IMag mag, IMarker marker, ILaybackHistory laybackHistory)
        {
            Marker = marker;
            LaybackHistory = laybackHistory;
            // Only the registration named "Main" is used, so that named registration must exist in
            // the container or Resolve fails during construction.
            Layback = container.Resolve<ILayback>("Main");
            Mag = mag;
            EventAggregator = eventAggregator;

            InitializeComponent();

            // With ThreadOption.UIThread, Close runs on the dispatcher thread. The false argument
            // makes Prism hold only a weak reference to the handler, so the returned token is kept
            // in order to unsubscribe explicitly.
            recalcLaybackEvent = EventAggregator.GetEvent<RecalculateLaybackCompletedEvent>().Subscribe(OnRecalculateLaybackProgress, ThreadOption.UIThread, false);

            Closing += LaybackDistanceView_Closing;
            Loaded += LaybackDistanceView_Loaded;
        }

        public void SetMode(DialogMode mode)
        {
            _mode = mode;
        }

        public bool IsSettingCurrent { get; set; }

        private void LaybackDistanceView_Loaded(object sender, RoutedEventArgs e)
        {
            // When the caller supplies no view model, the dialog falls back to setting the current
            // layback. It seeds the view model with the current UTC time and the layback's present
            // length and offset. IsSettingCurrent then also makes SaveChanges in Add mode call
            // SetLayback instead of adding to the history.
            if (ViewModel == null)
            {
                ViewModel = new LaybackChangeVM(new LaybackChangeVO(DateTime.UtcNow, Layback.CableLength, Layback.Offset));
                IsSettingCurrent = true;
            }

            NewLengthTextBox.Focus();
            NewLengthTextBox.SelectAll();

            // Branch order matters: Edit wins even when IsSettingCurrent is true. For example, Add
            // mode with no view model supplied sets IsSettingCurrent, so the dialog takes the "Set
            // Current Layback" branch rather than the Add branch.
            if (_mode == DialogMode.Edit)
            {
                Title = "Edit Layback";
                OKButton.Content = "_Save";
                ShowHistoryButton.Visibility = System.Windows.Visibility.Visible;

                // When the marker is locked, the timestamp is shown read-only instead of in the
                // editable date/time panel.
                if (ViewModel.IsMarkerLocked)
                {
                    DateTimePanel.Visibility = System.Windows.Visibility.Collapsed;
                    ReadOnlyDateTimePanel.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    DateTimePanel.Visibility = System.Windows.Visibility.Visible;
                    ReadOnlyDateTimePanel.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else if (_mode == DialogMode.NoChange || IsSettingCurrent)
            {
                Title = "Set Current Layback";

                DateTimePanel.Visibility = System.Windows.Visibility.Collapsed;
                ReadOnlyDateTimePanel.Visibility = System.Windows.Visibility.Collapsed;
                ShowHistoryButton.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (_mode == DialogMode.Add && !IsSettingCurrent)
            {
                Title = "Add Layback";

                ShowHistoryButton.Visibility = System.Windows.Visibility.Visible;
                DateTimePanel.Visibility = System.Windows.Visibility.Visible;
                ReadOnlyDateTimePanel.Visibility = System.Windows.Visibility.Collapsed;
                OKButton.Content = "_Add";
            }
        }

        /// <summary>
        /// Any completed recalculation closes the dialog, including one started by the Apply
        /// button.
        /// </summary>
        private void OnRecalculateLaybackProgress()
        {
            Close();
        }

        private void LaybackDistanceView_Closing(object? sender, CancelEventArgs e)
        {
            // Detaching with the stored token ensures that a later completion event cannot call
            // Close on a window that has already closed.
            EventAggregator.GetEvent<RecalculateLaybackCompletedEvent>().Unsubscribe(recalcLaybackEvent);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (!recalcLaunched)
                Close();
        }

        private bool ValidateLaybackDistance(out double cableLength)
        {
            if (String.IsNullOrWhiteSpace(NewLengthTextBox.Text))
            {
                MessageBox.Show("Layback cannot be blank", "Set Layback", MessageBoxButton.OK, MessageBoxImage.Warning);
                NewLengthTextBox.Focus();
                cableLength = 0.0;
                return false;
            }
            else
            {
                try
                {
                    cableLength = Convert.ToDouble(NewLengthTextBox.Text);
                    if (cableLength < 0)
                    {
                        MessageBox.Show("The layback must be a positive number.", "Set Layback", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
                catch
                {
                    MessageBox.Show("The layback distance is not a valid number.", "Set Layback", MessageBoxButton.OK, MessageBoxImage.Warning);
                    cableLength = 0.0;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Unlike the length check, a blank offset returns false without a message. Any parsable
        /// number is accepted here, including negatives.
        /// </summary>
        private bool ValidateOffset(out double offset)
        {
            if (String.IsNullOrWhiteSpace(OffsetLengthTextBox.Text))
            {
                offset = 0.0;
                return false;
            }
            else
            {
                try
                {
                    offset = Convert.ToDouble(OffsetLengthTextBox.Text);
                }
                catch
                {
                    MessageBox.Show("The offset is not a valid number.", "Set Layback Offset", MessageBoxButton.OK, MessageBoxImage.Warning);
                    offset = 0.0;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The dialog closes before the history window is shown.
        /// </summary>
        private void ShowHistoryButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
            ViewCommands.ShowLaybackHistoryWindowCommand.Execute(null);
        }

        private void ApplyButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (SaveChanges())
            {
                // Recalculation starts only after the save has succeeded.
                ViewCommands.LaybackRecalcWithProgress.Execute(null);
                // WPF throws when DialogResult is set on a window not opened with ShowDialog; the
                // empty catch lets Close still run in that case.
                try { DialogResult = true; }
                catch (Exception) { }
                Close();
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Taking focus away from the text box being edited lets any binding that updates on
            // lost focus push its text before SaveChanges runs.
            OKButton.Focus();

            if (SaveChanges())
            {

                try { DialogResult = true; }
                catch (Exception) { }
                Close();
            }
        }

        private bool SaveChanges()
        {
            // Because of short-circuiting, the offset is checked only after the length passes, so
            // each attempt shows at most one warning.
            if (!ValidateLaybackDistance(out var cableLength) || !ValidateOffset(out var offsetValue))
            {
                return false;
            }

            switch (_mode)
            {
                case DialogMode.Add:
                    // When setting the current layback, the view model's change record is applied
                    // directly to the main layback instead of being added to the history.
                    if (IsSettingCurrent)
                        Layback.SetLayback(ViewModel?.LaybackChangeVO);
                    else
                        ViewModel?.AddToHistory();
                    break;
                case DialogMode.Edit:
                    ViewModel?.UpdateInHistory();
                    break;
                // NoChange validates the input but writes nothing; returning true still lets the
                // caller close the dialog.
                case DialogMode.NoChange:
                    break;
            }

            return true;
        }
    }
}
