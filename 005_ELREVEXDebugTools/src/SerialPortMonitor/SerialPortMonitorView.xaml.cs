/*
 * Presents a serial port monitor as a terminal: a log list showing sent and received text, and an
 * input box that sends text to the presentation model held in DataContext. Incoming text flows
 * through LogSentData and LogRecdData into AddLine or AppendToLastLine. Those methods share
 * EndedOnLineBreak and two timestamps to decide whether a chunk starts a new line, trim the list
 * to a buffer limit, and either follow the bottom or restore the scroll offset captured in the
 * Loaded handler. Key presses in the log list are turned into characters and sent one at a time
 * through Model.SendKeyStroke. The input box sends whole lines, keeps a history, and routes lines
 * starting with "//" to the log instead. The remaining handlers cover copying, focus border
 * colours, settings, log file naming and warnings.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.ExtensionMethods;
using Microsoft.Win32;
using ELREVEX.Infrastructure.Logging;

namespace ELREVEX.DebugTools.SerialPortMonitor
{
    /// <summary>
    ///     Interaction logic for SerialPortMonitorView.xaml
    /// </summary>
    public partial class SerialPortMonitorView : UserControl, ISerialPortMonitorView
    {
        /// <summary>
        /// Vertical offset last reported by the scroll bar's ValueChanged handler set up in
        /// LogListBox_Loaded. AddLine restores it when scrolling is locked, so new lines don't move
        /// the view.
        /// </summary>
        protected double LogListBoxVerticalOffset;

        /// <summary>
        /// Viewport height recorded alongside the offset by the same ValueChanged handler.
        /// </summary>
        protected double LogListBoxViewportHeight;

        /// <summary>
        /// Stays null until LogListBox_Loaded finds it, so every scroll call checks for null first.
        /// </summary>
        private ScrollViewer? scrollViewer;

        /// <summary>
        /// Defaults to false, so new lines keep the list scrolled to the bottom until the user
        /// locks scrolling.
        /// </summary>
        public static readonly DependencyProperty IsScrollLockedProperty = DependencyProperty.Register(
            nameof(IsScrollLocked), typeof(bool?),
            typeof(SerialPortMonitorView), new FrameworkPropertyMetadata(false, OnIsScrollLockedChanged));

        /// <summary>
        /// Nullable because of how it is registered. AddLine follows the bottom only when the value
        /// is exactly false, while the IsVisibleChanged handler skips scrolling only when it is
        /// exactly true.
        /// </summary>
        public bool? IsScrollLocked
        {
            get => (bool?)GetValue(IsScrollLockedProperty);
            set => SetValue(IsScrollLockedProperty, value);
        }

        private static void OnIsScrollLockedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SerialPortMonitorView)d).OnIsScrollLockedChanged(e);
        }

        /// <summary>
        /// Empty hook for derived views. The static callback forwards every change here.
        /// </summary>
        protected virtual void OnIsScrollLockedChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Defaults to Visible. Changes are forwarded to the virtual hook below with the old and
        /// new values.
        /// </summary>
        public static readonly DependencyProperty CheckBoxVisibilityProperty = DependencyProperty.Register(
            nameof(CheckBoxVisibility), typeof(Visibility),
            typeof(SerialPortMonitorView), new FrameworkPropertyMetadata(Visibility.Visible, OnCheckBoxVisibilityChanged));

        public Visibility CheckBoxVisibility
        {
            get => (Visibility)GetValue(CheckBoxVisibilityProperty);
            set => SetValue(CheckBoxVisibilityProperty, value);
        }

        private static void OnCheckBoxVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The new value is read back from the property rather than from e.NewValue. Both hold
            // the same value once the change callback runs.
            var p = (SerialPortMonitorView)d;
            var oldCheckBoxVisibility = (Visibility)e.OldValue;
            var newCheckBoxVisibility = p.CheckBoxVisibility;
            p.OnCheckBoxVisibilityChanged(oldCheckBoxVisibility, newCheckBoxVisibility);
        }

        /// <summary>
        /// Empty hook for derived views.
        /// </summary>
        protected virtual void OnCheckBoxVisibilityChanged(Visibility oldCheckBoxVisibility,
            Visibility newCheckBoxVisibility)
        {
        }

        /// <summary>
        /// Reads and writes DataContext directly, so assigning a model also rebinds everything in
        /// the XAML that binds to it.
        /// </summary>
        public ISerialPortMonitorPresentationModel Model
        {
            get => (ISerialPortMonitorPresentationModel)DataContext;
            set => DataContext = value;
        }

        /// <summary>
        /// One history is shared by Enter, the Up/Down keys, the mouse wheel and the send button,
        /// so all of them browse the same list of entries.
        /// </summary>
        protected StringHistory History = new();

        /// <summary>
        /// AddLine removes the oldest line only when the count already exceeds this value and then
        /// adds one. With the value 2000, a list at 2001 items drops to 2000 and returns to 2001,
        /// so it settles at 2001 items.
        /// </summary>
        protected int LogBufferLimit = 2000;
        /// <summary>
        /// Starts as true so the very first received chunk opens a new line rather than being
        /// appended.
        /// </summary>
        protected bool EndedOnLineBreak = true;

        public SerialPortMonitorView()
        {
            InitializeComponent();
            // Ctrl+C on the log list goes through this binding. CopyCmdCanExecute enables it only
            // when lines are selected.
            var copyBinding =
                new CommandBinding(ApplicationCommands.Copy, CopyCmdExecuted, CopyCmdCanExecute);
            LogListBox.CommandBindings.Add(copyBinding); //ctrl-c

            // With MinValue, the first received chunk always counts as arriving after a long gap.
            LastTimeLoggedReceivedData = DateTime.MinValue;

            LogListBox.GotKeyboardFocus += LogListBox_GotKeyboardFocus!;

            LogListBox.LostKeyboardFocus += LogListBox_LostKeyboardFocus!;
            LogListBox.Loaded += LogListBox_Loaded;
            LogListBox.IsVisibleChanged += LogListBox_IsVisibleChanged;
        }

        /// <summary>
        /// When the list becomes visible again, jumps to the newest line unless scrolling is
        /// locked. The guard also covers the case where the list is empty or the ScrollViewer has
        /// not been found yet.
        /// </summary>
        private void LogListBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (LogListBox.Items.IsEmpty || scrollViewer == null || IsScrollLocked == true)
            {
                return;
            }
            if (LogListBox.IsVisible)
            {
                scrollViewer.ScrollToBottom();
            }
        }

        private void LogListBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The ScrollViewer exists only after the template is applied, which is why it is
            // looked up here and not in the constructor.
            scrollViewer = LogListBox.GetVisualChild<ScrollViewer>();
            // PART_VerticalScrollBar is the standard name of the vertical scroll bar in the
            // ScrollViewer template. If it isn't found, the saved offset is never updated and
            // stays at 0.
            if (scrollViewer?.Template.FindName("PART_VerticalScrollBar", scrollViewer) is ScrollBar verticalScrollBar)
            {
                verticalScrollBar.ValueChanged += (d, s) =>
                {
                    // Records the position after every scroll bar move, whether it comes from the
                    // user or from code. AddLine reads this value back.
                    LogListBoxVerticalOffset = scrollViewer.VerticalOffset;
                    LogListBoxViewportHeight = scrollViewer.ViewportHeight;
                };
            }
        }

        /// <summary>
        /// Adds rawMsg as a new line after the given prefix (optional), if IsLogging is true.
        ///
        /// THIS.ADDLINE() is a function that updates the LogListBox
        /// </summary>
        public void LogSentData(string prefix, string rawMsg)
        {
            // Only an exact true logs. False and null both suppress output.
            if (IsLogging != true)
                return;
            // Trailing CR/LF are removed for display, and the rest is passed through
            // ConvertControlCharacters before being shown.
            var displayString = rawMsg.TrimEnd('\r', '\n').ConvertControlCharacters();

            AddLine($"{prefix}{displayString}"); //adds msg to LogListBox
            // Sent data counts a lone '\r' or '\n' as a line end. LogRecdData accepts only "\r\n".
            EndedOnLineBreak = rawMsg.EndsWith('\n') || rawMsg.EndsWith('\r');
            // Because the sent time is now later than the last received time, the next received
            // chunk starts a new line.
            LastTimeLoggedSentData = DateTime.UtcNow; //used in LogRecdData's algo
        }

        protected DateTime LastTimeLoggedReceivedData;
        protected DateTime LastTimeLoggedSentData;

        public void LogRecdData(string prefix, string rawMsg)
        {
            // Empty chunks are dropped without updating the timestamps, so they don't affect the
            // next line-split decision.
            if (IsLogging != true || string.IsNullOrEmpty(rawMsg))
                return;

            //if last char received, after LogString processing, was a LineBreak
            //so far, LB is just \n w/o \r
            //or if enough time has passed since last message received (>1.5 sec)
            //or whatever's logged last was sent (Sent is used to reset append here)
            //THEN
            //LogString starts as a new line, and not as a new message, as a continuation  
            //however, after lb is processed the whole LogString will end in lb; prep for next msg
            var timePassed = DateTime.UtcNow - LastTimeLoggedReceivedData;
            // Example: if a chunk "AB" arrives and "CD" follows within
            // AcceptableMillisecondsBetweenChars, with no line break and nothing sent in between,
            // the result is one line "ABCD".
            var enoughTimePassed = timePassed.TotalMilliseconds > AppSettings.AcceptableMillisecondsBetweenChars;
            // Any one of the three conditions is enough to start a new line. Only a quick
            // continuation of received data is appended.
            var startNewLine = EndedOnLineBreak || enoughTimePassed ||
                                   LastTimeLoggedSentData > LastTimeLoggedReceivedData;
            var displayString = rawMsg.TrimEnd('\r', '\n').ConvertControlCharacters();

            if (startNewLine)
                AddLine($"{prefix}{displayString}");
            else
                AppendToLastLine(displayString);

            // Only an exact "\r\n" ending counts here. A chunk ending in just "\n" leaves
            // EndedOnLineBreak false, so the split then depends on the timing and sent-data
            // checks.
            EndedOnLineBreak = rawMsg.EndsWith("\r\n");
            // Updated after the decision is made, so the next call measures the gap from this
            // chunk.
            LastTimeLoggedReceivedData = DateTime.UtcNow;
        }

        private void LogListBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SetTerminalInputIndicatorInactive();
        }

        private void LogListBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SetTerminalInputIndicatorActive();
        }

        private void SetTerminalInputIndicatorInactive()
        {
            // The log list's border turns dark grey when it loses focus and lawn green when it
            // gains focus. It shows whether keystrokes will go straight to the device.
            TerminalBorder.BorderBrush = new SolidColorBrush(Colors.DarkGray);
        }

        private void SetTerminalInputIndicatorActive()
        {
            TerminalBorder.BorderBrush = new SolidColorBrush(Colors.LawnGreen);
        }

        /// <summary>
        /// The input box's border uses the same grey and green scheme.
        /// </summary>
        private void SetInputTextBoxIndicatorInactive()
        {
            TextBoxBorder.BorderBrush = new SolidColorBrush(Colors.DarkGray);
        }

        private void SetInputTextBoxIndicatorActive()
        {
            TextBoxBorder.BorderBrush = new SolidColorBrush(Colors.LawnGreen);
        }

        // Without it, crtl-c on the listbox doesn't choke, but crtl-c on the listboxitems disables the listbox's events
        private void LogListBox_OnPreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Cancels only a focus move from one of the list's items to the list itself. Other
            // focus changes pass through.
            if (e.OldFocus is ListBoxItem &&
                e.NewFocus is ListBox)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The terminal border turns green as soon as focus is about to arrive, before the focus
        /// change completes.
        /// </summary>
        private void LogListBox_OnPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SetTerminalInputIndicatorActive();
        }

        private void CopyCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            // Ignores the command unless it came from a ListBox. Such a command leaves the event
            // unhandled.
            if (e.OriginalSource is not ListBox lb)
                return;
            CopySelectedToClipboard(lb);
        }

        private void CopyCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.OriginalSource is not ListBox lb)
                return;
            // Left false unless the source is a ListBox with a selection, which greys out Ctrl+C
            // in every other case.
            e.CanExecute = lb.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Add line to ListBoxLog
        /// </summary>
        public void AddItemToTop(string s)
        {
            // Works like AddLine in reverse: it inserts new lines at the top and removes the last
            // item. It uses the literal 2000 instead of LogBufferLimit.
            if (LogListBox.Items.Count > 2000)
                LogListBox.Items.RemoveAt(LogListBox.Items.Count - 1);
            LogListBox.Items.Insert(0, s);
        }

        public void AddLine(string msg)
        {
            // Trims before adding, so the list holds at most LogBufferLimit + 1 items.
            if (LogListBox.Items.Count > LogBufferLimit)
            {
                LogListBox.Items.RemoveAt(0);
                // Removing the first line moves everything up by one, so the saved offset is moved
                // up by one as well.
                LogListBoxVerticalOffset--;
            }
            var tempVertOffset = LogListBoxVerticalOffset;
            // The decrement above can push the offset below 0, for example from 0 to -1, so it is
            // clamped before scrolling.
            if (tempVertOffset < 0)
            {
                tempVertOffset = 0;
            }
            LogListBox.Items.Add(msg);
            if (LogListBox.IsVisible &&
                scrollViewer != null)
            {
                // Exactly false follows the newest line. True or null restores the saved offset
                // instead.
                if (IsScrollLocked == false)
                {
                    scrollViewer?.ScrollToBottom();
                }
                else
                {
                    scrollViewer?.ScrollToVerticalOffset(tempVertOffset);
                }
            }
        }

        /// <summary>
        /// Joins received text onto the last line with no separator. With an empty list, it adds
        /// the text as the first line.
        /// </summary>
        private void AppendToLastLine(string s)
        {
            if (LogListBox.Items.Count == 0)
            {
                LogListBox.Items.Add(s);
            }
            else
            {
                var lastIndex = LogListBox.Items.Count - 1;
                // Replacing the item, rather than editing it, is what makes the list show the
                // longer text.
                LogListBox.Items[lastIndex] = LogListBox.Items[lastIndex]?.ToString() + s;
            }
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears only what is displayed. The line-split state and timestamps are kept, so the
            // next received chunk may still append to nothing and become the first line.
            LogListBox.Items.Clear();
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog edits copies of the model's values. They are written back only when it
            // returns true, so Cancel or closing the dialog changes nothing.
            var w = new TerminalSettingsDialog {IsLoggingSentData = Model.IsLoggingSentData, IsRaw = Model.IsRaw};
            if (w.ShowDialog() != true)
                return;

            Model.IsLoggingSentData = w.IsLoggingSentData;
            Model.IsRaw = w.IsRaw;
        }

        /// <summary>
        /// For control characters only (e.g., ctrl-C), characters are sent as raw ascii.
        /// </summary>
        private static string TranslateControlCharacters(Key key)
        {
            // Letters only: any other key gives an empty string, which callers treat as "nothing
            // to send".
            if (key < Key.A || key > Key.Z)
                return "";

            // Key.A to Key.Z are consecutive in the Key enum, so A maps to 1 and Z to 26. For
            // example, Ctrl+C becomes the character 3, the ASCII control code for Ctrl+C.
            char c = (char)((int)key - (int)Key.A + 1);
            return new string(c, 1);
        }

        /// <summary>
        /// Not control characters, i.e., non-displayable, but other non-alphabet, non-number keys are sent as raw ascii.
        /// Modifications need to be made since C# maps unique integers to Key enum, though QWERTY seem to be in order:
        /// 3 abc "def" , 4 ghi, 5 jkl, 6 mno, 7 pqrs, 8 tuv, 9 wxyz.  Also the values don't seem to be ascii mappings.
        /// Modifications also need to be made as to whether caps lock and/or shift was activated when the key was pressed:
        /// https://stackoverflow.com/questions/1156251/how-do-i-check-if-caps-lock-is-on-in-wpf
        /// </summary>
        private static string TranslateOtherChars(Key key, bool isShifted)
        {
            // Maps digit, numpad, punctuation, space and Enter keys to the characters of a US
            // layout. The shifted and unshifted characters are chosen by isShifted.
            var s = "";
            switch (key)
            {
                case Key.D0:
                    s = isShifted ? ")" : "0";
                    break;
                case Key.D1:
                    s = isShifted ? "!" : "1";
                    break;
                case Key.D2:
                    s = isShifted ? "@" : "2";
                    break;
                case Key.D3:
                    s = isShifted ? "#" : "3";
                    break;
                case Key.D4:
                    s = isShifted ? "$" : "4";
                    break;
                case Key.D5:
                    s = isShifted ? "%" : "5";
                    break;
                case Key.D6:
                    s = isShifted ? "^" : "6";
                    break;
                case Key.D7:
                    s = isShifted ? "&" : "7";
                    break;
                case Key.D8:
                    s = isShifted ? "*" : "8";
                    break;
                case Key.D9:
                    s = isShifted ? "(" : "9";
                    break;
                case Key.Decimal:
                    s = isShifted ? ">" : ".";
                    break;
                case Key.Enter:
                    // Enter is sent as a bare carriage return, which matches how the input box
                    // ends its lines.
                    s = "\r";
                    break;
                // Numpad digits ignore the Shift state.
                case Key.NumPad0:
                    s = "0";
                    break;
                case Key.NumPad1:
                    s = "1";
                    break;
                case Key.NumPad2:
                    s = "2";
                    break;
                case Key.NumPad3:
                    s = "3";
                    break;
                case Key.NumPad4:
                    s = "4";
                    break;
                case Key.NumPad5:
                    s = "5";
                    break;
                case Key.NumPad6:
                    s = "6";
                    break;
                case Key.NumPad7:
                    s = "7";
                    break;
                case Key.NumPad8:
                    s = "8";
                    break;
                case Key.NumPad9:
                    s = "9";
                    break;
                case Key.OemBackslash:
                    s = "\\";
                    break;
                case Key.Oem6:
                    s = isShifted ? "}" : "]";
                    break;
                case Key.OemComma:
                    s = isShifted ? "<" : ",";
                    break;
                case Key.OemMinus:
                    s = isShifted ? "_" : "-";
                    break;
                case Key.OemOpenBrackets:
                    s = isShifted ? "{" : "[";
                    break;
                case Key.OemPeriod:
                    s = isShifted ? ">" : ".";
                    break;
                case Key.OemPipe:
                    s = isShifted ? "|" : "\\";
                    break;
                case Key.OemPlus:
                    s = isShifted ? "+" : "=";
                    break;
                case Key.OemQuestion:
                    s = isShifted ? "?" : "/";
                    break;
                case Key.OemQuotes:
                    s = isShifted ? "\"" : "'";
                    break;
                case Key.OemSemicolon:
                    s = isShifted ? ":" : ";";
                    break;
                case Key.OemTilde:
                    s = isShifted ? "~" : "`";
                    break;
                case Key.Space:
                    s = " ";
                    break;
                // Cancel leaves s as "", the same result as the default case, so it sends nothing.
                case Key.Cancel:
                    break;
                default:
                    s = string.Empty;
                    break;
            }

            return s;
        }

        /// <summary>
        /// Not control characters, i.e., non-displayable, but other non-alphabet, non-number keys are sent as raw ascii.
        /// Modifications need to be made since C# maps unique integers to Key enum, though QWERTY seem to be in order:
        /// 3 abc "def" , 4 ghi, 5 jkl, 6 mno, 7 pqrs, 8 tuv, 9 wxyz.  Also the values don't seem to be ascii mappings.
        /// Modifications also need to be made as to whether caps lock and/or shift was activated when the key was pressed:
        /// https://stackoverflow.com/questions/1156251/how-do-i-check-if-caps-lock-is-on-in-wpf
        /// </summary>
        private static string TranslateShiftedNumber(Key key)
        {
            // Covers only D0 to D9. Any other key returns "", and the caller then sends nothing.
            var s = string.Empty;
            switch (key)
            {
                case Key.D0:
                    s = ")";
                    break;
                case Key.D1:
                    s = "!";
                    break;
                case Key.D2:
                    s = "@";
                    break;
                case Key.D3:
                    s = "#";
                    break;
                case Key.D4:
                    s = "$";
                    break;
                case Key.D5:
                    s = "%";
                    break;
                case Key.D6:
                    s = "^";
                    break;
                case Key.D7:
                    s = "&";
                    break;
                case Key.D8:
                    s = "*";
                    break;
                case Key.D9:
                    s = "(";
                    break;
            }

            return s;
        }

        private void LogListBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the log list gives it keyboard focus, so the next keystrokes go straight to
            // the device.
            LogListBox.Focus();
        }

        private void WarningMessageTB_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The error monitor opens only when there is a warning to show.
            if (string.IsNullOrWhiteSpace(Model.WarningMessage))
            {
                return;
            }
            ViewCommands.ShowErrorMonitorCommand.Execute(null);
        }

        private void WarningMessageTB_OnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            // Hides the warning panel whenever the bound text becomes blank or whitespace.
            WarningMessagePanel.Visibility = string.IsNullOrWhiteSpace(WarningMessageTB.Text) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Defaults to true. Both logging methods return early unless the value is exactly true.
        /// </summary>
        public bool? IsLogging
        {
            get => (bool?)GetValue(IsLoggingProperty);
            set => SetValue(IsLoggingProperty, value);
        }

        public static readonly DependencyProperty IsLoggingProperty = DependencyProperty.Register(
            nameof(IsLogging), typeof(bool?), typeof(SerialPortMonitorView), new FrameworkPropertyMetadata(true,
            OnIsLoggingChanged));

        private static void OnIsLoggingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SerialPortMonitorView)d).OnIsLoggingChanged(e);
        }

        /// <summary>
        /// Empty hook for derived views.
        /// </summary>
        protected virtual void OnIsLoggingChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        private void WriteProtectCB_OnUnchecked(object sender, RoutedEventArgs e)
        {
            // Turning write protection off shows a modal warning. Owner is null when the control's
            // parent is not a Window, and then it cannot be centred on the owner.
            var w = new TerminalWarningWindow
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Parent as Window,
                Topmost = true
            };
            w.ShowDialog();

            // Puts focus back on the terminal after the dialog closes, so typing goes to the
            // device.
            LogListBox.Focus();
        }

        private void InputBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter, Up and Down are handled before the modifier and two-way checks. Submitting
            // and browsing the history therefore work even for devices that accept no input.
            if (e.Key == Key.Enter)
            {
                HandleInputBoxEnter();
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Up)
            {
                // Puts the caret at the end so the recalled entry can be extended straight away.
                InputTextBox.Text = History.GetPrevious();
                InputTextBox.CaretIndex = InputTextBox.Text.Length;
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Down)
            {
                InputTextBox.Text = History.GetNext();
                InputTextBox.CaretIndex = InputTextBox.Text.Length;
                e.Handled = true;
                return;
            }
            // Win and Alt combinations are left to the system and the text box.
            if (Keyboard.IsKeyDown(Key.LWin) ||
                Keyboard.IsKeyDown(Key.RWin) ||
                (Keyboard.Modifiers & ModifierKeys.Alt) > 0)
            {
                return;
            }
            // On a one-way device, the user is told, but the key is not marked handled, so it
            // still types into the box.
            if (!Model.IsTwoWay)
            {
                User.Tell("This device does not accept input.", MessageTypes.Information);
                return;
            }

            // Ctrl+letter is sent at once as a control character and marked handled, so it never
            // reaches the text box. Other keys type normally.
            if (HandleControlChars(e.Key))
            {
                e.Handled = true;
            }
        }

        private void InputTextBox_OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Turns the wheel delta into a step of 1 or -1. For example, 120 gives 1 and -120
            // gives -1, so each notch moves one entry regardless of the wheel's resolution.
            History.GoBack(e.Delta / Math.Abs(e.Delta));
            InputTextBox.Text = History.GetCurrent();
            InputTextBox.CaretIndex = InputTextBox.Text.Length;
            e.Handled = true;
        }

        private void LogListBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ignores Win and Alt combinations, so system shortcuts are not sent to the device.
            if (Keyboard.IsKeyDown(Key.LWin) ||
                Keyboard.IsKeyDown(Key.RWin) ||
                (Keyboard.Modifiers & ModifierKeys.Alt) > 0)
            {
                return;
            }

            if (!Model.IsTwoWay)
            {
                User.Tell("This device does not accept input.", MessageTypes.Information);
                return;
            }

            if (e.Key == Key.Enter)
            {
                // Enter sends a bare carriage return, the same as TranslateOtherChars.
                Model.SendKeyStroke("\r");
                e.Handled = true;
                return;
            }
            // Key names of one character are the letters, for example "A". Digit keys are named D0
            // to D9, which is why they are handled separately.
            var translated = e.Key.ToString();
            var isShiftableNumber = e.Key is >= Key.D0 and <= Key.D9;
            if (translated.Length == 1)
            {
                // No modifier gives lowercase, Shift gives uppercase, Ctrl gives a control code,
                // and any other mix gives nothing. For example, Shift+Q sends "Q" and Ctrl+Q sends
                // character 17.
                translated = Keyboard.Modifiers == ModifierKeys.None ? translated.ToLower() :
                    Keyboard.Modifiers == ModifierKeys.Shift ? translated.ToUpper() :
                    Keyboard.Modifiers == ModifierKeys.Control ? TranslateControlCharacters(e.Key) :
                    string.Empty;
            }
            else if (isShiftableNumber && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                // Shift plus a digit row key sends its symbol, for example Shift+D2 sends "@".
                translated = TranslateShiftedNumber(e.Key);
            }
            else if (Keyboard.Modifiers == ModifierKeys.Shift || Keyboard.Modifiers == ModifierKeys.None)
            {
                // Handles unmodified or Shift-only punctuation, numpad and space keys. Keys it
                // doesn't know produce "", and nothing is sent.
                translated = TranslateOtherChars(e.Key, Keyboard.Modifiers == ModifierKeys.Shift);
            }
            else
            {
                translated = string.Empty;
            }

            // Each key is sent as soon as it is pressed. Keys that produce nothing are dropped.
            if (translated != string.Empty)
            {
                if (!Model.IsTwoWay)
                {
                    if (MessageBox.Show("Allow sending keystrokes?", "Terminal is write-protected!", MessageBoxButton.YesNo, MessageBoxImage.Error, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        Model.IsTwoWay = true;
                    }
                }
                Model.SendKeyStroke(translated);
            }
        }

        private bool HandleControlChars(Key theKey)
        {
            var translated = theKey.ToString();
            // Only a Ctrl+letter with no other modifier is sent. The bool result tells the caller
            // whether to mark the key handled.
            if (translated.Length == 1 && Keyboard.Modifiers == ModifierKeys.Control)
            {
                translated = TranslateControlCharacters(theKey);
                if (!string.IsNullOrEmpty(translated))
                {
                    Model.SendKeyStroke(translated);
                    return true;
                }
            }

            return false;
        }

        private void HandleInputBoxEnter()
        {
            var input = InputTextBox.Text;
            // Stored before the "//" check, so lines written to the log are recalled from the
            // history too.
            History.Put(input);

            // A leading "//" sends the line to the log instead of the port. TrimStart removes
            // every leading slash, so "//note" and "///note" both log "note".
            if (input.StartsWith("//"))
            {
                input = input.TrimStart('/');
                SendInputToLog(input);
            }
            else
            {
                // Lines typed into the port end with a carriage return, the same character Enter
                // sends from the log list.
                SendInputToPort(input + "\r");
            }
        }

        private void LogListBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Stops the 1 key, on both the digit row and the numpad, from going on to the list's
            // own key handling.
            if (e.Key is Key.D1 or Key.NumPad1)
            {
                e.Handled = true;
            }
        }

        private void MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            CopySelectedToClipboard(LogListBox);
        }

        private static void CopySelectedToClipboard(ListBox lb)
        {
            try
            {
                if (lb.SelectedItems.Count > 0)
                {
                    var sb = "";
                    // Walks Items, not SelectedItems, so copied lines keep log order however they
                    // were selected. Each line ends with CRLF.
                    foreach (var item in lb.Items)
                    {
                        if (lb.SelectedItems.Contains(item))
                            sb += $"{item}\r\n";
                    }
                    Clipboard.SetText(sb);
                }
            }
            catch (Exception ex)
            {
                // Any failure, for example the clipboard being held by another process, is written
                // to the console and the copy is skipped.
                Console.WriteLine(ex);
            }
        }

        private void InputTextBox_OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SetInputTextBoxIndicatorActive();
        }

        private void InputTextBox_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SetInputTextBoxIndicatorInactive();
        }

        private void LogNameButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The model proposes the default name. OverwritePrompt is off, so choosing an existing
            // file gives no warning.
            var defaultFilename = Model.GetNextTestLogFilename();
            SaveFileDialog dialog = new()
            {
                Title = "Select Log Name",
                InitialDirectory = AppPath.GetLogFolder(),
                FileName = defaultFilename,
                OverwritePrompt = false
            };
            if (dialog.ShowDialog() != true)
                return;
            var savePath = dialog.FileName;
            // A name without an extension gets ".log", for example "run5" becomes "run5.log". A
            // name that already has an extension is kept.
            if (!Path.HasExtension(savePath))
                savePath += ".log";
            Model.SetLogFilename(savePath);
            // Writes a marker line so the log shows which file the following entries went to.
            SendInputToLog($"File: {Path.GetFileName(savePath)}");
        }

        private void SendToPortButton_OnClick(object sender, RoutedEventArgs e)
        {
            var input = InputTextBox.Text;
            History.Put(input);
            // Only inputs longer than one character get '\r'. A single character such as "y" is
            // sent alone, and "yes" is sent as "yes\r".
            if (input.Length > 1)
            {
                input += '\r';
            }

            SendInputToPort(input);
        }

        private void SendInputToPort(string input)
        {
            Model.SendKeyStroke(input);
            // Clears the box and returns focus to it, so the next command can be typed at once.
            InputTextBox.Clear();
            InputTextBox.Focus();
        }

        private void SendToLogButton_OnClick(object sender, RoutedEventArgs e)
        {
            SendInputToLog(InputTextBox.Text);
        }

        private void SendInputToLog(string input)
        {
            // Non-raw entries get a UTC timestamp and a marker, for example "12:03:04.567 Log<--|
            // note". Raw mode logs the text as it is.
            var prefix = Model.IsRaw ? "" : $"{DateTime.UtcNow:HH:mm:ss.fff} Log<--| ";
            // The same text goes to the file logger, keyed by the device's ProxyId, and to the
            // model with CRLF. The log view and the log file therefore both receive the text.
            Logger.WriteLine(prefix + input, Model.LoggedDevice.ProxyId.ToString());
            Model.SendToLog(prefix + input + "\r\n");
            InputTextBox.Clear();
            InputTextBox.Focus();
        }

        private void WriteProtectCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            // With write protection on, the terminal border goes grey even while the list has
            // focus.
            SetTerminalInputIndicatorInactive();
        }

        /// <summary>
        /// These plain focus handlers repeat the keyboard-focus handlers, so the border colours
        /// follow either kind of event.
        /// </summary>
        private void InputTextBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            SetInputTextBoxIndicatorActive();
        }

        private void InputTextBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            SetInputTextBoxIndicatorInactive();
        }

        private void LogListBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            SetTerminalInputIndicatorActive();
        }

        private void LogListBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            SetTerminalInputIndicatorInactive();
        }

        private void LoggedDeviceSelector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The button text and tooltip follow the selected device, so they name the device that
            // will receive the text.
            SendToDeviceButton.Content = $"to {Model.LoggedDevice.DisplayName}";
            SendToDeviceButton.ToolTip = $"Send entered text to {Model.LoggedDevice.DisplayName}";
        }
    }
}
