/*
 * Shows one marker as a flag on its layout panel and turns clicks and menu choices into survey and
 * view commands. Setting Marker drives everything else: its group colour becomes Foreground, then
 * the border colour, tooltip, flag shape and size, and context-menu header are rebuilt in that
 * order. The flag shape depends on the marker's payload, lock and snap-to-path state.
 * SelectedMarker and IsSelected are kept in step by comparing MarkerNumber values. Reset clears
 * the control so a pooling factory can hand it out again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using static ELREVEX.Infrastructure.Commands.SurveyCommands;
using static ELREVEX.Infrastructure.Commands.ViewCommands;
using ELREVEX.Infrastructure.Dialogs;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Views.Utilities;
using Path = System.Windows.Shapes.Path;

namespace ELREVEX.Views.Shared
{
    public partial class MarkerControl : IMarkerControl
    {
        /// <summary>
        /// FlagSize above 1 selects the large 15x24 flag and anything else the small 9x12 one,
        /// except for locked markers without a payload, which stay 7x7 whatever the size.
        /// </summary>
        public static readonly DependencyProperty FlagSizeProperty =
            DependencyProperty.Register(nameof(FlagSize), typeof(double),
            typeof(MarkerControl),
            new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.None, OnFlagSizeChanged));

        public static readonly DependencyProperty SelectedMarkerProperty =
            DependencyProperty.Register(nameof(SelectedMarker), typeof(MarkerVO),
            typeof(MarkerControl),
            new FrameworkPropertyMetadata(new MarkerVO(), FrameworkPropertyMetadataOptions.None, OnSelectedMarkerChanged));

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(nameof(IsSelected), typeof(bool),
            typeof(MarkerControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnIsSelectedChanged));

        public static readonly DependencyProperty MarkerProperty =
            DependencyProperty.Register(nameof(Marker), typeof(MarkerVO), 
            typeof(MarkerControl), 
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,OnMarkerChanged));

        private Shape Flag;


        private Action OnMarkerTimeSet = () => { };

        public MarkerControl()
        {
            InitializeComponent();
            
            ShowLabelOnRollover = false;
            SelectedBrush = Brushes.Red;
            NormalBrush = Brushes.Black;
            MouseOverBrush = Brushes.LawnGreen;
            BorderBrush = NormalBrush;
            // Marker is still null during construction, so this returns at once; the first flag is
            // drawn when Marker is set.
            SetFlagSize();
            SubscribeToEvents();
        }

        protected Brush SelectedBrush { get; set; }
        protected Brush NormalBrush { get; set; }
        protected Brush MouseOverBrush { get; set; }
        protected bool ShowLabelOnRollover { get; set; }

        public double FlagSize
        {
            get { return (double)GetValue(FlagSizeProperty); }
            set { SetValue(FlagSizeProperty, value); }
        }

        private static void OnFlagSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MarkerControl)d).OnFlagSizeChanged(e);
        }

        protected virtual void OnFlagSizeChanged(DependencyPropertyChangedEventArgs e)
        {
            SetLabelSize();
            SetFlagSize();
        }

        public bool IsLocked
        {
            get { return Marker != null && Marker.IsLocked; }
        }

        /// <summary>
        /// Marker must be non-null. The clone keeps the pre-edit state so the command receives both
        /// the old copy and the edited marker, which is changed in place before the command runs.
        /// </summary>
        public void SetMarkerTime(DateTime theTime)
        {
            var oldMarker = MarkerVO.Clone(Marker);
            Marker.Time = theTime;
            UpdateMarkerCommand.Execute(
                new ReversibleEditCommandArgs<MarkerVO>(oldMarker,
                                                        Marker));
        }

        /// <summary>
        /// Setting Marker to null leaves the flag, tooltip and menu header as they were, because
        /// OnMarkerChanged ignores null. Clearing IsSelected issues no command, since
        /// OnIsSelectedChanged only acts on true.
        /// </summary>
        public void Reset()
        {
            Visibility = Visibility.Visible;
            Marker = null;
            IsSelected = false;
        }

        private void SetFlagSize()
        {
            if (Marker == null)
            {
                return;
            }
            RenderFlag();
            // These sizes replace the ones set by the Render methods, so the layback and geo
            // shapes are also resized here. Each negative left margin is about half the width, for
            // example -7 for 15, which moves the flag left so its middle sits near the control's
            // left edge.
            if (Marker is {IsLocked: true} && Marker.PayloadId == Guid.Empty)
            {
                Flag.Width = 7;
                Flag.Height = 7;
                Flag.Margin = new Thickness(-3, 0, 0, 0);
            }
            else if (FlagSize > 1)
            {
                Flag.Width = 15;
                Flag.Height = 24;
                Flag.Margin = new Thickness(-7, 0, 0, 0);
            }
            else
            {
                Flag.Width = 9;
                Flag.Height = 12;
                Flag.Margin = new Thickness(-4, 0, 0, 0);
            }
        }

        private void SetLabelSize()
        {
        }
        
        private void SubscribeToEvents()
        {
            MouseEnter += MarkerControl_MouseEnter;
            MouseLeave += MarkerControl_MouseLeave;
            PreviewMouseDoubleClick += MarkerControl_PreviewMouseDoubleClick;
            PreviewMouseRightButtonUp += MarkerControl_PreviewMouseRightButtonUp;
            PreviewMouseLeftButtonUp += MarkerControl_PreviewMouseLeftButtonUp;
        }

        private void MarkerControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SelectThisMarker();
        }

        private void MarkerControl_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Setting IsSelected also runs SelectMarkerCommand through OnIsSelectedChanged when this
        /// marker differs from SelectedMarker. If IsSelected is already true, no change callback
        /// fires and only SelectAroundMarkerCommand runs.
        /// </summary>
        private void SelectThisMarker()
        {
            SelectAroundMarkerCommand.Execute(Marker);
            IsSelected = true;
        }

        void MarkerControl_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelectThisMarker();
            // Marking the preview event handled keeps the double-click from reaching handlers
            // further along the route.
            e.Handled = true;
        }

        void MarkerControl_MouseLeave(object sender, MouseEventArgs e)
        {
            UpdateColorState();
            SetLabelVisibility(false);
        }

        void MarkerControl_MouseEnter(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Arrow;
            
            UpdateColorState();
            
            //Bubble to the front
            int zIndex = Panel.GetZIndex(this);
            // Each entry adds 20 to the z-index and the value is never lowered, so three hovers
            // take a control from 0 to 60 and keep it above markers hovered fewer times.
            if (zIndex < double.MaxValue)
            {
                Panel.SetZIndex(this, zIndex + 20);
            }
            SetLabelVisibility(true);
        }

        private void SetLabelVisibility(bool on)
        {
        }

        private void CopyLocationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ClipboardHelper.CopyLocationToClipboard(Marker.Location);
        }

        /// <summary>
        /// Hover takes precedence over selection. Markers are matched by MarkerNumber, and when
        /// both Marker and SelectedMarker are null the two null results compare equal, so the
        /// selected brush is chosen.
        /// </summary>
        private void UpdateColorState()
        {
            if (IsMouseOver)
            {
                BorderBrush = MouseOverBrush;
            }
            else if (Marker?.MarkerNumber == SelectedMarker?.MarkerNumber)
            {
                BorderBrush = SelectedBrush;
            }
            else
            {
                BorderBrush = NormalBrush;

            }

            // Flag is null until the first marker is rendered, and only the brush is stored until
            // then.
            if (Flag != null)
            {
                Flag.Stroke = BorderBrush;
            }
        }

        private void MarkerControlRoot_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Add header each time the menu opens so we get the correct marker label and that it will
            // track changes to the pressure markers as well as the survey markers when deleting etc.
            if (ContextMenu!.Items[0] is not MenuItem headerItem)
            {
                return;
            }

            if (headerItem.Header == null)
            {
                SetContextMenuHeader();
            }
        }


        /// <summary>
        /// Marker must be non-null. The checks run in priority order, so a locked marker with a
        /// payload still gets the layback flag. Fill takes the group colour from Foreground and
        /// stroke takes the current border brush.
        /// </summary>
        private Shape RenderFlagShape()
        {
            Shape theShape;

            if(Marker.PayloadId != Guid.Empty)
            {
                theShape = RenderLaybackFlag();
            }
            else if (Marker is {IsLocked: true})
            {
                theShape = RenderLockedMarkerFlag();
            }
            else if (Marker is {SnapToPath: false})
            {
                theShape = RenderGeoMarkerFlag();
            }
            else
            {
                theShape = RenderNormalMarkerFlag();
            }

            theShape.Fill = Foreground;
            theShape.Stroke = BorderBrush;

            return theShape;
        }

        private Shape RenderLaybackFlag()
        {
            // Math.Abs keeps a minus sign out of the element name, which WPF names do not allow.
            // RenderFlag later replaces this name with FlagIcon. FindResource throws if the
            // geometry key is missing.
            return new Path()
                           {
                               Name = $"LaybackFlagPath{Math.Abs(Marker.MarkerNumber)}",
                               Width = 12,
                               Height = 12,
                               Margin = new Thickness(-4, 1, 0, 0),
                               HorizontalAlignment = HorizontalAlignment.Center,
                               VerticalAlignment = VerticalAlignment.Top,
                               Stretch = Stretch.Uniform,
                               Data = FindResource("LaybackMarkerGeometry") as Geometry
                           };
        }

        private void RenderFlag()
        {
            if (Flag != null)
            {
                // Removing the previous shape first means repeated renders leave one flag in
                // LayoutRoot rather than stacking shapes.
                LayoutRoot.Children.Remove(Flag);
            }

            var flagShape = RenderFlagShape();
            flagShape.Name = "FlagIcon";

            Flag = flagShape;

            LayoutRoot.Children.Add(Flag);
        }

        private Shape RenderNormalMarkerFlag()
        {
            return new Path
                           {
                               Width = 9,
                               Height = 12,
                               Margin = new Thickness(-4, 1, 0, 0),
                               HorizontalAlignment = HorizontalAlignment.Left,
                               VerticalAlignment = VerticalAlignment.Top,
                               Stretch = Stretch.Uniform,
                               Data = FindResource("MarkerGeometry") as Geometry
                           };
        }

        private Shape RenderLockedMarkerFlag()
        {
            return new Path
                           {
                               Width = 9,
                               Height = 9,
                               Margin = new Thickness(-4, 1, 0, 0),
                               HorizontalAlignment = HorizontalAlignment.Left,
                               VerticalAlignment = VerticalAlignment.Top,
                               Stretch = Stretch.Uniform,
                               Data = FindResource("LockedMarkerGeometry") as Geometry
                           };
        }

        private Shape RenderGeoMarkerFlag()
        {
            // The wide shape's 15 left and -20 right margins shift it to the right of the anchor
            // point rather than centring it.
            return new Path()
            {
                Name = $"FlagPath{Math.Abs(Marker.MarkerNumber)}",
                Width = 30,
                Height = 9,
                Margin = new Thickness(15, 1, -20, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Stretch = Stretch.Uniform,
                Data = FindResource("GeoMarkerGeometry") as Geometry
            };
        }

        #region Dependency Properties

        public MarkerVO SelectedMarker
        {
            get { return (MarkerVO)GetValue(SelectedMarkerProperty); }
            set { SetValue(SelectedMarkerProperty, value); }
        }

        private static void OnSelectedMarkerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MarkerControl)d).OnSelectedMarkerChanged(e);
        }

        protected virtual void OnSelectedMarkerChanged(DependencyPropertyChangedEventArgs e)
        {
            if (Marker != null)
            {
                // When the new selection is this marker, IsSelected becomes true but
                // OnIsSelectedChanged sees matching numbers and issues no second
                // SelectMarkerCommand.
                IsSelected = ((MarkerVO)e.NewValue)?.MarkerNumber == Marker.MarkerNumber;
            }

            UpdateColorState();
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MarkerControl)d).OnIsSelectedChanged(e);
        }

        protected virtual void OnIsSelectedChanged(DependencyPropertyChangedEventArgs e)
        {
            // The command only runs when the control becomes selected and its marker is not
            // already SelectedMarker, which prevents loops with OnSelectedMarkerChanged.
            if (Marker != null
                && Marker.MarkerNumber != SelectedMarker?.MarkerNumber
                && (bool)e.NewValue)
            {
                SelectMarkerCommand.Execute(Marker);
            }
        }

        public MarkerVO Marker
        {
            get { return (MarkerVO)GetValue(MarkerProperty); }
            set { SetValue(MarkerProperty, value); }
        }

        private static void OnMarkerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MarkerControl)d).OnMarkerChanged(e);
        }

        protected virtual void OnMarkerChanged(DependencyPropertyChangedEventArgs e)
        {
            // Foreground is set first because the flag and menu header take their fill from it.
            // UpdateColorState runs before SetFlagSize so the new flag gets the current border
            // brush.
            if (e.NewValue is not MarkerVO marker)
            {
                return;
            }
            Foreground = new SolidColorBrush(marker.GroupColor);
            UpdateColorState();
            SetMarkerToolTip();

            SetFlagSize();

            SetContextMenuHeader();
        }

        private void SetContextMenuHeader()
        {
            if (ContextMenu!.Items[0] is not MenuItem headerItem)
            {
                return;
            }

            headerItem.Foreground = Foreground;
            // A new shape is built because the flag already in LayoutRoot has a parent and a WPF
            // element cannot appear in two places. Its stroke is then forced to black.
            headerItem.Icon = RenderFlagShape();
            ((Shape)headerItem.Icon).Stroke = Brushes.Black;
            headerItem.Header = new TextBlock
                                    {
                                        Text = Marker.Label,
                                        Foreground = Brushes.Black,
                                        FontWeight = FontWeights.Bold
                                    };
        }

        private void SetMarkerToolTip()
        {
            if (Marker == null)
            {
                return;
            }

            // Locked takes precedence, so a locked marker that also snaps to the path shows only
            // the Locked suffix.
            if (Marker.IsLocked)
            {
                ToolTip = $"{Marker.DefaultToolTip} (Locked)";
            }
            else if (Marker.SnapToPath)
            {
                ToolTip = $"{Marker.DefaultToolTip} (on Path)";
            }
            else
            {
                ToolTip = Marker.DefaultToolTip;
            }
        }


        #endregion

        #region User Interactions

        private void EditMarkerMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            // Markers without a payload open the generic change dialog. Markers with one defer to
            // the payload's own edit view.
            if (Marker.Payload == null)
            {
                ShowChangeMarkerDialogCommand.Execute(Marker);
                return;
            }
            Marker.Payload?.ShowEditView();

        }

        private void DeleteMarkerMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            // The marker is deleted only when the user confirms with Ok.
            if (User.Ask(Question.DeleteMarker) == ModalMessageBox.Ok)
            {
                DeleteMarkerCommand.Execute(Marker);
            }
        }

        private void GotoMarkerMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            // Unlike a click, this moves the view around the marker without setting IsSelected.
            SelectAroundMarkerCommand.Execute(Marker);
        }

        #endregion
    }
}
