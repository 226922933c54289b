using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELREVEX.Views.Setup;

/// <summary>
/// Shows the status of a single terminal link
/// </summary>
public partial class LinkStatusIndicator : UserControl
{
  #region Construction and Destruction ======================================

  public LinkStatusIndicator()
  {
    InitializeComponent();
    // The control is its own DataContext so the XAML bindings resolve to its dependency
    // properties; a DataContext set from outside would break them.
    DataContext = this;
  }

  #endregion

  #region Properties ========================================================

  /// <summary>
  /// Gets and sets the brush used on the ellipse that's the status indicator
  /// </summary>
  public Brush StatusBrush
  {
    get => (Brush)GetValue(StatusBrushProperty);
    set => SetValue(StatusBrushProperty, value);
  }
  /// <summary>
  /// The default brush is created once in the metadata and shared by every instance that does not
  /// set its own.
  /// </summary>
  public static readonly DependencyProperty StatusBrushProperty =
    DependencyProperty.Register
      (
      "StatusBrush", typeof(Brush), typeof(LinkStatusIndicator),
      new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Black))
      );

  /// <summary>
  /// Gets and sets the text within the LinkStatusTextBox
  /// </summary>
  public string StatusText
  {
    get => (string)GetValue(StatusTextProperty);
    set => SetValue(StatusTextProperty, value);
  }
  /// <summary>
  /// Shows "..." until a status is supplied.
  /// </summary>
  public static readonly DependencyProperty StatusTextProperty =
    DependencyProperty.Register("StatusText", typeof(string), typeof(LinkStatusIndicator), new FrameworkPropertyMetadata("..."));

  /// <summary>
  /// Gets and sets the text of the LinkNameTextBox
  /// </summary>
  public string LinkNameText
  {
    get => (string)GetValue(LinkNameTextProperty);
    set => SetValue(LinkNameTextProperty, value);
  }
  public static readonly DependencyProperty LinkNameTextProperty =
    DependencyProperty.Register("LinkNameText", typeof(string), typeof(LinkStatusIndicator), new FrameworkPropertyMetadata(""));

  /// <summary>
  /// Gets and sets the Style applied to the status text
  /// </summary>
  public Style StatusTextStyle
  {
    get => (Style)GetValue(StatusTextStyleProperty);
    set => SetValue(StatusTextStyleProperty, value);
  }
  public static readonly DependencyProperty StatusTextStyleProperty =
    DependencyProperty.Register
      ("StatusTextStyle", typeof(Style), typeof(LinkStatusIndicator),
      new FrameworkPropertyMetadata(null, OnStatusTextStyleChanged)
      );
  /// <summary>
  /// Forwards the static callback to a virtual per-instance hook so subclasses can react to style
  /// changes; the base does nothing.
  /// </summary>
  private static void OnStatusTextStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
      ((LinkStatusIndicator)d).OnStatusTextStyleChanged(e);
  protected virtual void OnStatusTextStyleChanged(DependencyPropertyChangedEventArgs e) { }

  /// <summary>
  /// Gets and sets the Style applied to the link name text
  /// </summary>
  public Style LinkNameTextStyle
  {
    get => (Style)GetValue(LinkNameTextStyleProperty);
    set => SetValue(LinkNameTextStyleProperty, value);
  }
  public static readonly DependencyProperty LinkNameTextStyleProperty =
    DependencyProperty.Register
      ("LinkNameTextStyle", typeof(Style), typeof(LinkStatusIndicator),
      new FrameworkPropertyMetadata(
      null, FrameworkPropertyMetadataOptions.None,
      new PropertyChangedCallback(OnLinkNameTextStyleChanged))
      );
  private static void OnLinkNameTextStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
      ((LinkStatusIndicator)d).OnLinkNameTextStyleChanged(e);
  protected virtual void OnLinkNameTextStyleChanged(DependencyPropertyChangedEventArgs e) { }

  #endregion

  #region Events ============================================================

  /// <summary>
  /// The "Change" button has been clicked
  /// </summary>
  public event RoutedEventHandler ClickChangeButton;

  /// <summary>
  /// The button is passed as sender, not this control, so handlers see which button was pressed.
  /// </summary>
  private void ChangeButton_Click(object sender, RoutedEventArgs e)
  {
    ClickChangeButton?.Invoke(sender, e);
  }

  /// <summary>
  /// The "Monitor" button has been clicked
  /// </summary>
  public event RoutedEventHandler ClickMonitorButton;

  private void MonitorButton_Click(object sender, RoutedEventArgs e)
  {
    ClickMonitorButton?.Invoke(sender, e);
  }

  #endregion
}
