/*
 * Code-behind for a COM port selection panel that acts as the view of the presentation model. It
 * fills the port combo box from the model, checks the chosen port and baud rate, and forwards
 * connect, disconnect and port type actions to the model. Code that changes the combo box wraps
 * the change in a flag, so that it does not cause the disconnect that a user's selection change
 * does.
 */
namespace ELREVEX.Views.Dialogs.SerialPortSelect;

using Infrastructure;
using Infrastructure.Events.Errors;
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

public partial class SerialPortSelectorWide : UserControl, ISerialPortSelector
{
    /// <summary>
    /// True only while code changes the combo box, so ComPortComboBox_SelectionChanged skips its
    /// disconnect.
    /// </summary>
    private bool _suppressPortDisconnect;

    public SerialPortSelectorWide()
    {
        InitializeComponent();
    }

    public void UpdateSelectedPortType()
    {
        ResetComboBoxesToConfig();
    }
    public void RefreshDeviceLists()
    {
        RefreshComPortList();
    }

    public ISerialPortSelectorPresentationModel Model
    {
        get => (ISerialPortSelectorPresentationModel)DataContext;
        set
        {
             // DataContext backs the bindings, and the calls that follow read from the model at
             // once, so the model's state must be ready before assignment.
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
        // Disconnecting leaves the label unchanged, so it keeps showing the previous state's
        // text.
        switch (Model.ConnectionStatus)
        {
            case DeviceConnectionStatus.Disconnected:
                ConnectionButtonLabel.Text = "Connect";
                break;
            case DeviceConnectionStatus.Connected:
                ConnectionButtonLabel.Text = "Disconnect";
                break;
            // A device that stops responding still counts as connected here, so the button offers
            // to disconnect.
            case DeviceConnectionStatus.NoResponse:
                ConnectionButtonLabel.Text = "Disconnect";
                break;
            case DeviceConnectionStatus.Disconnecting:
                break;
        }
    }

    public void DataPulse()
    {}

    private void ComPortComboBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
    }
 
    private void RefreshFreeWheelList()
    {
        Model.GetFreeWheelHostName();
    }

    private void RefreshUsbPortList()
    {
    }

    private void RefreshComPortList()
    {
        DateTime start = DateTime.Now;

        // The current item is kept so the user's choice survives the rebuild of the list.
        object selection = ComPortComboBox.SelectedItem;
        _suppressPortDisconnect = true;
        // Clearing the items drops the selection, which would otherwise raise a disconnect while
        // connected.
        ComPortComboBox.Items.Clear();
        _suppressPortDisconnect = false;

        Model.RefreshComPortList();
        foreach (var name in Model.ComPortNames)
        {
            ComPortComboBox.Items.Add(name);
        }
        
        _suppressPortDisconnect = true;
        // If the saved name is listed again it becomes selected once more; otherwise the selection
        // stays empty.
        ComPortComboBox.SelectedItem = selection;
        _suppressPortDisconnect = false;

        var delta = (DateTime.Now - start).TotalMilliseconds;
    }

    private SerialPortType GetSelectedPortTypeFromView()
    { 
        // The panel offers only COM, so every connect sends that port type.
        return SerialPortType.COM;        
    }

    private void RepeaterSelectionButton_Unchecked(object sender, RoutedEventArgs e)
    {
        if (Model.IsConnected)
        {
            Disconnect();
        }
    }

    private void ConnectionButton_Click(object sender, RoutedEventArgs e)
    {
        // The same button toggles between disconnecting and connecting, depending on the model's
        // current state.
        if (Model.IsConnected)
        {
            Disconnect();
            return;
        }

        Connect();
    }

    private void Connect()
    {
        Model.SelectedPortType = GetSelectedPortTypeFromView();
        var parameterIsValid = ValidateComPort();

        if (parameterIsValid)
        {
            // The port is saved from the combo box text, together with the model's current baud
            // rate, before connecting.
            Model.SaveComPortSettings(ComPortComboBox.Text);
        }
       
        if (parameterIsValid)
        {
            Model.Connect();
        }

        UpdateConnectionIndicators();
    }

    private bool ParseBaudRate()
    {
        int y;
        // Accepts any text that parses as an Int32, such as "19200", and rejects text like "abc".
        return Int32.TryParse(ComPortBaudRateTB.Text, out y);
    }

    private bool ValidateFreeWheelPort()
    {
        if (!Model.FreeWheelHostAvailable)
        {
            User.Tell("No compatible server found on the network.", MessageTypes.Warning, false);
        }

        return Model.FreeWheelHostAvailable;
    }

    private bool ValidateComPort()
    {
        // An index of -1 means nothing is selected; an empty text covers an item with an empty
        // name.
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
        return true;
    }

    private void ResetComboBoxesToConfig()
    {
        RefreshDeviceLists();

        // After the list is rebuilt, the configured port name is selected again.
        SelectComboBoxItem(ComPortComboBox, Model.ComPortName);
    }

    private static void SelectComboBoxItem(ComboBox cb, string portName)
    {
        if (cb.Items.Count == 0)
            return;

        // Items are compared by their string form. If several match, the last one stays selected;
        // if none match, the selection is unchanged.
        foreach (object item in cb.Items)
        {
            if (item.ToString() == portName)
            {
                cb.SelectedItem = item;
            }
        }
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        Hide();
    }

    private void RefreshButton_Click(object sender, RoutedEventArgs e)
    {
        RefreshComPortList();
    }

    public void Hide()
    {
        // When the panel sits inside an element whose parent is a Window, that window is closed;
        // otherwise the panel is only collapsed.
        if (Parent is FrameworkElement { Parent: Window win })
        {
            win.Close();
            return;
        } 
        
        Visibility = Visibility.Collapsed;
    }

    private void Disconnect()
    {
        Model.Disconnect();
        UpdateConnectionIndicators();
    }

    private void FreeWheelRadioButton_Click(object sender, RoutedEventArgs e)
    {
        // Each port type handler disconnects first, then sends the model's port type before any
        // list is refreshed.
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
        // Only a user's change while connected disconnects. Changes made during RefreshComPortList
        // are skipped by the flag.
        if (Model.IsConnected && !_suppressPortDisconnect)
        {
            Disconnect();
        }
    }

    private void UsbPortComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        Disconnect();
    }

    private void ComPortComboBox_DropDownOpened(object sender, EventArgs e)
    {
    }

    private void UsbPortComboBox_DropDownOpened(object sender, EventArgs e)
    {
        RefreshUsbPortList();
    }

    public void UpdateComPortSelection(string comPortName)
    {
        // Without a SelectedValuePath, the value is matched against the items themselves, which
        // here are port name strings.
        ComPortComboBox.SelectedValue = comPortName;
    }

    public void UpdateUsbPortSelection(string usbPortName)
    {
    }
}
