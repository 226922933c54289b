/*
 * Gives a XAML-defined view five bindable dependency properties: GPS presence, device name and
 * description, an image source path held as a string, and an options-visibility flag. Each
 * property follows the same pattern: a static change callback registered in metadata casts the
 * sender and forwards to a protected virtual instance hook, so a derived view can react to changes
 * by overriding that hook. The constructor must run InitializeComponent before any template
 * elements bound to these properties exist.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.SensorSelector
{
  public partial class StructureView
  {
    public StructureView()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The registered name matches the CLR wrapper so XAML bindings and setters resolve to it; it
    /// defaults to false and reports changes through OnHasGpsChanged.
    /// </summary>
    public static readonly DependencyProperty HasGpsProperty = DependencyProperty.Register("HasGps", typeof(bool), typeof(StructureView), new FrameworkPropertyMetadata(false, OnHasGpsChanged));

    /// <summary>
    /// The wrapper only forwards to GetValue and SetValue, and XAML and bindings read and write the
    /// dependency property directly, so logic added here would be bypassed.
    /// </summary>
    public bool HasGps
    {
      get { return (bool)GetValue(HasGpsProperty); }
      set { SetValue(HasGpsProperty, value); }
    }

    /// <summary>
    /// The cast to StructureView holds because this callback is registered in metadata owned by
    /// StructureView; WPF calls it only when the effective value changes, not on every set.
    /// </summary>
    private static void OnHasGpsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((StructureView)d).OnHasGpsChanged(e);
    }

    /// <summary>
    /// Empty by default; a derived view overrides this to respond, reading the old and new values
    /// from e.
    /// </summary>
    protected virtual void OnHasGpsChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// String properties default to an empty string rather than null, so bound text starts out
    /// blank.
    /// </summary>
    public static readonly DependencyProperty DeviceDescriptionProperty = DependencyProperty.Register("DeviceDescription", typeof(string), typeof(StructureView), new FrameworkPropertyMetadata("", OnDeviceDescriptionChanged));
    public string DeviceDescription
    {
      get { return (string)GetValue(DeviceDescriptionProperty); }
      set { SetValue(DeviceDescriptionProperty, value); }
    }

    private static void OnDeviceDescriptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((StructureView)d).OnDeviceDescriptionChanged(e);
    }

    protected virtual void OnDeviceDescriptionChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    public static readonly DependencyProperty DeviceNameProperty = DependencyProperty.Register("DeviceName", typeof(string), typeof(StructureView), new FrameworkPropertyMetadata("", OnDeviceNameChanged));
    public string DeviceName
    {
      get { return (string)GetValue(DeviceNameProperty); }
      set { SetValue(DeviceNameProperty, value); }
    }

    private static void OnDeviceNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((StructureView)d).OnDeviceNameChanged(e);
    }

    protected virtual void OnDeviceNameChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// The path is kept as a plain string; any conversion to an image happens wherever it is bound.
    /// </summary>
    public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(string), typeof(StructureView), new FrameworkPropertyMetadata("", OnImageSourceChanged));
    public string ImageSource
    {
      get { return (string)GetValue(ImageSourceProperty); }
      set { SetValue(ImageSourceProperty, value); }
    }

    private static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((StructureView)d).OnImageSourceChanged(e);
    }

    protected virtual void OnImageSourceChanged(DependencyPropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// Unlike HasGps, this flag defaults to true, so options show unless a binding or setter turns
    /// them off.
    /// </summary>
    public static readonly DependencyProperty ShowOptionsProperty = DependencyProperty.Register("ShowOptions", typeof(bool), typeof(StructureView), new FrameworkPropertyMetadata(true, OnShowOptionsChanged));
    public bool ShowOptions
    {
      get { return (bool)GetValue(ShowOptionsProperty); }
      set { SetValue(ShowOptionsProperty, value); }
    }

    private static void OnShowOptionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((StructureView)d).OnShowOptionsChanged(e);
    }

    protected virtual void OnShowOptionsChanged(DependencyPropertyChangedEventArgs e)
    {
    }
  }
}
