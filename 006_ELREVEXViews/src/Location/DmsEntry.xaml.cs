using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Views.Utilities;

namespace ELREVEX.Views.Location
{
    public partial class DmsEntry
    {
        /// <summary>
        /// Shared by every instance; list positions double as format Ids, since the combo box index
        /// and the menu Tag values are used directly as indexes into it.
        /// </summary>
        public static readonly List<DMSEntry.AngleFormat> AngleFormats = DMSEntry.AngleFormat.Formats;

        public LatLonViewModel ViewModel
        {
            get => DataContext as LatLonViewModel;
            set => DataContext = value;
        }

        /// <summary>
        ///Dependency Property for the format the values are entered and displayed in
        /// </summary>
        public static readonly DependencyProperty SelectedFormatProperty =
            DependencyProperty.Register(nameof(SelectedFormat), typeof(DMSEntry.AngleFormat), typeof(DmsEntry),
                new PropertyMetadata(DMSEntry.AngleFormat.Deg, OnSelectedFormatChanged));

        /// <summary>
        /// The constructor sets SelectedFormat to Deg, the same as the registered default, so no
        /// change callback runs here; the fields are first synced in the Loaded handler.
        /// </summary>
        public DmsEntry()
        {
            InitializeComponent();
            // This runs before SelectedFormat is assigned, so it reads the registered default
            // format.
            NextFormat = SelectedFormat.ToString();
            Loaded += DmsEntry_Loaded;
            SelectedFormat = DMSEntry.AngleFormat.Deg;
        }

        /// <summary>
        /// DmsFormatCB only receives its items here, so any SelectedIndex written before Load
        /// applies to an empty combo box.
        /// </summary>
        private void DmsEntry_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateFromSelection();

            DmsFormatCB.ItemsSource = AngleFormats;
            // This repeats the ShowShortNames callback because a value set in XAML can arrive
            // before the combo box has any items.
            DmsFormatCB.DisplayMemberPath = ShowShortNames ? "ShortName" : "Name";
        }

        /// <summary>
        /// Format the values are stored/retrieved in
        /// </summary>
        public DMSEntry.AngleFormat SelectedFormat
        {
            get => (DMSEntry.AngleFormat)GetValue(SelectedFormatProperty);
            set => SetValue(SelectedFormatProperty, value);
        }
        private static void OnSelectedFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DmsEntry)d).OnSelectedFormatChanged(e);
        }

        /// <summary>
        /// Visibility, the radio buttons, the combo box and the view model's text fields all
        /// follow a format change here.
        /// </summary>
        protected virtual void OnSelectedFormatChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateFromSelection();
            UpdateFields(Value);
        }

        /// <summary>
        /// Dependency Property for the name of the selected format
        /// </summary>
        public static readonly DependencyProperty SelectedFormatNameProperty =
            DependencyProperty.Register(nameof(SelectedFormatName), typeof(string), typeof(DmsEntry),
                new PropertyMetadata(DMSEntry.AngleFormat.Deg.Name, OnSelectedFormatNameChanged));

        /// <summary>
        /// Short name of the selected format
        /// </summary>
        public string SelectedFormatName
        {
            get => (string)GetValue(SelectedFormatNameProperty);
            set => SetValue(SelectedFormatNameProperty, value);
        }
        private static void OnSelectedFormatNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DmsEntry)d).OnSelectedFormatNameChanged(e);
        }

        protected virtual void OnSelectedFormatNameChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Dependency Property for showing the short names of the formats
        /// </summary>
        public static readonly DependencyProperty ShowShortNamesProperty =
            DependencyProperty.Register(nameof(ShowShortNames), typeof(bool), typeof(DmsEntry),
                new PropertyMetadata(false, OnShowShortNamesChanged));

        /// <summary>
        /// Show the short names of the formats in the combo box
        /// </summary>
        public bool ShowShortNames
        {
            get => (bool)GetValue(ShowShortNamesProperty);
            set => SetValue(ShowShortNamesProperty, value);
        }
        private static void OnShowShortNamesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DmsEntry)d).OnShowShortNamesChanged(e);
        }
        /// <summary>
        /// Resetting ItemsSource to the same list lets the new DisplayMemberPath take effect on
        /// items that are already shown.
        /// </summary>
        protected virtual void OnShowShortNamesChanged(DependencyPropertyChangedEventArgs e)
        {
            DmsFormatCB.ItemsSource = AngleFormats;

            if ((bool)e.NewValue)
            {
                DmsFormatCB.DisplayMemberPath = "ShortName";
            }
            else
            {
                DmsFormatCB.DisplayMemberPath = "Name";
            }
        }

        /// <summary>
        /// Dependency Property for the Degrees field
        /// </summary>
        public static readonly DependencyProperty DegreesProperty =
            DependencyProperty.Register(nameof(Degrees), typeof(string), typeof(DmsEntry),
                new PropertyMetadata("0", OnDegreesValueChanged));

        /// <summary>
        /// Degrees values are entered and displayed as in the selected format
        /// </summary>
        public string Degrees
        {
            get => (string)GetValue(DegreesProperty);
            set => SetValue(DegreesProperty, value);
        }
        private static void OnDegreesValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DmsEntry)d).OnDegreesValueChanged(e);
        }

        protected virtual void OnDegreesValueChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Dependency Property for the Minutes field
        /// </summary>
        public static readonly DependencyProperty MinutesProperty =
            DependencyProperty.Register(nameof(Minutes), typeof(string), typeof(DmsEntry),
                new PropertyMetadata("0", OnMinutesValueChanged));

        /// <summary>
        /// Minutes Values are entered and displayed as in the selected format
        /// </summary>
        public string Minutes
        {
            get => (string) GetValue(MinutesProperty);
            set => SetValue(MinutesProperty, value);
        }
        private static void OnMinutesValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DmsEntry)d).OnMinutesValueChanged(e);
        }

        protected virtual void OnMinutesValueChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Dependency Property for the Seconds field
        /// </summary>
        public static readonly DependencyProperty SecondsProperty =
            DependencyProperty.Register(nameof(Seconds), typeof(string), typeof(DmsEntry),
                new PropertyMetadata("0", OnSecondsValueChanged));


        /// <summary>
        /// Seconds Values are entered and displayed as in the selected format
        /// </summary>
        public string Seconds
        {
            get => (string) GetValue(SecondsProperty);
            set => SetValue(SecondsProperty, value);
        }

        private static void OnSecondsValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DmsEntry)d).OnSecondsValueChanged(e);
        }

        protected virtual void OnSecondsValueChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Dependency Property for the Value field
        /// Always stored in Degrees
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double), typeof(DmsEntry),
                new PropertyMetadata(0.0, OnValueChanged));

        /// <summary>
        /// Value is always stored in Degrees
        /// </summary>
        public double Value
        {
            get => (double) GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DmsEntry)d).OnValueChanged(e);
        }
        /// <summary>
        /// Incoming values, from bindings or from paste, reach the view model only through this
        /// path.
        /// </summary>
        protected virtual void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            var newValue = (double)e.NewValue;
            UpdateFields(newValue);
        }

        /// <summary>
        /// Set while UpdateFields writes the radio buttons and combo box, so the Checked handler
        /// does not feed those writes back into SelectedFormat.
        /// </summary>
        private bool _isUpdating;

        /// <summary>
        /// Does nothing until DataContext is a LatLonViewModel, so a Value bound before the view
        /// model arrives leaves the text fields unchanged.
        /// </summary>
        private void UpdateFields(double value)
        {
            if (_isUpdating) return;
            if (DataContext is not LatLonViewModel viewModel) return;

            _isUpdating = true;
            try
            {
                // Assigning Value already reformats the inputs through the view model's change
                // hook; SetFormat runs them again so that SelectedFormat is also pushed when Value
                // is unchanged.
                viewModel.Value = value;
                viewModel.SetFormat(SelectedFormat);

                DdFormatRB.IsChecked = SelectedFormat.Id == DMSEntry.AngleFormat.Deg.Id;
                DmFormatRB.IsChecked = SelectedFormat.Id == DMSEntry.AngleFormat.Ddm.Id;
                DmsFormatRB.IsChecked = SelectedFormat.Id == DMSEntry.AngleFormat.Dms.Id;

                // This assumes Id equals the format's index in AngleFormats; the guard skips a
                // redundant write that would raise SelectionChanged again.
                if (DmsFormatCB.SelectedIndex != SelectedFormat.Id)
                {
                    DmsFormatCB.SelectedIndex = SelectedFormat.Id;
                }
            }
            finally
            {
                _isUpdating = false;
            }
        }

        /// <summary>
        /// Dependency Property for the Label of the entry
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(nameof(Label), typeof(string), typeof(DmsEntry),
                new PropertyMetadata("Lat"));

        /// <summary>
        /// Label of the entry
        /// </summary>
        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        /// <summary>
        /// Dependency Property for the Combo Box Visibility
        /// </summary>
        public static readonly DependencyProperty ComboBoxVisibilityProperty =
            DependencyProperty.Register(nameof(ComboBoxVisibility), typeof(Visibility), typeof(DmsEntry),
            new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Combobox Visibility
        /// </summary>
        public Visibility ComboBoxVisibility
        {
            get => (Visibility)GetValue(ComboBoxVisibilityProperty);
            set => SetValue(ComboBoxVisibilityProperty, value);
        }

        /// <summary>
        /// Dependency Property for the Radio Button Visibility
        /// </summary>
        public static readonly DependencyProperty RadioButtonVisibilityProperty =
            DependencyProperty.Register(nameof(RadioButtonVisibility), typeof(Visibility), typeof(DmsEntry),
            new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Radio Button Visibility
        /// </summary>
        public Visibility RadioButtonVisibility
        {
            get => (Visibility)GetValue(RadioButtonVisibilityProperty);
            set => SetValue(RadioButtonVisibilityProperty, value);
        }

        /// <summary>
        /// Dependency Property for the Button Visibility
        /// </summary>
        public static readonly DependencyProperty ButtonVisibilityProperty =
            DependencyProperty.Register(nameof(ButtonVisibility), typeof(Visibility), typeof(DmsEntry),
            new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Button Visibility
        /// </summary>
        public Visibility ButtonVisibility
        {
            get => (Visibility)GetValue(ButtonVisibilityProperty);
            set => SetValue(ButtonVisibilityProperty, value);
        }

        /// <summary>
        /// Dependency Property for the Seconds Visibility
        /// </summary>
        public static readonly DependencyProperty SecsVisibilityProperty =
            DependencyProperty.Register(nameof(SecsVisibility), typeof(Visibility), typeof(DmsEntry),
            new PropertyMetadata(Visibility.Visible));
        /// <summary>
        /// Visibility of the seconds field
        /// </summary>
        public Visibility SecsVisibility
        {
            get => (Visibility)GetValue(SecsVisibilityProperty);
            set => SetValue(SecsVisibilityProperty, value);
        }

        /// <summary>
        /// Dependency Property for the Minutes Visibility
        /// </summary>
        public static readonly DependencyProperty MinsVisibilityProperty =
            DependencyProperty.Register(nameof(MinsVisibility), typeof(Visibility), typeof(DmsEntry),
                new PropertyMetadata(Visibility.Visible));



        /// <summary>
        /// Visibility of the minutes field
        /// </summary>
        public Visibility MinsVisibility
        {
            get => (Visibility)GetValue(MinsVisibilityProperty);
            set => SetValue(MinsVisibilityProperty, value);
        }

        /// <summary>
        /// Dependency Property for the Next Format
        /// </summary>
        public static readonly DependencyProperty NextFormatProperty =
            DependencyProperty.Register(nameof(NextFormat), typeof(string), typeof(DmsEntry),
            new PropertyMetadata("xxx"));

        /// <summary>
        /// Next Unit of measure when double-clicking on the format button
        /// </summary>
        public string NextFormat
        {
            get => (string)GetValue(NextFormatProperty);
            set => SetValue(NextFormatProperty, value);
        }

        /// <summary>
        /// Update Visibility and enabled based on the selected format
        /// </summary>
        private void UpdateFromSelection()
        {
            // The Id comparisons rely on the ordering Dms < Ddm < Deg, matching menu Tags 0, 1 and
            // 2: minutes are shown for Dms and Ddm, seconds only for Dms.
            MinsVisibility = SelectedFormat.Id < DMSEntry.AngleFormat.Deg.Id
                ? Visibility.Visible
                : Visibility.Collapsed;
            SecsVisibility = SelectedFormat.Id < DMSEntry.AngleFormat.Ddm.Id
                ? Visibility.Visible
                : Visibility.Collapsed;
            SelectedFormatName = SelectedFormat.ShortName;
            DdFormatRB.IsChecked = SelectedFormat.Id == DMSEntry.AngleFormat.Deg.Id;
            DmFormatRB.IsChecked = SelectedFormat.Id == DMSEntry.AngleFormat.Ddm.Id;
            DmsFormatRB.IsChecked = SelectedFormat.Id == DMSEntry.AngleFormat.Dms.Id;
        }

        /// <summary>
        /// SelectedIndex is -1 while the selection is cleared, which would index outside the list.
        /// </summary>
        private void DmsFormatCB_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DmsFormatCB.SelectedIndex < 0) return;
            SelectedFormat = AngleFormats[DmsFormatCB.SelectedIndex];
        }
        /// <summary>
        /// Each radio button fires this only when it becomes checked, so at most one of these
        /// assignments applies per call.
        /// </summary>
        private void DmsFormatButton_OnChecked(object sender, RoutedEventArgs e)
        {
            if (_isUpdating) return;

            if (DmsFormatRB.IsChecked.GetValueOrDefault()) SelectedFormat = DMSEntry.AngleFormat.Dms;
            if (DmFormatRB.IsChecked.GetValueOrDefault()) SelectedFormat = DMSEntry.AngleFormat.Ddm;
            if (DdFormatRB.IsChecked.GetValueOrDefault()) SelectedFormat = DMSEntry.AngleFormat.Deg;
        }

        /// <summary>
        /// The Tag must be a string index into AngleFormats; a missing or non-numeric Tag leaves
        /// the format unchanged.
        /// </summary>
        private void MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            if (int.TryParse((sender as MenuItem)?.Tag as string, out var id))
            {
                SelectedFormat = AngleFormats[id];
            }
        }

        /// <summary>
        /// The copied text follows the selected format, so pasting it back keeps the same
        /// representation.
        /// </summary>
        private void CopyMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            string text;

            var id = SelectedFormat.Id;
            if (id == DMSEntry.AngleFormat.Dms.Id)
            {
                text = Value.ToDmsString();
            }
            else if (id == DMSEntry.AngleFormat.Ddm.Id)
            {
                text = Value.ToDdmString();
            }
            else
            {
                // With "0" as the leading digit, a value of zero formats as "0" and 0.5 formats
                // as "0.5".
                text = Value.ToString("0.########");
            }

            ClipboardHelper.SetText(text);
        }

        private void PasteMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            if (Clipboard.ContainsText(TextDataFormat.Text))
            {
                // ParseAngle returning NaN marks text that could not be read, and the current
                // Value is then left as is.
                var pastedValue = Clipboard.GetText(TextDataFormat.Text).ParseAngle();

                if(!double.IsNaN(pastedValue))
                {
                    Value = pastedValue;
                }
            }
        }

        private void FormatButton_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ((ContextMenu)FindResource("ButtonDmsFormatMenu")).IsOpen = true;
        }
    }
}
