/*
 * Declares a user control with three dependency properties, IsSelected, IsSelectedBrush and
 * IsSelectedBrushThickness, that bindings and styles can set. The class only wraps them in CLR
 * properties and loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELREVEX.Views.Setup.MagArrayConfigurator;
/// <summary>
/// Interaction logic for NodeControl.xaml
/// </summary>
public partial class NodeControl : UserControl
{
    public static readonly DependencyProperty IsSelectedProperty =
        DependencyProperty.Register("IsSelected", typeof(bool), typeof(NodeControl), new PropertyMetadata(false));

    /// <summary>
    /// Defaults to yellow when nothing sets it.
    /// </summary>
    public static readonly DependencyProperty IsSelectedBrushProperty =
        DependencyProperty.Register("IsSelectedBrush", typeof(Brush), typeof(NodeControl), new PropertyMetadata(Brushes.Yellow));

    /// <summary>
    /// Typed as int with a default of 0, so bound values must be whole numbers.
    /// </summary>
    public static readonly DependencyProperty IsSelectedBrushThicknessProperty =
            DependencyProperty.Register("IsSelectedBrushThickness", typeof(int), typeof(NodeControl), new PropertyMetadata(0));

    /// <summary>
    /// WPF bindings call GetValue and SetValue directly, so logic added to these wrappers would not
    /// run for bound values.
    /// </summary>
    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    public Brush IsSelectedBrush
    {
        get => (Brush)GetValue(IsSelectedBrushProperty);
        set => SetValue(IsSelectedBrushProperty, value);
    }

    public int IsSelectedBrushThickness
    {
        get => (int)GetValue(IsSelectedBrushThicknessProperty);
        set => SetValue(IsSelectedBrushThicknessProperty, value);
    }


    public NodeControl()
    {
        InitializeComponent();
    }
}
