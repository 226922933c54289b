/*
 * Hosts the GPS window: once a presentation model is assigned, it fills placeholder containers
 * with the error notification, GPS panel, fish GPS panel, geo plot, GPS terminal and nav-assist
 * views. Window state and activation events switch plot drawing and plot input on and off, and
 * closing hides the window instead of destroying it so the model's Show can bring it back. An
 * expander toggles the data pane, and the pane's split ratio is remembered across collapse and
 * expand. Ctrl+Z, Ctrl+Y and the toolbar buttons run undo and redo across all command scopes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Model;
using ELREVEX.Views.Setup.SetupWizard;
using Unity;
using Application = System.Windows.Application;

namespace ELREVEX.Views.GPS
{
    /// <summary>
    /// Interaction logic for GPSWindowView.xaml
    /// </summary>
    public partial class GPSWindowView : System.Windows.Window, IGPSWindowView
    {
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Plot-pane to data-pane height ratio; 1 gives an equal split until a size change records
        /// a real one.
        /// </summary>
        private double PanelRatio = 1;

        public GPSWindowView(IUnityContainer container)
        {
            this.Container = container;
            InitializeComponent();
            this.Activated += this.GPSWindowView_Activated;
            this.Deactivated += this.GPSWindowView_Deactivated;
            this.StateChanged += this.GPSWindowView_StateChanged;

            CommandHistory.UndoRedoHistoryChangedEvent += CommandHistoryOnUndoRedoHistoryChangedEvent;
        }

        /// <summary>
        /// DataContext is set before InjectViews because injection reads child models through
        /// Model.
        /// </summary>
        public IGPSWindowPresentationModel Model
        {
            get { return (IGPSWindowPresentationModel)this.DataContext; }
            set 
            { 
                this.DataContext = value;

                this.InjectViews();
            }
        }

        public void DataPulse()
        {
            this.GPSIncomingDataIndicator.Pulse();
        }

        /// <summary>
        /// Drawing stops while minimized, since nothing is visible, and resumes on any other state.
        /// </summary>
        private void GPSWindowView_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Minimized)
            {
                this.Model.GeoPlotModel.DisableDrawing();
            }
            else
            {
                this.Model.GeoPlotModel.EnableDrawing();
            }
        }

        /// <summary>
        /// The plot accepts input only while this window is the active window.
        /// </summary>
        private void GPSWindowView_Deactivated(object sender, EventArgs e)
        {
            this.GeoPlotHolder.IsEnabled = false;
        }

        private void GPSWindowView_Activated(object sender, EventArgs e)
        {
            this.GeoPlotHolder.IsEnabled = true;
        }

        /// <summary>
        /// Cancelling the close and hiding keeps the window and its injected views alive so Show
        /// can reuse them; drawing is stopped while hidden.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            this.Model.GeoPlotModel.DisableDrawing();
            this.Hide();
            base.OnClosing(e);
        }

        /// <summary>
        /// The error view and nav-assist model come from the container; the other views come from
        /// the presentation model's child models.
        /// </summary>
        private void InjectViews()
        {
            var errMonitorPm = this.Container.Resolve<Error.IErrorMonitorPresentationModel>();
            var errorNotificationView = this.Container.Resolve<Error.IErrorNotificationView>();
            errorNotificationView.Model = errMonitorPm;

            this.SetupNotificationLayer.Children.Add(errorNotificationView as UIElement);
            
            this.GPSPanelHolder.Children.Add(this.Model.GPSPanelModel.View as System.Windows.Controls.UserControl);

            // The fish GPS panel is created directly here, while the other panels come from their
            // models.
            var view = new FishGPSPanelView();
            this.FishGPSPanelHolder.Children.Add(view);

            this.GeoPlotControlPanelHolder.Children.Add(this.Model.GeoPlotModel.ControlPanelView as System.Windows.Controls.UserControl);
            this.GeoPlotHolder.Children.Add(this.Model.GeoPlotModel.View as System.Windows.Controls.UserControl);

            // The terminal is set to GPS before it is shown so it displays that device's traffic.
            this.Model.GPSTerminalModel.DeviceType = DeviceType.Gps;
            this.GPSTerminalHolder.Children.Add(this.Model.GPSTerminalModel.View as System.Windows.Controls.UserControl);


            var navAssistPm = this.Container.Resolve<NavAssist.INavAssistPresentationModel>();            
            this.NavAssistHolder.Children.Add(navAssistPm.View as System.Windows.Controls.UserControl);
        }

        /// <summary>
        /// The ratio is recorded only while expanded; collapsed heights would not reflect the
        /// user's split.
        /// </summary>
        private void GeoPlotHolder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.DataViewExpander.IsExpanded)
            {
                // Both heights are held to at least 25, which keeps the ratio finite when a row is
                // tiny; e.g. plot 600 and data 150 plus nav 50 gives a ratio of 3.
                var plotPaneHeight = Math.Max(25, this.PlotPanelRow.ActualHeight);
                var gpsPanelHeight = Math.Max(25, this.DataViewRow.ActualHeight + this.NavViewPanel.ActualHeight);

                this.PanelRatio = plotPaneHeight / gpsPanelHeight;                
            }
        }

        private void Expander_Expanded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.PlotAndDataSplitter.IsEnabled = true;
            this.PlotAndDataSplitter.Visibility = Visibility.Visible;

            this.NavViewPanel.Margin = new Thickness(0, 0, 0, 6);

            // Star sizing restores the remembered split: with a ratio of 3 the plot row gets three
            // quarters of the shared height.
            this.PlotPanelRow.Height = new GridLength(this.PanelRatio, GridUnitType.Star);
            this.DataViewRow.Height = new GridLength(1, GridUnitType.Star);
        }

        /// <summary>
        /// Collapsed, the splitter is hidden and the data row shrinks to its content while the plot
        /// takes the rest.
        /// </summary>
        private void Expander_Collapsed(object sender, System.Windows.RoutedEventArgs e)
        {
            this.PlotAndDataSplitter.IsEnabled = false;
            this.PlotAndDataSplitter.Visibility = Visibility.Collapsed;

            this.NavViewPanel.Margin = new Thickness(0, 0, 0, 0);

            this.PlotPanelRow.Height = new GridLength(1, GridUnitType.Star);
            this.DataViewRow.Height = new GridLength(1, GridUnitType.Auto);
        }
    
        private void LayoutRoot_OnKeyUp(object sender, KeyEventArgs e)
        {
          
            // Requires Ctrl alone, so combinations such as Ctrl+Shift+Z do nothing here.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.Y:
                        SurveyCommands.RedoLastCommand.Execute(CommandScopes.All);

                        break;
                    case Key.Z:
                        SurveyCommands.UndoLastCommand.Execute(CommandScopes.All);
                        break;

                    default:
                        break;
                }
            }

        }

        /// <summary>
        /// The toolbar buttons act like the keyboard shortcuts, undoing or redoing across all
        /// scopes.
        /// </summary>
        private void UndoButton_OnClick(object sender, RoutedEventArgs e)
        {
            SurveyCommands.UndoLastCommand.Execute(CommandScopes.All);
        }

        private void RedoButton_OnClick(object sender, RoutedEventArgs e)
        {
            SurveyCommands.RedoLastCommand.Execute(CommandScopes.All);
        }


        private void CommandHistoryOnUndoRedoHistoryChangedEvent(CommandHistoryChangedEventArgs args)
        {
        }
    }
}
