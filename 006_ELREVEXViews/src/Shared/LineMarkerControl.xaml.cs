/*
 * Shows one survey line as a small flag on a canvas and turns user actions on it into application
 * commands. Setting SurveyLine runs OnSurveyLineChanged, which builds or refreshes the context
 * menu and the label text. IsStart picks the flag colour and decides which end of the line's range
 * SetMarkerTime moves. Mouse handlers set the border and label weight on hover, run the select
 * command on double-click and open the context menu on right-click. A time change never edits the
 * bound SurveyLine in place: SetMarkerTime sends a changed clone through UpdateSurveyLineCommand.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.Shared
{
    /// <summary>
    /// UserControl for displaying SurveyLineVO as a flag marker.
    /// </summary>
    public partial class LineMarkerControl : UserControl, IMarkerControl
    {
        /// <summary>
        /// Name of the first, read-only menu entry, so SetContextMenu can tell it apart and refresh
        /// its header instead of its command parameter.
        /// </summary>
        private const string MenuLabelItemName = "LabelItem";

        /// <summary>
        /// Size switch for the flag: values of 1 or more give the large layout and anything smaller
        /// gives the compact one, so the default 1.0 starts large.
        /// </summary>
        public static readonly DependencyProperty FlagSizeProperty =
            DependencyProperty.Register("FlagSize", typeof(double), typeof(LineMarkerControl),
                new FrameworkPropertyMetadata(1.0, OnFlagSizeChanged));

        /// <summary>
        /// The bound survey line. Each change runs OnSurveyLineChanged, so assigning null tears
        /// down the context menu.
        /// </summary>
        public static readonly DependencyProperty SurveyLineProperty =
            DependencyProperty.Register("SurveyLine",
                typeof(SurveyLineVO), typeof(LineMarkerControl),
                new FrameworkPropertyMetadata(null, OnSurveyLineChanged));

        private Brush endBrush = Brushes.Red;

        private bool _isSelected;
        private bool _isStart;
        private Brush mouseOverBorderBrush = Brushes.LawnGreen;
        private Brush newBrush = Brushes.Black;
        private Brush normalBorderBrush = Brushes.Black;

        private Brush selectedBorderBrush = Brushes.DarkOrange;
        private Brush startBrush = Brushes.Green;

        public LineMarkerControl()
        {
            InitializeComponent();
            MouseEnter += LineMarkerControl_MouseEnter;
            MouseLeave += LineMarkerControl_MouseLeave;
            PreviewMouseDoubleClick += LineMarkerControl_PreviewMouseDoubleClick;
            PreviewMouseRightButtonUp += LineMarkerControl_PreviewMouseRightButtonUp;
        }

        #region IMarkerControl Members

        public bool IsStart
        {
            get { return _isStart; }
            set
            {
                _isStart = value;
                // The colour is applied here, so a saved line keeps this fill; only a line with a
                // negative Id gets black from OnSurveyLineChanged instead.
                Flag.Fill = _isStart ? startBrush : endBrush;
            }

        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                // Selection shows only as border colour, and MouseEnter and MouseLeave also write
                // BorderBrush, so leaving the control shows the normal border even while selected.
                BorderBrush = _isSelected ? selectedBorderBrush : normalBorderBrush;
            }
        }

        /// <summary>
        /// Line markers always report unlocked, so MarkerCanvas lets them be dragged.
        /// </summary>
        public bool IsLocked { get { return false; } }

        public void Reset()
        {
            // Setting null goes through OnSurveyLineChanged, which removes the context menu and
            // its command bindings.
            SurveyLine = null;
            IsSelected = false;
        }

        /// <summary>
        /// Requires SurveyLine to be set. The start marker replaces the range start and keeps End,
        /// while the end marker keeps Start and replaces the end. For example, a line spanning
        /// 10:00–11:00 moved by its end marker to 11:30 yields a clone spanning 10:00–11:30.
        /// </summary>
        public void SetMarkerTime(DateTime time)
        {
            SurveyLineVO clone = SurveyLine.Clone();
            if (IsStart)
            {
                clone.SetRange(time, clone.End);
            }
            else
            {
                clone.SetRange(clone.Start, time);
            }

            // The bound line itself is left as it is; only the edited clone goes to the command.
            SurveyCommands.UpdateSurveyLineCommand.Execute(clone);
        }
        #endregion

        private void LineMarkerControl_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ContextMenu != null)
            {
                ContextMenu.IsOpen = true;
            }
            // Marked handled so the right-button release does not route further once the menu is
            // open.
            e.Handled = true;
        }


        ~LineMarkerControl()
        {
        }

        private void LineMarkerControl_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Passes the current SurveyLine, which is null after Reset.
            ViewCommands.SelectSurveyLineCommand.Execute(SurveyLine);
            e.Handled = true;
        }

        private void LineMarkerControl_MouseLeave(object sender, MouseEventArgs e)
        {
            BorderBrush = normalBorderBrush;
            LineLabel.FontWeight = FontWeights.Normal;
        }

        private void LineMarkerControl_MouseEnter(object sender, MouseEventArgs e)
        {
            BorderBrush = mouseOverBorderBrush;
            LineLabel.FontWeight = FontWeights.Bold;
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// An existing menu is reused rather than rebuilt. The label item gets a fresh header and
        /// every other MenuItem gets the new line as its command parameter, so the same commands
        /// act on the new line. Separators are skipped by OfType.
        /// </summary>
        private void SetContextMenu(SurveyLineVO surveyLine)
        {
            if (ContextMenu == null)
            {
                ContextMenu = CreateContextMenu(surveyLine);
            }
            else
            {
                foreach (MenuItem item in ContextMenu.Items.OfType<MenuItem>())
                {
                    if (item.Name == MenuLabelItemName)
                    {
                        item.Header = GetMenuLabel();
                    }
                    else
                    {
                        item.CommandParameter = surveyLine;
                    }
                    // Here only an Id of exactly -1 disables the items; a menu freshly built by
                    // CreateContextMenu leaves them all enabled.
                    item.IsEnabled = surveyLine.Id != -1;
                }
            }
        }

        /// <summary>
        /// Commands and parameters are cleared before the menu is dropped, so the items no longer
        /// refer to the survey line.
        /// </summary>
        private void RemoveContextMenu()
        {
            if (ContextMenu != null)
            {
                foreach (MenuItem item in ContextMenu.Items.OfType<MenuItem>())
                {
                    item.Command = null;
                    item.CommandParameter = null;
                }
                ContextMenu.Items.Clear();
                ContextMenu = null;
            }
        }

        private string GetMenuLabel()
        {
            // Reads the SurveyLine property rather than a parameter. Inside the change callback
            // the property already holds the new value.
            return string.Concat("Line: ", SurveyLine.LineName);
        }

        /// <summary>
        /// Creates the context menu for the survey line.
        /// </summary>
        private ContextMenu CreateContextMenu(SurveyLineVO surveyLine)
        {
            var contextMenu = new ContextMenu();
            // The label item's icon is a scaled-down flag in the start or end colour current at
            // creation. Later IsStart changes do not recolour it.
            var flagCursor = new FlagCursor();
            flagCursor.FlagPole.Height = 15;
            flagCursor.Flag.Width = 12;
            flagCursor.Flag.Height = 17;
            flagCursor.Flag.Fill = IsStart ? startBrush : endBrush;
            flagCursor.Flag.Fill.Freeze();
            contextMenu.Items.Add(new MenuItem
            {
                Icon = flagCursor,
                Name = MenuLabelItemName,
                FontStyle = FontStyles.Italic,
                Header = GetMenuLabel()
            });
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(new MenuItem
            {
                Name = "SelectLineMarkerMenuItem",
                Header = "_Goto",
                Command = ViewCommands.SelectSurveyLineCommand,
                CommandParameter = surveyLine
            });
            contextMenu.Items.Add(new MenuItem
            {
                Name = "EditLineMarkerMenuItem",
                Header = "_Edit",
                Command = ViewCommands.ShowChangeSurveyLineDialogCommand,
                CommandParameter = surveyLine
            });
            contextMenu.Items.Add(new MenuItem
            {
                Name = "DeleteLineMarkerMenuItem",
                Header = "_Delete",
                Command = SurveyCommands.DeleteSurveyLineCommand,
                CommandParameter = surveyLine
            });
            return contextMenu;
        }

        #region DependencyProperties
        public double FlagSize
        {
            get { return (double)GetValue(FlagSizeProperty); }
            set { SetValue(FlagSizeProperty, value); }
        }

        private static void OnFlagSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var app = (LineMarkerControl)d;
            app.OnFlagSizeChanged(e);
        }

        protected virtual void OnFlagSizeChanged(DependencyPropertyChangedEventArgs e)
        {
            // Two fixed layouts rather than scaling: FlagSize 0.5 gives a 13-pixel flag and font
            // size 9, while 1.0 or 3.0 give 23 pixels and font size 18.
            if (FlagSize >= 1)
            {
                Flag.Height = 23;
                Flag.MinWidth = 23;
                LineLabel.FontSize = 18;
            }
            else
            {
                Flag.Height = 13;
                Flag.MinWidth = 13;
                LineLabel.FontSize = 9;
            }
        }

        public SurveyLineVO SurveyLine
        {
            get { return (SurveyLineVO)GetValue(SurveyLineProperty); }
            set { SetValue(SurveyLineProperty, value); }
        }

        private static void OnSurveyLineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var app = (LineMarkerControl)d;
            app.OnSurveyLineChanged(e);
        }

        protected virtual void OnSurveyLineChanged(DependencyPropertyChangedEventArgs e)
        {
            // A null value clears the menu and returns early, leaving the label text and flag fill
            // as they were.
            var surveyLine = (SurveyLineVO)e.NewValue;
            if (surveyLine == null)
            {
                RemoveContextMenu();
                return;
            }
            SetContextMenu(surveyLine);
            // A negative Id marks an unsaved line: the flag turns black and the label reads "NEW"
            // instead of the line name.
            if (surveyLine.Id < 0)
            {
                Flag.Fill = newBrush;
                LineLabel.Text = "NEW";
            }
            else
            {
                LineLabel.Text = surveyLine.LineName;
            }
        }

        #endregion
    }
}
