/*
 * A read-only view of a 3D offset whose XAML binds to the control's own X, Y and Z properties
 * through a self DataContext. SetOffset stores the offset and copies its three components into
 * those properties, so the display refreshes.
 */
using System.Windows;
using System.Windows.Controls;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Analysis;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Views.Analysis;

/// <summary>
/// Interaction logic for OffsetViewer.xaml
/// </summary>
public partial class OffsetViewer
{
    public static readonly DependencyProperty OffsetXProperty = DependencyProperty.Register(
        nameof(OffsetX), typeof(double), typeof(OffsetViewer), new PropertyMetadata(0.0)
    );

    public static readonly DependencyProperty OffsetYProperty = DependencyProperty.Register(
        nameof(OffsetY), typeof(double), typeof(OffsetViewer), new PropertyMetadata(0.0)
    );

    public static readonly DependencyProperty OffsetZProperty = DependencyProperty.Register(
        nameof(OffsetZ), typeof(double), typeof(OffsetViewer), new PropertyMetadata(0.0)
    );

    /// <summary>
    /// Stays null until SetOffset is called; after that the setter never leaves it null.
    /// </summary>
    private Offset3D? _offset;

    public OffsetViewer() {
        InitializeComponent();
        DataContext = this;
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

    protected Offset3D? Offset {
        get => _offset;
        set {
            _offset = value;
            // A null offset becomes a new default Offset3D, so the component copies below always
            // have a source.
            if (_offset == null) {
                _offset = new Offset3D();
            }
            OffsetX = _offset.X;
            OffsetY = _offset.Y;
            OffsetZ = _offset.Z;
        }
    }
    /// <summary>
    /// The offset is copied into the dependency properties when passed in, so later changes to the
    /// same Offset3D object are not shown until SetOffset is called again.
    /// </summary>
    public void SetOffset(Offset3D? offset) {
        if (offset == null) {
            Offset = new Offset3D();
        }
        Offset = offset;
    }
}
