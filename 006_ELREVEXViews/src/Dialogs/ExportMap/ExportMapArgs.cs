/*
 * Holds the settings for a map image export and raises PropertyChanged when a setting changes to a
 * new value. The export dialogs listen to these events to keep Dpi and the pixel sizes in step.
 * The constructor sets 96 DPI, PNG, a font scale of 100 and an 800 by 800 pixel size.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Model.Annotations;

namespace ELREVEX.Views.Dialogs.ExportMap;

public class ExportMapArgs : INotifyPropertyChanged
{
    private const double DefaultFontScale = 100;
    private const double DefaultDpi = 96;

    public ExportMapArgs()
    {
        Dpi = DefaultDpi;
        ImageFormat = GeoImageFormats.png;
        FontScale = DefaultFontScale;
        // Because the sizes start square, a dialog that captures the aspect ratio on assignment
        // sees 1 unless the caller changes them first.
        PixelHeight = PixelWidth = 800;
    }

    private double _fontScale;
    public double FontScale
    {
        get => _fontScale;
        set
        {
            // Assigning the current value returns early and raises no event; the other setters
            // follow the same pattern.
            if (_fontScale == value) return;
            _fontScale = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Scale gets no default here and stays 0 until a caller sets it.
    /// </summary>
    private double _Scale;
    public double Scale
    {
        get => _Scale;
        set
        {
            if (_Scale == value) return;
            _Scale = value;
            OnPropertyChanged();
        }
    }

    private double _pixelWidth;
    public double PixelWidth
    {
        get => _pixelWidth;
        set
        {
            if (_pixelWidth == value) return;
            _pixelWidth = value;
            OnPropertyChanged();
        }
    }

    private double _pixelHeight;
    public double PixelHeight
    {
        get => _pixelHeight;
        set
        {
            if (_pixelHeight == value) return;
            _pixelHeight = value;
            OnPropertyChanged();
        }
    }

    private double _Dpi;
    public double Dpi
    {
        get => _Dpi;
        set
        {
            if (_Dpi == value) return;
            _Dpi = value;
            OnPropertyChanged();
        }
    }

    private GeoImageFormats _imageFormat;
    public GeoImageFormats ImageFormat
    {
        get => _imageFormat;
        set
        {
            if (_imageFormat == value) return;
            _imageFormat = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Plain auto-property, so changing it raises no PropertyChanged.
    /// </summary>
    public string SelectedPath { get; set; }

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        // Nothing is raised when there are no subscribers. CallerMemberName makes each setter
        // report its own property name.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
