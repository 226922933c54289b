/*
 * Code-behind for the sensor selector editor. The host sets Model, which becomes the DataContext.
 * Changing the preset combo box swaps in the selected preset's detail panel and raises a bubbling
 * PresetSelected routed event so parent elements can react. Most control handlers return early
 * until the control has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Views.SensorSelector.DetailPanels;

namespace ELREVEX.Views.SensorSelector
{
    public partial class SensorSelectorEditor : ISensorSelectorView
    {
        /// <summary>
        /// Hides the base Model with a typed view of the DataContext; the cast throws if the
        /// DataContext is some other type.
        /// </summary>
        public new ISensorSelectorPresentationModel Model
        {
            get => (ISensorSelectorPresentationModel)DataContext;
            set
            {
                DataContext   = value;
                // The control counts as initialized only once a model has been assigned.
                IsInitializing = false;
            }
        }

        protected bool IsInitializing;

        public SensorSelectorEditor()
        {
            // Set before InitializeComponent so it is already true while XAML setup runs.
            IsInitializing = true;

            InitializeComponent();
        }

        #region Routed Events

        /// <summary>
        ///     Event indicating that a magsensor preset was selected
        /// </summary>
        public static readonly RoutedEvent PresetSelectedEvent =
            EventManager.RegisterRoutedEvent("PresetSelected", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(SensorSelectorEditor));

        /// <summary>
        ///     Event indicating that a magsensor preset was selected
        /// </summary>
        public event RoutedEventHandler PresetSelected
        {
            add    => AddHandler(PresetSelectedEvent, value);
            remove => RemoveHandler(PresetSelectedEvent, value);
        }

        /// <summary>
        ///     Raises the PresetSelected event
        /// </summary>
        private void RaisePresetSelectedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(SensorSelectorEditor.PresetSelectedEvent);
            RaiseEvent(newEventArgs);
        }

        #endregion Routed Events


        /// <summary>
        ///     returns whether this is an actual vehicle vs None preset
        /// </summary>
        public bool IsMagTypeSelected()
        {
            return MagPresetsComboBox.SelectedItem != null;
        }



        private void MagPresets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes raised while XAML is still loading are ignored, since Model may
            // not be set yet.
            if (!IsLoaded) return;

            if (e.AddedItems.Count != 0)
            {
                CueBanner.Visibility  = Visibility.Collapsed;
                // Clearing first keeps exactly one detail panel; each selection builds a new panel
                // from the preset's factory instead of reusing the old one.
                DetailsPanel.Children.Clear();
                DetailsPanel.Children.Add(Model.SelectedMagPreset.GetDetailPanel());
                DetailsPanel.Visibility = Visibility.Visible;
                DetailsPanel.Background = Brushes.Yellow;
                // A new preset starts with its wing set marked untouched.
                WingSetWasTouched       = false;
            }

            // When the selection is cleared, no preset is chosen, so the details are hidden.
            if (!IsMagTypeSelected()) DetailsPanel.Visibility = Visibility.Collapsed;

            if (Model != null) Model.HasErrors.ToString();

            // Raised for both a new selection and a cleared one.
            RaisePresetSelectedEvent();
        }

        private void GPSCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            TouchGpsOption();
        }

        private bool WingSetWasTouched;

        private void TouchWingSet()
        {
        }

        private void TouchGpsOption()
        {
        }

        private void TouchAltimeterOption()
        {
        }

        /// <summary>
        /// Reacts only when an item was added, not when the selection is only removed.
        /// </summary>
        private void WingSpanPresets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded) return;
            if (e.AddedItems.Count != 0) TouchWingSet();
        }

        private void AltimeterRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            TouchAltimeterOption();
        }

        private void WingSetPanel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TouchWingSet();
        }

        private void GpsOptionPanel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TouchGpsOption();
        }

        private void MagDetailsPanel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TouchAltimeterOption();
        }

        private void SensorSpanTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
        }
    }
}
