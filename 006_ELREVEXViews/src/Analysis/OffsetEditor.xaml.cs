/*
 * An editor that lets the user pick a 3D offset either from a list of slots or by typing custom X,
 * Y and Z values. The XAML binds to the control's own properties because DataContext is set to the
 * control itself. SetOffset stores an offset, copies its components into the editable values and
 * checks the slot radio button when a slot has the same offset. Otherwise it checks the custom
 * button. GetOffset reads the result back from the custom values or the selected slot, depending
 * on UseCustomOffset. The slot list only appears when there are at least two slots.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ELREVEX.Infrastructure.Analysis;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Views.Analysis;

/// <summary>
/// Interaction logic for OffsetEditor.xaml
/// </summary>
public partial class OffsetEditor
{
    public static readonly DependencyProperty SelectedSlotProperty = DependencyProperty.Register(
        nameof(SelectedSlot), typeof(Slot), typeof(OffsetEditor), new PropertyMetadata(new Slot(0, 0, 0) { Name = "Default" })
    );

    public static readonly DependencyProperty UseCustomOffsetProperty = DependencyProperty.Register(
        nameof(UseCustomOffset), typeof(bool), typeof(OffsetEditor), new PropertyMetadata(true)
    );

    public static readonly DependencyProperty SlotsVisibilityProperty = DependencyProperty.Register(
        nameof(SlotsVisibility), typeof(Visibility), typeof(OffsetEditor), new PropertyMetadata(Visibility.Visible)
    );

    public static readonly DependencyProperty OffsetXProperty = DependencyProperty.Register(
        nameof(OffsetX), typeof(double), typeof(OffsetEditor), new PropertyMetadata(0.0)
    );

    public static readonly DependencyProperty OffsetYProperty = DependencyProperty.Register(
        nameof(OffsetY), typeof(double), typeof(OffsetEditor), new PropertyMetadata(0.0)
    );

    public static readonly DependencyProperty OffsetZProperty = DependencyProperty.Register(
        nameof(OffsetZ), typeof(double), typeof(OffsetEditor), new PropertyMetadata(0.0)
    );

    /// <summary>
    /// Stays null until SetOffset is called; after that the setter never leaves it null.
    /// </summary>
    private Offset3D? _offset;
    private List<Slot> _slots = [];

    public OffsetEditor() {
        InitializeComponent();
        // Binding to the control itself lets the XAML reach SelectedSlot, SlotsVisibility and the
        // offset components without a separate view model.
        DataContext = this;
        Loaded += OffsetEditor_Loaded;
    }

    private void OffsetEditor_Loaded(object sender, RoutedEventArgs e) {
        // Slots may be assigned before the control loads, so the slot view is applied again once
        // the visual tree is ready.
        SetSlotsView();
    }

    public List<Slot> Slots {
        get => _slots;
        set {
            _slots = value;
            SetSlotsView();
        }
    }

    protected Offset3D? Offset {
        get => _offset;
        set {
            _offset = value;
            // A null offset is replaced by a new default Offset3D, so the X, Y and Z copies below
            // always have a source.
            if (_offset == null) {
                _offset = new Offset3D();
            }
            OffsetX = _offset.X;
            OffsetY = _offset.Y;
            OffsetZ = _offset.Z;
        }
    }
    public void SetOffset(Offset3D? offset) {
        if (offset == null) {
            Offset = new Offset3D();
        }
        Offset = offset;
        // The stored offset is matched against the slots after every set, so the radio buttons
        // follow the new value.
        SelectSlotByOffset();
    }

    private void SelectSlotByOffset() {
        // With zero or one slot there is no real choice, so the custom radio button is always
        // checked.
        if (Slots is { Count: > 1 }) {
            // SelectedSlot becomes the first slot whose offset Equals the stored one, or null when
            // none match.
            SelectedSlot = Slots.FirstOrDefault(s => s.Offset.Equals(Offset));
            if (SelectedSlot == null) {
                UseCustomOffsetRB.IsChecked = true;
            }
            else {
                UseSlotRB.IsChecked = true;
            }
        }
        else {
            UseCustomOffsetRB.IsChecked = true;
            UseSlotRB.IsChecked = false;
        }
    }

    private void SetSlotsView() {
        // A null, empty or one-item list hides the slot area and leaves the grid's items
        // unchanged.
        if (_slots is not { Count: > 1 }) {
            SlotsVisibility = Visibility.Collapsed;
        }
        else {
            SlotGrid.ItemsSource = _slots;
            // The first slot is selected by default and is replaced below when an offset has
            // already been set.
            SelectedSlot = _slots[0];
            SlotsVisibility = Visibility.Visible;
        }
        if (Offset != null) {
            SelectSlotByOffset();
        }
    }

    public Slot? SelectedSlot {
        get => (Slot?)GetValue(SelectedSlotProperty);
        set => SetValue(SelectedSlotProperty, value);
    }

    public bool UseCustomOffset {
        get => (bool)GetValue(UseCustomOffsetProperty);
        set => SetValue(UseCustomOffsetProperty, value);
    }

    public Visibility SlotsVisibility {
        get => (Visibility)GetValue(SlotsVisibilityProperty);
        set => SetValue(SlotsVisibilityProperty, value);
    }

    public double OffsetX {
        get => (double)GetValue(OffsetXProperty);
        set => SetValue(OffsetXProperty, value);
    }

    public double OffsetY {
        get => (double)GetValue(OffsetYProperty);
        set => SetValue(OffsetYProperty, value);
    }

    public double OffsetZ {
        get => (double)GetValue(OffsetZProperty);
        set => SetValue(OffsetZProperty, value);
    }

    public Offset3D? GetOffset() {
        // A custom result is a new Offset3D built from the edited values. A slot result is a copy,
        // so callers can change it without touching the slot. The result is null when slot mode
        // has no selection.
        return UseCustomOffset ? new Offset3D(OffsetX, OffsetY, OffsetZ) : SelectedSlot?.Offset.Copy();
    }

    private void SlotGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
        // Clearing the grid selection switches back to custom mode, and picking a slot leaves
        // custom mode.
        UseCustomOffset = SelectedSlot == null;
    }

    private void UseCustomOffsetRB_OnChecked(object sender, RoutedEventArgs e) {
        // The selection is cleared only when UseCustomOffset is already true; otherwise the
        // current slot is kept.
        SelectedSlot = UseCustomOffset
            ? null
            : SelectedSlot;
    }

    private void UseSlotRB_OnChecked(object sender, RoutedEventArgs e) {
        // Switching to slot mode with nothing selected picks the first slot, or leaves
        // SelectedSlot null when Slots is null or empty.
        SelectedSlot ??= Slots?.FirstOrDefault();
    }
}
