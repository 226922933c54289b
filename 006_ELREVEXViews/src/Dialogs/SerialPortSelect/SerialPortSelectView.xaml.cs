/*
 * User control for choosing and connecting a device port. The choices are COM, USB, WiFi
 * ("FreeWheel"), mock or none, picked with radio buttons and combo boxes. Its presentation model
 * is the DataContext, and assigning Model syncs the radio buttons, the connect button label and
 * the port lists from it. Connect works the other way: it copies the radio choice into
 * Model.SelectedPortType, validates COM settings only, saves them and calls Model.Connect. Radio
 * clicks and combo selection changes first disconnect a live connection, and list refreshes
 * restore the previous combo selection so it is not lost.
 */
using System.IO.Ports;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELREVEX.Views.Shared;
using ELREVEX.Infrastructure;
using ELREVEX.Model;


namespace ELREVEX.Views.Dialogs.SerialPortSelect
{
    /// <summary>
    /// Interaction logic for SerialPortSelectView.xaml
    /// </summary>
    public partial class SerialPortSelectView : UserControl, ISerialPortSelector
    {
        /// <summary>
        /// Filled by ParseBaudRate through TryParse's out parameter; TryParse sets it to 0 when
        /// parsing fails.
        /// </summary>
        private int _comPortBaudRate;
       
        public SerialPortSelectView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Both mock port types map to the single mock radio button, so the view cannot tell them
        /// apart. The exact mock type is derived again from the device type in
        /// GetSelectedPortTypeFromView.
        /// </summary>
        public void UpdateSelectedPortType()
        {
            ComPortRadioButton.IsChecked = (this.Model.SelectedPortType == SerialPortType.COM);

            UsbPortRadioButton.IsChecked = (this.Model.SelectedPortType == SerialPortType.USB);

            FreeWheelRadioButton.IsChecked = (this.Model.SelectedPortType == SerialPortType.WiFi);

            MockPortRadioButton.IsChecked = (this.Model.SelectedPortType == SerialPortType.MockMagPort || this.Model.SelectedPortType == SerialPortType.MockGPSPort);

            NullPortRadioButton.IsChecked = (this.Model.SelectedPortType == SerialPortType.None);

            this.ResetComboBoxesToConfig();
        }

        public void RefreshDeviceLists()
        {
            this.RefreshComPortList();
            this.RefreshUsbPortList();
            this.RefreshFreeWheelList();
        }

        #region ISerialPortSelector Implementation

        /// <summary>
        /// Model is the DataContext itself. It must be assigned before Show or any handler runs,
        /// since nearly every method reads it.
        /// </summary>
        public ISerialPortSelectorPresentationModel Model
        {
            get { return (ISerialPortSelectorPresentationModel)this.DataContext; }
            set 
            { 
                this.DataContext = value;

                //Update the UI indicators to reflect the current state of the device
                this.UpdateConnectionIndicators();
                this.UpdateSelectedPortType();
            }
        }

        public void Show()
        {
            this.UpdateSelectedPortType();
            this.UpdateConnectionIndicators();
        }


        /// <summary>
        /// Only Disconnected, Connected and NoResponse change the label; any other status keeps the
        /// previous text.
        /// </summary>
        public void UpdateConnectionIndicators()
        {
            switch (Model.ConnectionStatus)
            {
                case DeviceConnectionStatus.Disconnected:
                    ConnectionButtonLabel.Text = "Connect";
                    break;
                case DeviceConnectionStatus.Connected:
                case DeviceConnectionStatus.NoResponse:
                    ConnectionButtonLabel.Text = "Disconnect";
                    break;
                default:
                    break;
            }
        }

        public void DataPulse()
        {
            PulseIndicator.Pulse();
        }

        #endregion
   
        #region Events Handlers

        /// <summary>
        /// Setting IsChecked in code does not raise the radio button's Click, so the model's port
        /// type is not updated here. It changes later, when Connect reads the radio buttons.
        /// </summary>
        private void UsbPortComboBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.UsbPortRadioButton.IsChecked = true;
        }

        private void ComPortComboBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.ComPortRadioButton.IsChecked = true;
        }

        /// <summary>
        /// Asks the model to look up the FreeWheel host name; the result is not read here.
        /// </summary>
        private void RefreshFreeWheelList()
        {
            Model.GetFreeWheelHostName();
        }



        private void RefreshUsbPortList()
        {
            // Save and restore the current Selected item during the refresh
            // Otherwise the SelectionChanged event won't fire when the current item is reselected
            object o_selected_item = this.UsbPortComboBox.SelectedItem;

            this.Model.RefreshUsbPortList();

            this.UsbPortComboBox.SelectedItem = o_selected_item;
        }


        private void RefreshComPortList()
        {
            // Save selected item to restore SelectionChanged event
            object o_selected_item = this.ComPortComboBox.SelectedItem;

            this.Model.RefreshComPortList();

            // Restore selected item to restore SelectionChanged event
            this.ComPortComboBox.SelectedItem = o_selected_item;
        }
        #endregion

        /// <summary>
        /// Radio buttons are checked in a fixed order; when none is checked the result is None.
        /// </summary>
        SerialPortType GetSelectedPortTypeFromView()
        {
            // The first checked button wins in the order COM, USB, WiFi, mock. For example, mock
            // on a Gps device gives MockGPSPort, and mock on any other device type gives
            // MockMagPort.
            SerialPortType selected_port_type = SerialPortType.None;

            if (ComPortRadioButton.IsChecked == true)
                selected_port_type = SerialPortType.COM;
            else if (UsbPortRadioButton.IsChecked == true)
                selected_port_type = SerialPortType.USB;
            else if (FreeWheelRadioButton.IsChecked == true)
                selected_port_type = SerialPortType.WiFi;
            else if (MockPortRadioButton.IsChecked == true)
                selected_port_type = Model.DeviceDescriptor.DeviceType == DeviceType.Gps ? SerialPortType.MockGPSPort : SerialPortType.MockMagPort;
            else
                selected_port_type = SerialPortType.None;

            return selected_port_type;
        }

        #region Combo Box Event Handlers
        /// <summary>
        /// Picking another port while connected drops the current connection instead of leaving it
        /// on the old port.
        /// </summary>
        private void ComPortComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Model.IsConnected)
                this.Disconnect();
        }

        private void UsbPortComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Model.IsConnected)
                this.Disconnect();
        }

        private void ComPortComboBox_DropDownOpened(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The USB list is rescanned each time its drop-down opens, with the current selection
        /// kept.
        /// </summary>
        private void UsbPortComboBox_DropDownOpened(object sender, EventArgs e)
        {
            this.RefreshUsbPortList();
        }
        #endregion

        /// <summary>
        /// Selects by SelectedValue; a name that matches no item leaves the combo box without a
        /// match.
        /// </summary>
        public void UpdateComPortSelection(string comPortName)
        {
            this.ComPortComboBox.SelectedValue = comPortName;
        }

        public void UpdateUsbPortSelection(string usbPortName)
        {
            this.UsbPortComboBox.SelectedValue = usbPortName;
        }

        #region Connection Array Methods
        //Click event from the connect button.
        //Determine disconnect or connect then process accordingly
        private void ConnectionButton_Click(object sender, RoutedEventArgs e)
        {
            // Connected, NoResponse and any other non-Disconnected status, count as
            // connected here, so the button disconnects.
            if (Model.ConnectionStatus == DeviceConnectionStatus.Disconnected)
                this.Connect();
            else
                this.Disconnect();
        }

        //Get configuration options from the form
        //Validate the selected port, save its settings and then connect
        private void Connect()
        {
            // Non-COM port types skip validation and always attempt to connect. For COM, a missing
            // port or bad baud rate shows an error and skips both the save and the connect. The
            // connection indicators are refreshed in either case.
            bool port_configured_ok = true;

            this.Model.SelectedPortType = GetSelectedPortTypeFromView();

            //Get the currently selected port and other options

            if (Model.SelectedPortType == SerialPortType.COM)
            {
                port_configured_ok = ValidateComPort();
                if (port_configured_ok)
                {
                    this.Model.SaveComPortSettings(this.ComPortComboBox.Text);
                }

            }
            else
 
                port_configured_ok = true;

            if (port_configured_ok)
                this.Model.Connect();

            this.UpdateConnectionIndicators();
        }

        private bool ParseBaudRate()
        {
            // Converts the baud-rate text to a number. For example, "9600" stores 9600 and returns
            // true, while "" or "abc" stores 0 and returns false.
            return Int32.TryParse(ComPortBaudRateTB.Text, out this._comPortBaudRate);
        }

        private bool ValidateFreeWheelPort()
        {
            bool port_param_ok = true;

            if (!this.Model.FreeWheelHostAvailable)
            {
                User.Tell("No compatible servers found on the network.", Infrastructure.Events.Errors.MessageTypes.Warning, false);
                 port_param_ok = false;
            }

            return port_param_ok;
        }


        private bool ValidateComPort()
        {
            bool port_param_ok = true;

            // An empty selection returns at once, so the baud rate is not checked and only one
            // error box appears.
            if (ComPortComboBox.SelectedIndex == -1 || ComPortComboBox.Text == "")
            {
                MessageBox.Show("COM port not selected", "COM Setup Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            if (!ParseBaudRate())
            {
                MessageBox.Show("Baud Rate is not valid", "Port Configuration Error", MessageBoxButton.OK, MessageBoxImage.Error);
                port_param_ok = false;
            }

            return port_param_ok;
        }

        private bool ValidateUsbPort()
        {
            bool port_param_ok = true;

            // Validate USB port selection
            if (UsbPortComboBox.SelectedIndex == -1)
            {
                MessageBox.Show("USB port not selected", "USB Setup Error", MessageBoxButton.OK, MessageBoxImage.Error);
                port_param_ok = false;
            }

            return port_param_ok;
        }

        #endregion

        #region Port Selection Helpers

        /// <summary>
        /// Reset the CB contents, ensuring the current selections are reselected.
        /// </summary>
        private void ResetComboBoxesToConfig()
        {
            this.RefreshDeviceLists();
        }

        /// <summary>
        /// Compares each item's ToString with the port name. The loop does not stop at a match, so
        /// when several items match, the last one stays selected.
        /// </summary>
        private static void SelectComboBoxItem(ComboBox cb, string portName)
        {
            if (cb.Items.Count == 0)
            {
                return;
            }

            foreach (object o_item in cb.Items)
            {
                if (o_item.ToString() == portName)
                {
                    cb.SelectedItem = o_item;
                }
            }
        }
        #endregion

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.RefreshDeviceLists();
        }

        public void Hide()
        {
            // Looks two levels up the tree for a host Window and closes it. Without one, the
            // control only collapses itself.
            System.Windows.Window wnd_parent = ((this.Parent as FrameworkElement).Parent as Window);

            if (wnd_parent != null)
                wnd_parent.Close();
            else
                this.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void Disconnect()
        {
            Model.Disconnect();
            this.UpdateConnectionIndicators();
        }

        /// <summary>
        /// Each radio click disconnects first and then asks the model to set up its serial port.
        /// </summary>
        private void FreeWheelRadioButton_Click(object sender, RoutedEventArgs e)
        {
            Disconnect();
            Model.SetSerialPort();
            RefreshFreeWheelList();
         }

        private void UsbPortRadioButton_Click(object sender, RoutedEventArgs e)
        {
            Disconnect();
            Model.SetSerialPort();
            RefreshUsbPortList();
        }

        private void ComPortRadioButton_Click(object sender, RoutedEventArgs e)
        {
            Disconnect();
            Model.SetSerialPort();
        }

        private void MockPortRadioButton_Click(object sender, RoutedEventArgs e)
        {
            Disconnect();
            // Only the mock click writes SelectedPortType before SetSerialPort, since the mock
            // type depends on the device type. The other radio buttons leave it unchanged until
            // Connect.
            Model.SelectedPortType = GetSelectedPortTypeFromView();
            Model.SetSerialPort();
        }

        private void TxcvrConnection_OnClick(object sender, RoutedEventArgs e)
        {
        }

        private void NullPortRadioButton_Click(object sender, RoutedEventArgs e)
        {
            Disconnect();
            Model.SetSerialPort();
        }
 
    }

}
