/*
 * Displays a labelled diagnostic reading whose value, label and units are pushed into named child
 * text blocks by dependency-property change callbacks. When the control has a ContextMenu, a units
 * change bolds the value and label and gives the border a white brush. The mouse handlers then
 * switch that border between dark orange under the pointer and white after the pointer leaves.
 * Only a null or empty value is replaced by "na" here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ELREVEX.Views.Shared;

public partial class DiagDataField : UserControl
{
    #region Constructor
    public DiagDataField()
    {
        InitializeComponent();

        // Subscribed in code for every instance; both handlers do nothing unless a ContextMenu is
        // set when the event fires.
        this.MouseEnter += DiagDataField_MouseEnter;
        this.MouseLeave += DiagDataField_MouseLeave;
    }

    #endregion

    #region Properties

    #region DataTextBlock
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
    DependencyProperty.Register("DataText", typeof(string), typeof(DiagDataField),
            new FrameworkPropertyMetadata("",
            new PropertyChangedCallback(OnDataTextChanged)));

    static void OnDataTextChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        ((DiagDataField)d).OnDataTextChanged(e);
    }
    protected virtual void OnDataTextChanged(DependencyPropertyChangedEventArgs e)
    {
        // Null or empty shows "na" and clears the units. Any other text, including "NaN", is shown
        // as given, and the units are restored from UnitsText if they differ.
        if (string.IsNullOrEmpty((string)e.NewValue))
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

    #region ShowLabel
    public bool ShowLabel
    {
        get { return (bool)GetValue(ShowLabelProperty); }
        set { SetValue(ShowLabelProperty, value); }
    }
    public static readonly DependencyProperty ShowLabelProperty =
    DependencyProperty.Register("ShowLabel", typeof(bool), typeof(DiagDataField),
            new FrameworkPropertyMetadata(true,
            new PropertyChangedCallback(OnShowLabelChanged)));

    static void OnShowLabelChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        DiagDataField ctrl = (DiagDataField)d;
        var oldValue = (bool)e.OldValue;
        bool newValue = ctrl.ShowLabel;
        ctrl.OnShowLabelChanged(oldValue, newValue);
    }
    protected virtual void OnShowLabelChanged(bool oldShowLabel, bool newShowLabel)
    {
    }
    #endregion

    #region LabelText
    public string LabelText
    {
        get { return (string)GetValue(LabelTextProperty); }
        set { SetValue(LabelTextProperty, value); }
    }
    public static readonly DependencyProperty LabelTextProperty =
    DependencyProperty.Register("LabelText", typeof(string), typeof(DiagDataField),
            new FrameworkPropertyMetadata("",
            new PropertyChangedCallback(OnLabelTextChanged)));

    static void OnLabelTextChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        ((DiagDataField)d).OnLabelTextChanged(e);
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
    DependencyProperty.Register("UnitsText", typeof(string), typeof(DiagDataField),
            new FrameworkPropertyMetadata("",
            new PropertyChangedCallback(OnUnitsTextChanged)));

    static void OnUnitsTextChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        ((DiagDataField)d).OnUnitsTextChanged(e);
    }
    protected virtual void OnUnitsTextChanged(DependencyPropertyChangedEventArgs e)
    {
        // The ContextMenu check runs only here, so the bold look needs the menu to be assigned
        // before UnitsText changes. WPF skips the callback while the value stays at its default
        // "", so a field whose UnitsText is never set to another value never gets the bold look.
        theUnitsText.Text = (string)e.NewValue;

        if (ContextMenu != null)
        {
            DataTextBlock.FontWeight = FontWeights.Bold;
            DataLabel.FontWeight = FontWeights.Bold;
            bg.BorderBrush = Brushes.White;
        }
    }
    #endregion

    #endregion

    #region Event Handlers
    #region MouseLeave
    private void DiagDataField_MouseLeave(object sender, MouseEventArgs e)
    {
        if (ContextMenu != null)
        {
            // Returns the border to the white brush set when the units were applied; without a
            // ContextMenu the border is left untouched.
            bg.BorderBrush = Brushes.White;
        }
    }
    #endregion

    #region MouseEnter
    private void DiagDataField_MouseEnter(object sender, MouseEventArgs e)
    {
        if (ContextMenu != null)
        {
            // Hover colour, applied only to fields with a ContextMenu and undone by the white
            // reset in MouseLeave.
            bg.BorderBrush = Brushes.DarkOrange;
        }
    }
    #endregion

    #endregion
}
