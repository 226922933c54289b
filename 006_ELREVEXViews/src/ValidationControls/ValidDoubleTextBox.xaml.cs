using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Text.RegularExpressions;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Views.Bindings;
using ELREVEX.Views.Validation;
using ELREVEX.Views.ValidationRules;

namespace ELREVEX.Views.ValidationControls;

/// <summary>
/// Interaction logic for ValidDoubleTextBox.xaml
/// </summary>
public partial class ValidDoubleTextBox : TextBox, IValidationControl
{
    /// <summary>
    /// Min and Max are copied into a DoubleRangeRule once, on Loaded, so later changes do not reach
    /// that rule.
    /// </summary>
    public static readonly DependencyProperty MinProperty = 
        DependencyProperty.Register(nameof(Min), typeof(double), typeof(ValidDoubleTextBox),
            new PropertyMetadata(double.MinValue));

    public double Min
    {
        get => (double)GetValue(MinProperty);
        set => SetValue(MinProperty, value);
    }

    public static readonly DependencyProperty MaxProperty =
        DependencyProperty.Register(nameof(Max), typeof(double), typeof(ValidDoubleTextBox),
            new PropertyMetadata(double.MaxValue));

    public double Max
    {
        get => (double)GetValue(MaxProperty);
        set => SetValue(MaxProperty, value);
    }

    public static readonly DependencyProperty RestrictInputProperty = 
        DependencyProperty.Register(nameof(RestrictInput), typeof(bool), typeof(ValidDoubleTextBox),
            new PropertyMetadata(false));

    public bool RestrictInput
    {
        get => (bool)GetValue(RestrictInputProperty);
        set => SetValue(RestrictInputProperty, value);
    }

    /// <summary>
    /// Typed text arrives a character at a time, so each character that can be part of a double
    /// passes: digits, signs, decimal or group separators and the exponent mark.
    /// </summary>
    private Regex _numericRegex = new Regex("^[-+0-9.,eE]+$");
    /// <summary>
    /// Two decimals by default, so 3.14159 shows as "3.14". On Loaded this is replaced by the
    /// binding's StringFormat.
    /// </summary>
    private string _format = "F2";

    public ValidDoubleTextBox()
    {
        InitializeComponent();
        IsVisibleChanged += ValidDoubleTextBox_IsVisibleChanged;
    }

    /// <summary>
    /// Want to re-format in case we are hidden and our format has changed
    /// </summary>
    private void ValidDoubleTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Reformats when shown again, in case the value or format changed while the control was
        // hidden.
        FormatText();
    }

    private void NumericTextBox_OnLoaded(object sender, RoutedEventArgs e)
    {
        Binding mainTextBinding = BindingOperations.GetBinding(MainTextBox, TextBox.TextProperty); ;
        if (mainTextBinding != null)
        {
            // Validate pushes to the source itself, and any automatic trigger would update the
            // source outside that path.
            if (mainTextBinding.UpdateSourceTrigger != UpdateSourceTrigger.Explicit)
            {
                throw new Exception("UpdateSourceTrigger must be set to Explicit");
            }
            if ( mainTextBinding.StringFormat != null)
            {
                // Strips the composite wrapper, so "{0:F3}" gives "F3". A format without the
                // wrapper is used as it stands.
                _format = mainTextBinding!.StringFormat.Replace("{0:", "").Replace("}","").Trim();
            }
            // Existing rules are replaced, so rules declared in XAML on this binding are dropped.
            mainTextBinding.ValidationRules.Clear();
            mainTextBinding.ValidationRules.Add(new RequiredFieldRule());
            // RawProposedValue runs the range check on the typed text, before conversion to the
            // source type.
            mainTextBinding!.ValidationRules.Add(new DoubleRangeRule { Min = Min, Max = Max, ValidationStep = ValidationStep.RawProposedValue });
            FormatText();
        }
    }

    /// <summary>
    /// Ignore any characters that cant be converted into a double
    /// </summary>
    private void MainTextBox_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (RestrictInput && !_numericRegex.IsMatch(e.Text))
        {
            MainTextBox.Text = MainTextBox.Text;
            e.Handled = true;
        }
    }

    private void NumericTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        // Runs on every keystroke, so errors show while typing rather than only on focus loss.
        Validate();
    }

    private void NumericTextBox_OnLostFocus(object sender, RoutedEventArgs e)
    {
        // Formatting waits for focus loss so the text is not rewritten mid-entry.
        FormatText();
    }

    /// <summary>
    /// Re-validate data off the TextBox.Text because, the text may have leading zeroes or something. If we get messages about
    /// source updated, we will ignore them.
    /// </summary>
    private void Validate()
    {
        // Without a DataContext nothing is validated. A DataContext that does not implement
        // IValidationControl throws.
        if (DataContext == null)
        {
            return;
        }

        var validationControl = DataContext as IValidationControl;
        if (validationControl == null)
        {
            throw new Exception($"Data Context must implement {typeof (IValidationControl)}");
        }

        //get the binding expression for the Control behind
        var bindingExpression = MainTextBox.GetBindingExpression(TextBox.TextProperty);
        if (bindingExpression == null)
        {
            return;
        }

        if (double.TryParse(Text, out double newDoubleValue))
        {
            var boundValue = bindingExpression.GetValue<double>();  
            // Skips the update when the text parses to the bound value but is written differently,
            // e.g. "1.50" against 1.5, and no error is showing.
            if (newDoubleValue == boundValue && Text != boundValue.ToString() && !bindingExpression.HasError)
            {
                return;
            }
        }

        // TextChanged is detached and the text and caret saved, so restoring them after
        // UpdateSource does not call Validate again.
        TextChanged -= NumericTextBox_OnTextChanged;
        var text = Text;
        var index = CaretIndex;
        //this is the key. send our new text off to ValidationRule validation, UpdateSource will call RequiredFieldRule.Validate and DoubleRangeRule.Validate
        bindingExpression.UpdateSource(); 
        // Copies the binding's error state, after the rules ran, onto the DataContext.
        validationControl.HasErrors = bindingExpression.HasError;

        Text = text;
        CaretIndex = index;
        TextChanged += NumericTextBox_OnTextChanged;
    }

    private void FormatText()
    {
        try
        {
            if (double.TryParse(Text, out double val))
            {
                TextChanged -= NumericTextBox_OnTextChanged;
                // Only text that parses is reformatted, and invalid text stays as typed. An
                // invalid _format makes ToString throw, and the exception is logged.
                Text = val.ToString(_format);
                TextChanged += NumericTextBox_OnTextChanged;
            }
        }
        catch (Exception e)
        {
            Logger.WriteLine(e.Message, LogCategory.Error);
        }
    }

    public bool HasErrors { get; set; }

    private void ValidDoubleTextBox_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (sender is TextBox textBox)
        {
            // A double-click selects the whole value rather than a single word.
            textBox.SelectAll();
        }
    }
}
