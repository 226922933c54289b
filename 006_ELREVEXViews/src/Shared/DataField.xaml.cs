/*
 * Displays one labelled reading as a label, a value and a units text, each pushed into named child
 * text blocks by the change callbacks of the LabelText, DataText and UnitsText dependency
 * properties. Orientation only moves the label between left and right alignment. Three text styles
 * are looked up once at construction and swapped on the value and units blocks by the Loaded and
 * mouse handlers. A field that has a ContextMenu looks active and highlights under the pointer,
 * while one without it keeps the plain style.
 */
using System.Windows;
using System.Windows.Controls;

using Orientation = System.Windows.Controls.Orientation;

namespace ELREVEX.Views.Shared;

public partial class DataField : UserControl
{
    #region Members
    /// <summary>
    /// Resolved once in the constructor; TryFindResource yields null when a key is not found, and
    /// assigning a null Style leaves a text block with its default look.
    /// </summary>
    Style DataHighlightTextStyle;
    Style DataTextStyle;
    Style DataActiveTextStyle;
    #endregion

    #region Constructor
    public DataField()
    {
        InitializeComponent();

        // At this point the control has no parent yet, so the lookup reaches only its own
        // resources and those of the application.
        DataTextStyle = (Style)TryFindResource("StatusPanelDataTextStyle");
        DataActiveTextStyle = (Style)TryFindResource("StatusPanelDataActiveTextStyle");
        DataHighlightTextStyle = (Style)TryFindResource("StatusPanelDataHighlightTextStyle");

        // Styling waits for Loaded, by which time properties set in markup, such as ContextMenu,
        // have been applied.
        Loaded += DataField_Loaded;
    }
    #endregion

    #region Properties

    #region Orientation
    public Orientation Orientation
    {
        get { return (Orientation)GetValue(OrientationProperty); }
        set { SetValue(OrientationProperty, value); }
    }

    /// <summary>
    /// The default is Horizontal, and WPF does not raise the change callback for a default value,
    /// so the label keeps its markup alignment until Orientation is set to Vertical.
    /// </summary>
    public static readonly DependencyProperty OrientationProperty =
        DependencyProperty.Register(
        "Orientation", typeof(Orientation), typeof(DataField),
        new FrameworkPropertyMetadata(
            Orientation.Horizontal,
                 new PropertyChangedCallback(OnOrientationChanged)));

    static void OnOrientationChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        DataField ctrl = (DataField)d;
        var oldValue = (Orientation)e.OldValue;
        Orientation newValue = ctrl.Orientation;
        ctrl.OnOrientationChanged(oldValue, newValue);
    }
    protected virtual void OnOrientationChanged(Orientation oldOrientation, Orientation newOrientation)
    {
        // Horizontal puts the label at the left; Vertical right-aligns it.
        DataLabel.HorizontalAlignment = newOrientation == Orientation.Horizontal ? HorizontalAlignment.Left : HorizontalAlignment.Right;
    }
    #endregion

    #region DataTextBlock
    /// <summary>
    /// Wraps the generated field for the value block, so replacing it changes the block that
    /// DataText and the style handlers write to.
    /// </summary>
    public TextBlock DataTextBlock
    {
        get { return theDataText; }
        set { theDataText = value; }
    }
    #endregion

    #region DataText
    public string DataText
    {
        get { return (string)GetValue(DataTextProperty); }
        set { SetValue(DataTextProperty, value); }
    }
    public static readonly DependencyProperty DataTextProperty =
    DependencyProperty.Register("DataText", typeof(string), typeof(DataField),
            new FrameworkPropertyMetadata("",
            new PropertyChangedCallback(OnDataTextChanged)));

    static void OnDataTextChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        ((DataField)d).OnDataTextChanged(e);
    }
    protected virtual void OnDataTextChanged(DependencyPropertyChangedEventArgs e)
    {
        string newValue = (string)e.NewValue;
        // A missing value or the literal "NaN" shows "na" with the units cleared. For example,
        // DataText "NaN" gives "na" with no unit, and a later "12.5" shows "12.5" while the check
        // below copies UnitsText back.
        if (string.IsNullOrEmpty(newValue) || newValue=="NaN")
        {
            DataTextBlock.Text = "na";
            theUnitsText.Text = "";
        }
        else
        {
            DataTextBlock.Text = (string)e.NewValue;
            if (theUnitsText.Text != UnitsText)
            {
                theUnitsText.Text = UnitsText;
            }
        }
    }
    #endregion

    #region LabelText
    public string LabelText
    {
        get { return (string)GetValue(LabelTextProperty); }
        set { SetValue(LabelTextProperty, value); }
    }
    public static readonly DependencyProperty LabelTextProperty =
    DependencyProperty.Register("LabelText", typeof(string), typeof(DataField),
            new FrameworkPropertyMetadata("",
            new PropertyChangedCallback(OnLabelTextChanged)));

    static void OnLabelTextChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        ((DataField)d).OnLabelTextChanged(e);
    }
    protected virtual void OnLabelTextChanged(DependencyPropertyChangedEventArgs e)
    {
        DataLabel.Text = (string)e.NewValue;
    }
    #endregion

    #region UnitsText
    public string UnitsText
    {
        get { return (string)GetValue(UnitsTextProperty); }
        set { SetValue(UnitsTextProperty, value); }
    }
    public static readonly DependencyProperty UnitsTextProperty =
    DependencyProperty.Register("UnitsText", typeof(string), typeof(DataField),
            new FrameworkPropertyMetadata("",
            new PropertyChangedCallback(OnUnitsTextChanged)));

    static void OnUnitsTextChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        ((DataField)d).OnUnitsTextChanged(e);
    }
    protected virtual void OnUnitsTextChanged(DependencyPropertyChangedEventArgs e)
    {
        // Writes the units whenever UnitsText changes, without checking whether the value is
        // currently shown as "na".
        theUnitsText.Text = (string)e.NewValue;
    }
    #endregion

    #endregion

    #region Event Handlers

    #region Loaded
    private void DataField_Loaded(object sender, RoutedEventArgs e)
    {
        // Only a field with a ContextMenu gets the active style; the others keep whatever their
        // markup gave them.
        if (ContextMenu != null)
        {
            theDataText.Style = DataActiveTextStyle;
            theUnitsText.Style = DataActiveTextStyle;
        }
    }
    #endregion

    #region MouseEnter
    private void DataPanel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
        if (ContextMenu != null)
        {
            theDataText.Style = DataHighlightTextStyle;
            theUnitsText.Style = DataHighlightTextStyle;
        }
    }
    #endregion

    #region MouseLeave
    /// <summary>
    /// Restores the state that Loaded sets: the active style with a ContextMenu, the plain
    /// DataTextStyle otherwise, so removing the menu takes effect on the next pointer exit.
    /// </summary>
    private void DataPanel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
        if (ContextMenu != null)
        {
            theDataText.Style = DataActiveTextStyle;
            theUnitsText.Style = DataActiveTextStyle;
        }
        else
        {
            theDataText.Style = DataTextStyle;
            theUnitsText.Style = DataTextStyle;
        }
    }
    #endregion

    #endregion
}
