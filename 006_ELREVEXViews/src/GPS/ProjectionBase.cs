using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Geodesy;

namespace ELREVEX.Views.GPS;

/// <summary>
/// State shared by the map projections: the scale (units per pixel, the unit set by the
/// projection), its allowed range, the origin (the geo point at the plot's top-left pixel) and the
/// pixel offset derived from them. Changing Scale or Origin recomputes the offset and raises
/// PropertyChanged.
/// </summary>
public abstract class ProjectionBase : INotifyPropertyChanged
{
    private double _scale = 1;
    private GeoPoint _origin = new GeoPoint(0, 0);
    private Point _offset;

    public event PropertyChangedEventHandler PropertyChanged;

    public ProjectionTypes ProjectionType { get; protected set; }

    public double MinScale { get; set; }

    public double MaxScale { get; set; }

    public double Scale
    {
        get => _scale;
        set
        {
            if (_scale == value) return;
            _scale = value;
            UpdateOffset();
            OnPropertyChanged();
        }
    }

    public GeoPoint Origin
    {
        get => _origin;
        set
        {
            _origin = value;
            UpdateOffset();
            OnPropertyChanged();
        }
    }

    public Point Offset
    {
        get => _offset;
        protected set
        {
            _offset = value;
            OnPropertyChanged();
        }
    }

    public abstract double MetersPerPixel { get; }

    public double MetersToPixels(double metres) => metres / MetersPerPixel;

    public double PixelsToMeters(double pixels) => pixels * MetersPerPixel;

    /// <summary>
    /// Puts the origin at the given latitude and longitude.
    /// </summary>
    public void Initialize(double lat = 0, double lon = 0)
    {
        Origin = new GeoPoint(lat, lon);
    }

    /// <summary>
    /// Sets Offset so that Origin lands on pixel (0, 0) at the current Scale.
    /// </summary>
    protected abstract void UpdateOffset();

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
