/*
 * Text box for integer entry that validates each edit through its binding and passes the result to
 * its data context. On load it requires the Text binding to use an explicit update trigger, and it
 * replaces that binding's rules with a required-field rule and an IntRangeRule built from Min and
 * Max. Each text change then pushes the text to the source by hand and copies the binding's error
 * state into the data context's HasErrors. When RestrictInput is set, typed input must start with
 * a digit, optionally after a sign, or be a lone sign. On losing focus or changing visibility,
 * parsable text is rewritten in plain int form, so "007" becomes "7".
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Views.Bindings;
using ELREVEX.Views.Validation;
using ELREVEX.Views.ValidationRules;

namespace ELREVEX.Views.ValidationControls;

public partial class ValidIntegerTextBox : IValidationControl
{
    public static readonly DependencyProperty MinProperty = DependencyProperty.Register("Min", typeof(int), typeof(ValidIntegerTextBox), new PropertyMetadata(int.MinValue));
    public static readonly DependencyProperty MaxProperty = DependencyProperty.Register("Max", typeof(int), typeof(ValidIntegerTextBox), new PropertyMetadata(int.MaxValue));
    public static readonly DependencyProperty RestrictInputProperty = DependencyProperty.Register("RestrictInput", typeof(bool), typeof(ValidIntegerTextBox), new PropertyMetadata(false));

    public int Min
    {
        get { return (int) GetValue(MinProperty); }
        set { SetValue(MinProperty, value); }
    }

    public int Max
    {
        get { return (int) GetValue(MaxProperty); }
        set { SetValue(MaxProperty, value); }
    }

    public bool RestrictInput
    {
        get { return (bool) GetValue(RestrictInputProperty); }
        set { SetValue(RestrictInputProperty, value); }
    }

    private Regex _numericRegex = new(@"^[-+]?[0-9]+");

    public ValidIntegerTextBox()
    {
        InitializeComponent();

        IsVisibleChanged += ValidIntegerTextBox_IsVisibleChanged;
    }

    private void ValidIntegerTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        FormatText();
    }

    private void NumericTextBox_OnLoaded(object sender, RoutedEventArgs e)
    {
        var mainTextBinding = BindingOperations.GetBinding(MainTextBox, TextProperty);
        if (mainTextBinding is null) return;
        if (mainTextBinding.UpdateSourceTrigger != UpdateSourceTrigger.Explicit)
        {
            throw new Exception("UpdateSourceTrigger must be set to Explicit");
        }

        mainTextBinding.ValidationRules.Clear();
        mainTextBinding.ValidationRules.Add(new RequiredFieldRule());
        // Min and Max are copied into the rule once here, so later changes to either property do
        // not reach it.
        mainTextBinding.ValidationRules.Add(new IntRangeRule
        {
            Min = Min,
            Max = Max,
            ValidationStep = ValidationStep.RawProposedValue,
        });
        FormatText();
    }

    private void MainTextBox_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (!RestrictInput || _numericRegex.IsMatch(e.Text) || e.Text is "-" or "+") return;
        MainTextBox.Text = MainTextBox.Text;
        e.Handled = true;
    }

    private void NumericTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        Validate();
    }

    private void NumericTextBox_OnLostFocus(object sender, RoutedEventArgs e)
    {
        FormatText();
    }

    private void Validate()
    {
        if (DataContext is null) return;
        if (DataContext is not IValidationControl validationControl)
            throw new Exception($"Data Context must implement {typeof(IValidationControl)}");

        var bindingExpression = MainTextBox.GetBindingExpression(TextProperty);
        if (bindingExpression is null) return;

        if (int.TryParse(Text, out var parsedValue))
        {
            var value = bindingExpression.GetValue<int>();
            // The update is skipped when the text parses to the bound value but is spelled
            // differently, such as "05" against 5, and the binding has no error; such text is left
            // in place and is not pushed.
            if (parsedValue == value && Text != value.ToString() && !bindingExpression.HasError) return;
        }

        // The handler is detached while the source updates and the text is restored, so that
        // writing Text back does not re-enter Validate.
        TextChanged -= NumericTextBox_OnTextChanged;

        var text = Text;
        var caret = CaretIndex;

        bindingExpression.UpdateSource();
        validationControl.HasErrors = bindingExpression.HasError;

        // The text and caret read before the update are written back, which keeps the user's
        // typing and caret position.
        Text = text;
        CaretIndex = caret;

        TextChanged += NumericTextBox_OnTextChanged;
    }

    private void FormatText()
    {
        try
        {
            // Unparsable text, including empty text, is left as typed.
            if (!int.TryParse(Text, out var intValue))
            {
                return;
            }
            TextChanged -= NumericTextBox_OnTextChanged;
            Text = intValue.ToString();
            TextChanged += NumericTextBox_OnTextChanged;
        }
        catch (Exception ex)
        {
            Logger.WriteLine(ex.Message, LogCategory.Error);
        }
    }

    public bool HasErrors { get; set; }
}
