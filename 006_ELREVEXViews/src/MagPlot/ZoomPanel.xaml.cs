/*
 * Hosts a zoom slider panel that slides out of view on its own when auto-hide is on. A
 * three-second DispatcherTimer started in the constructor plays the "HideSlider" storyboard unless
 * the mouse is over the panel, in which case the timer restarts. Mouse enter shows the panel again
 * and restarts the timer. AutoHide is loaded from and written back to AppSettings, and its state
 * is mirrored into the first context menu item. Zoom menu items pass a parsed TimeSpan to
 * Model.ChangeTimeScale, so Model must be assigned before those menus are used.
 */
using System;
using System.Windows.Controls.Primitives;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using UserControl = System.Windows.Controls.UserControl;

namespace ELREVEX.Views.MagPlot
{
    public partial class ZoomPanel : UserControl
    {
        /// <summary>
        /// The timer fires once per cycle because the tick handler stops it first.
        /// </summary>
        private DispatcherTimer HideTimer;
        /// <summary>
        /// snappingThumb is true only while SnapThumbToZero assigns the slider value.
        /// </summary>
        bool snappingThumb;
        public ZoomPanel()
        {
            InitializeComponent();
            HideTimer = new DispatcherTimer();
            HideTimer.Interval = TimeSpan.FromSeconds(3);
            HideTimer.Tick += HideTimer_Tick;
            HideTimer.Start();
            // TryFindResource returns null when a key is absent, so either storyboard may be null.
            HideSliderPanelStoryBoard = TryFindResource("HideSlider") as Storyboard;
            ShowSliderPanelStoryBoard = TryFindResource("ShowSlider") as Storyboard;
        
            // This must come after the timer and storyboards are set up, because a value differing
            // from the default true fires OnAutoHideChanged, which uses HideTimer and
            // ShowSliderPanelStoryBoard.
            AutoHide = AppSettings.AutoHideMagProfileHorizontalSlider;
        }
        
        /// <summary>
        /// Model is assigned from outside and is read only by ZoomMenuItem_Click.
        /// </summary>
        public IMagPlotPresentationModelBase Model { get; set; }

        public TimeSpan TimelineSpan
        {
            get { return (TimeSpan)GetValue(TimelineSpanProperty); }
            set { SetValue(TimelineSpanProperty, value); }
        }

        public static readonly DependencyProperty TimelineSpanProperty =
            DependencyProperty.Register("TimelineSpan", typeof(TimeSpan), typeof(ZoomPanel), 
                new FrameworkPropertyMetadata(TimeSpan.Zero, 
                    FrameworkPropertyMetadataOptions.None, OnTimelineSpanChanged));

        static void OnTimelineSpanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanel)d).OnTimelineSpanChanged(e);
        }

        /// <summary>
        /// TimelineSpan and Delta have empty change hooks, so setting them triggers nothing here.
        /// </summary>
        protected virtual void OnTimelineSpanChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public double Delta
        {
            get { return (double)GetValue(DeltaProperty); }
            set { SetValue(DeltaProperty, value); }
        }

        public static readonly DependencyProperty DeltaProperty =
            DependencyProperty.Register("Delta", typeof(double), typeof(ZoomPanel), 
                new FrameworkPropertyMetadata(0.0, 
                    FrameworkPropertyMetadataOptions.None, OnDeltaChanged));

        static void OnDeltaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanel)d).OnDeltaChanged(e);
        }

        protected virtual void OnDeltaChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        protected Storyboard ShowSliderPanelStoryBoard { get; set; }
        protected Storyboard HideSliderPanelStoryBoard { get; set; }

        private void HideTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped before the AutoHide check, so turning auto-hide off also ends
            // the cycle.
            HideTimer.Stop();

            if (!AutoHide)
            {
                return;
            }
            if (!SliderPanel.IsMouseOver)
            {
                // The hide animation is skipped when the panel already has no height or the
                // storyboard was not found.
                if (SliderPanel.ActualHeight != 0 && HideSliderPanelStoryBoard != null)
                {
                    HideSliderPanelStoryBoard.Begin();
                }
            }
            else
            {
                // Restart the hide timer
                HideTimer.Start();
            }
        }

        private void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }

        private void ZoomSlider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
        }

        private void ZoomSlider_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void SnapThumbToZero(Slider slider)
        {
            // The flag is raised around the assignment so that a ValueChanged raised synchronously
            // by it can be told apart from a user drag.
            snappingThumb = true;
            slider.Value = 0;
            snappingThumb = false;
        }

        private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering always shows the panel, but the hide countdown restarts only under
            // auto-hide.
            if (AutoHide)
            {
                HideTimer.Start();
            }
            ShowSliderPanelStoryBoard.Begin();
        }

        public void SetMenu(string resourceKey)
        {
            ContextMenu menu = TryFindResource(resourceKey) as ContextMenu;
            if (menu != null)
            {
                ZoomSlider.ContextMenu = menu;
                // The first item of the menu is taken as the auto-hide toggle; if it is not a
                // MenuItem, its check state is left alone.
                var autoHideMenuItem = menu.Items[0] as MenuItem;
                if (autoHideMenuItem != null)
                {
                    autoHideMenuItem.IsChecked = AutoHide;
                }
            }
        }


        private void ZoomSlider_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void SliderPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the panel hides it at once rather than waiting for the timer.
            if (AutoHide)
            {
                HideSliderPanelStoryBoard.Begin();
            }
        }

        private void AutoHideMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            // Toggling goes through OnAutoHideChanged, which handles the timer and persists the
            // setting.
            AutoHide = !AutoHide;
        }

        private void ZoomMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = (MenuItem)sender;
            // For example, "01:00:00" parses as one hour. Any parameter that fails to parse falls
            // back to the full survey duration.
            if (TimeSpan.TryParse(menuItem.CommandParameter.ToString(), out var timeSpan))
            {
                Model.ChangeTimeScale(timeSpan);
            }
            else
            {
                Model.ChangeTimeScale(Model.SurveyTimeline.Duration);
            }
        }


        public bool AutoHide
        {
            get { return (bool)GetValue(AutoHideProperty); }
            set { SetValue(AutoHideProperty, value); }
        }

        public static readonly DependencyProperty AutoHideProperty =
            DependencyProperty.Register("AutoHide", typeof(bool), typeof(ZoomPanel), 
                new FrameworkPropertyMetadata(true, 
                    FrameworkPropertyMetadataOptions.None, OnAutoHideChanged));

        static void OnAutoHideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanel)d).OnAutoHideChanged(e);
        }
        
        /// <summary>
        /// Every change is persisted. Turning auto-hide off stops the timer and shows the panel so
        /// it cannot stay hidden.
        /// </summary>
        protected virtual void OnAutoHideChanged(DependencyPropertyChangedEventArgs e)
        {
            if (AutoHide)
            {
                HideTimer.Start();
            }
            else
            {
                HideTimer.Stop();
                ShowSliderPanelStoryBoard.Begin();
            }
            AppSettings.AutoHideMagProfileHorizontalSlider = AutoHide;
        }
    }
}
