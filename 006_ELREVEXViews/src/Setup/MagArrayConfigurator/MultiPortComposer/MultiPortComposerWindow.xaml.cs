/*
 * Builds, in code, one grid row per port-to-slot mapping of the view model, each row holding a
 * status badge and a serial port selector. The rows are rebuilt when the view model is replaced,
 * when it reports changed mappings, or when a survey reload finishes on a multiport structure.
 * When the reloaded structure is not multiport, the window is closed, and the closing handler
 * turns that into hiding. Each selector is resolved from the container and, on connect, asks the
 * view model to assign a slot to that connection's proxy id.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Model;
using ELREVEX.Views.Dialogs.SerialPortSelect;
using Prism.Events;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using Unity;

namespace ELREVEX.Views.Setup.MagArrayConfigurator.MultiPortComposer
{
    public partial class MultiPortComposerWindow : Window
    {
        private readonly IUnityContainer _container;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMag _mag;

        public MultiPortComposerVM? ViewModel
        {
            set
            {
                // Detaching from the old view model first stops a replaced one from still
                // triggering rebuilds of this window.
                if (DataContext is MultiPortComposerVM oldVM)
                {
                    oldVM.PortToSlotMappingsChanged -= PortToSlotMappings_Changed;
                }

                DataContext = value;

                if (value is not null)
                {
                    value.PortToSlotMappingsChanged += PortToSlotMappings_Changed;
                }
                // With a null value InjectViews returns before clearing, so the grid keeps its
                // current rows.
                InjectViews();
            }
            get { return DataContext as MultiPortComposerVM; }
        }

        private void PortToSlotMappings_Changed(object? sender, EventArgs e)
        {
            InjectViews();
        }

        public MultiPortComposerWindow(IUnityContainer container, IEventAggregator eventAggregator, IMag mag)
        {
            _container = container;
            _eventAggregator = eventAggregator;
            _mag = mag;
            InitializeComponent();
            Closing += OnClosing;
        }

        /// <summary>
        /// Close calls, such as the one in OnSurveyChanged, end up hiding the window instead, so
        /// the same instance can be shown again.
        /// </summary>
        private void OnClosing(object? sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Skips resolving and subscribing when the window is shown in the XAML designer.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // Resolves a view model only when none was set before initialization; assigning it
            // runs the setter, which subscribes and builds the rows.
            ViewModel ??= _container.Resolve<MultiPortComposerVM>();

            _eventAggregator.GetEvent<ReloadSurveyEvent>().Subscribe(OnSurveyChanged);
        }

        private void OnSurveyChanged(ReloadSurveyEventArgs args)
        {
            // Only events raised after the load finishes are acted on; the rest are ignored.
            if (args.IsAfterLoad)
            {
                if (_mag.Structure.IsMultiport)
                {
                    InjectViews();
                }
                else
                {
                    // Nothing to compose for a single-port structure, so the window is closed,
                    // which OnClosing turns into hiding.
                    Close();
                }
            }
        }

        public void InjectViews()
        {
            if (ViewModel is null)
            {
                return;
            }

            // Children and row definitions are both cleared so repeated calls don't pile up rows;
            // with three mappings the grid ends with exactly three rows.
            BaseGrid.Children.Clear();
            BaseGrid.RowDefinitions.Clear();

            foreach (PortToSlotMappingVM portToSlotMapping in ViewModel.PortToSlotMappings)
            {
                IDeviceConnection deviceConnection = portToSlotMapping.DeviceConnection;
                RowDefinition rowDefinition = new()
                {
                    Height = GridLength.Auto
                };
                BaseGrid.RowDefinitions.Add(rowDefinition);

                // The circle sits 45 px in and the label 52 px in, so the 22 px circle spans 45 to
                // 67 px and the label text starts inside it.
                Thickness buttonMargin = new(45, 0, 0, 0);

                Grid labelGrid = new Grid();
                labelGrid.ColumnDefinitions.Add(new ColumnDefinition());
                labelGrid.RowDefinitions.Add(new RowDefinition());
                // The circle's and label's bindings, such as StatusFillBrush and SlotVM.Name,
                // resolve against this mapping through the inherited DataContext.
                labelGrid.DataContext = portToSlotMapping;

                Ellipse circle = new()
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = buttonMargin,
                    Height = 22,
                    Width = 22,
                };
                circle.SetBinding(Shape.StrokeProperty, new Binding("StatusStrokeBrush"));
                circle.SetBinding(Shape.FillProperty, new Binding("StatusFillBrush"));
                Grid.SetColumn(circle, 0);
                Grid.SetRow(circle, 0);

                TextBlock label = new()
                {
                    FontWeight = FontWeights.Bold,
                    Margin = new Thickness(52, 0, 0, 0),
                    FontFamily = new System.Windows.Media.FontFamily("Consolas"),
                    FontSize = 14.0,
                    Foreground = System.Windows.Media.Brushes.Black,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,
                };
                var nameBinding = "SlotVM.Name";
                label.SetBinding(TextBlock.TextProperty, new Binding(nameBinding));
                // ZIndex 1 keeps the name above the status control and circle, which share the
                // same cell.
                label.SetValue(Panel.ZIndexProperty, 1);
                Grid.SetColumn(label, 0);
                Grid.SetRow(label, 0);

                labelGrid.Children.Add(new PortStatuControl() { Margin = new Thickness(8) });
                labelGrid.Children.Add(circle);
                labelGrid.Children.Add(label);

                ISerialPortSelectorPresentationModel psm = GetPortSelector(deviceConnection);
                StackPanel stackpanel = new() { Orientation = Orientation.Horizontal };
                stackpanel.Children.Add(labelGrid);
                stackpanel.Children.Add((UIElement)psm.View);
                // The row index is the count after the Add, so the first mapping lands in row 0,
                // the second in row 1, and so on.
                Grid.SetRow(stackpanel, BaseGrid.RowDefinitions.Count - 1);
                Grid.SetColumn(stackpanel, 0);
                BaseGrid.Children.Add(stackpanel);
            }
        }

        public ISerialPortSelectorPresentationModel GetPortSelector(IDeviceConnection deviceConnection)
        {

            // Uses the selector registered under the name "WideControl".
            var portSelector = _container.Resolve<ISerialPortSelector>("WideControl");
            var result = _container.Resolve<ISerialPortSelectorPresentationModel>();
            // The closure captures this row's connection, so connecting passes that connection's
            // ProxyId to whichever view model is set at that moment.
            result.OnConnect = () =>
            {
                ViewModel?.AssignSlotToConnection(deviceConnection.DeviceDescriptor.ProxyId);
            };
            result.View = portSelector;
            result.DeviceConnection = deviceConnection;
            // Every row starts with the same defaults: 115200 baud over USB.
            result.ComPortBaudRate = 115200;
            result.SelectedPortType = SerialPortType.USB;
            return result;
        }
    }
}
