/*
 * Lets the user choose a port type and port, then connect or disconnect, through a presentation
 * model that is stored as the control's DataContext. Assigning Model syncs the radio buttons, the
 * connection label and both combo boxes from that model. A radio-button click disconnects, calls
 * SetSerialPort, and reloads the list for that port type. The connection button toggles between
 * Connect and Disconnect. RefreshComPortList and the COM SelectionChanged handler share the
 * _refreshingComPorts flag, so rebuilding the list does not drop a live link.
 */
using CommunityToolkit.Mvvm.Input;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using Errors = ELREVEX.Infrastructure.Events.Errors;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.Dialogs.SerialPortSelect;
/// <summary>
/// Interaction logic for RepeaterPortSelectView.xaml
/// </summary>
public partial class RepeaterPortSelectorView : System.Windows.Controls.UserControl, ISerialPortSelector
{
    /// <summary>
    /// Set only while RefreshComPortList rebuilds the COM items, so that
    /// ComPortComboBox_SelectionChanged can tell list-driven selection changes from user ones.
    /// </summary>
    private bool _refreshingComPorts;

    public RepeaterPortSelectorView()
    {
        InitializeComponent();
    }

    public void UpdateSelectedPortType()
    {
        // Each radio button is checked only when its port type matches, so a type other than these
        // three leaves all of them unchecked.
        ComPortRadioButton.IsChecked = Model.SelectedPortType == SerialPortType.COM;
        UsbPortRadioButton.IsChecked = Model.SelectedPortType == SerialPortType.USB;
        FreeWheelRadioButton.IsChecked = Model.SelectedPortType == SerialPortType.WiFi;

        ResetComboBoxesToConfig();
    }

    public void RefreshDeviceLists() => RefreshComPortList();


    public ISerialPortSelectorPresentationModel Model
    {
        // Casting throws InvalidCastException if DataContext holds another type, and a null
        // DataContext yields null here.
        get => (ISerialPortSelectorPresentationModel)DataContext;
        set
        {
            // DataContext must be assigned first, because both update calls below read Model.
            DataContext = value;
            UpdateConnectionIndicators();
            UpdateSelectedPortType();
        }
    }

    public void Show()
    {
        UpdateSelectedPortType();
        UpdateConnectionIndicators();
    }

    public void UpdateConnectionIndicators()
    {
        switch (Model.ConnectionStatus)
        {
            case DeviceConnectionStatus.Disconnected: ConnectionButtonLabel.Text = "Connect"; break;
            case DeviceConnectionStatus.Connected: ConnectionButtonLabel.Text = "Disconnect"; break;
            // NoResponse offers Disconnect, as Connected does; any other status leaves the label
            // unchanged.
            case DeviceConnectionStatus.NoResponse: ConnectionButtonLabel.Text = "Disconnect"; break;
            default: break;
        }
    }

    public void DataPulse() => PulseIndicator.Pulse();

    private void UsbPortComboBox_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) => UsbPortRadioButton.IsChecked = true;
    private void ComPortComboBox_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) { }

    private void RefreshFreeWheelList() => Model.GetFreeWheelHostName();

    private void RefreshUsbPortList()
    {
        // The selection is captured before the model reloads its USB list and is reassigned
        // afterward.
        var selected = UsbPortComboBox.SelectedItem;
        Model.RefreshUsbPortList();
        UsbPortComboBox.SelectedItem = selected;
    }

    private void RefreshComPortList()
    {
        var startTime = DateTime.Now;
        var selected = ComPortComboBox.SelectedItem;
        _refreshingComPorts = true;
        try
        {
            // The COM combo box is filled through Items directly, so it cannot use ItemsSource;
            // WPF throws InvalidOperationException from Items.Clear while ItemsSource is set.
            ComPortComboBox.Items.Clear();
            Model.RefreshComPortList();
            foreach (var comPort in Model.ComPortNames)
            {
                ComPortComboBox.Items.Add(comPort);
            }
            ComPortComboBox.SelectedItem = selected;
        }
        finally
        {
            _refreshingComPorts = false;
        }
        var refreshTime = (DateTime.Now - startTime).TotalMilliseconds;
    }

    private SerialPortType GetSelectedPortTypeFromView() => SerialPortType.COM;

    private void RepeaterSelectionButton_Unchecked(object sender, RoutedEventArgs e)
    {
        if (Model.IsConnected)
        {
            Disconnect();
        }
    }

    private void ConnectionButton_Click(object sender, RoutedEventArgs e)
    {
        if (Model.IsConnected)
        {
            Disconnect();
        }
        else
        {
            Connect();
        }
    }

    private void Connect()
    {
        var valid = true;
        // The selected port type is stored in the model before the COM check.
        Model.SelectedPortType = GetSelectedPortTypeFromView();
        if (Model.SelectedPortType == SerialPortType.COM)
        {
            valid = ValidateComPort();
            // Settings are saved only after validation passes, and Model.Connect is skipped when
            // valid is false. The label is refreshed either way.
            if (valid)
            {
                Model.SaveComPortSettings(ComPortComboBox.Text);
            }
        }
        else
        {
            valid = true;
        }

        if (valid)
        {
            Model.Connect();
        }
        UpdateConnectionIndicators();
    }

    /// <summary>
    /// Only checks that the text parses as an int and discards the value. For example, "9600"
    /// passes and "96k" fails.
    /// </summary>
    private bool ParseBaudRate() => int.TryParse(ComPortBaudRateTB.Text, out _);

    private bool ValidateFreeWheelPort()
    {
        if (!Model.FreeWheelHostAvailable)
            User.Tell("No compatible server found on the network.", Errors.MessageTypes.Warning, false);

        return Model.FreeWheelHostAvailable;
    }

    private bool ValidateComPort()
    {
        // The first failing check shows its message box and returns false, so at most one error
        // box appears per attempt.
        if (ComPortComboBox.SelectedIndex == -1 || ComPortComboBox.Text == "")
        {
            MessageBox.Show("COM port not selected", "COM Setup Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
        if (!ParseBaudRate())
        {
            MessageBox.Show("Baud Rate is not valid", "Port Configuration Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        return true;
    }

    private bool ValidateUsbPort()
    {
        if (UsbPortComboBox.SelectedIndex == -1)
        {
            MessageBox.Show("USB port not selected", "USB Setup Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        return true;
    }

    private void ResetComboBoxesToConfig()
    {
        RefreshDeviceLists();
        SelectComboBoxItem(ComPortComboBox, Model.ComPortName);
        SelectComboBoxItem(UsbPortComboBox, Model.UsbPortName);
    }

    /// <summary>
    /// Matches items by their ToString text. With duplicate names the last match stays selected.
    /// With no match, including a null name, the current selection is kept.
    /// </summary>
    private static void SelectComboBoxItem(ComboBox cb, string? portName)
    {
        if (cb.Items.Count == 0) return;
        foreach (var item in cb.Items)
        {
            if (item.ToString() == portName)
            {
                cb.SelectedItem = item;
            }
        }
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e) => Hide();

    private void RefreshButton_Click(object sender, RoutedEventArgs e) => RefreshComPortList();

    public void Hide()
    {
        // Closes the hosting window when this control sits directly inside a Window's content
        // element; otherwise it only hides the control.
        if (Parent is FrameworkElement fe && fe.Parent is Window w)
        {
            w.Close();
        }
        else
        {
            Visibility = Visibility.Hidden;
        }
    }

    private void Disconnect()
    {
        // Calls Model.Disconnect whether or not a link is open, because the radio handlers below
        // call it unconditionally.
        Model.Disconnect();
        UpdateConnectionIndicators();
    }

    private void FreeWheelRadioButton_Click(object sender, RoutedEventArgs e)
    {
        // Disconnects before SetSerialPort so the old link is closed before the model switches
        // ports.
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
        RefreshComPortList();
    }

    private void MockPortRadioButton_Click(object sender, RoutedEventArgs e)
    {
        Disconnect();
        Model.SetSerialPort();
    }

    private void NullPortRadioButton_Click(object sender, RoutedEventArgs e)
    {
        Disconnect();
        Model.SetSerialPort();
    }

    private void ComPortComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Changing the COM port drops an active link so the connection never stays on a port other
        // than the one shown. Selection changes caused by refreshing the list are ignored.
        if (Model.IsConnected && !_refreshingComPorts)
            Disconnect();
    }

    /// <summary>
    /// Any USB selection change calls Disconnect, including the reassignment made in
    /// RefreshUsbPortList.
    /// </summary>
    private void UsbPortComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) => Disconnect();

    private void ComPortComboBox_DropDownOpened(object? sender, EventArgs e)
    {
    }

    /// <summary>
    /// Reloads the USB list each time the drop-down opens, keeping the prior choice where
    /// RefreshUsbPortList can restore it.
    /// </summary>
    private void UsbPortComboBox_DropDownOpened(object? sender, EventArgs e) => RefreshUsbPortList();

    /// <summary>
    /// The COM items are plain strings with no SelectedValuePath, so SelectedValue matches the name
    /// directly. If a link is open, this raises SelectionChanged, which disconnects.
    /// </summary>
    public void UpdateComPortSelection(string comPortName) => ComPortComboBox.SelectedValue = comPortName;

    public void UpdateUsbPortSelection(string usbPortName) => UsbPortComboBox.SelectedValue = usbPortName;
}
