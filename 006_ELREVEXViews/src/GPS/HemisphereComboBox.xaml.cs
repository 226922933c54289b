/*
 * Exposes a single IsNorth flag as a dependency property so the hemisphere choice can be bound
 * from outside the control.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.GPS;

/// <summary>
/// Interaction logic for HemisphereComboBox.xaml
/// </summary>
public partial class HemisphereComboBox : UserControl
{
    public HemisphereComboBox()
    {
        InitializeComponent();
    }

    public bool IsNorth
    {
        get => (bool)GetValue(IsNorthProperty);
        set => SetValue(IsNorthProperty, value);
    }

    /// <summary>
    /// Defaults to north and binds two-way without the binding asking for it, so a selection inside
    /// the control flows back to the bound source.
    /// </summary>
    public static readonly DependencyProperty IsNorthProperty
        = DependencyProperty.Register(
            nameof(IsNorth),
            typeof(bool),
            typeof(HemisphereComboBox),
            new FrameworkPropertyMetadata(
                true,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnIsNorthChanged));

    /// <summary>
    /// Forwards each change to the virtual instance hook, which is empty here and left for
    /// subclasses.
    /// </summary>
    private static void OnIsNorthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        HemisphereComboBox control = (HemisphereComboBox)d;
        bool oldValue = (bool)e.OldValue;
        bool newValue = control.IsNorth;
        control.OnIsNorthChanged(oldValue, newValue);
    }

    protected virtual void OnIsNorthChanged(bool oldIsNorth, bool newIsNorth) { }
}
