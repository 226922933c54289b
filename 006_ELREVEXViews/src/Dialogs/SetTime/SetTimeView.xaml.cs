/*
 * Dialog for setting the time by hand. It prefills the date picker and the hour, minute and second
 * boxes from the current UTC time. On OK it checks the date and the hh:mm:ss text and combines
 * them into one DateTime. If the transceiver's protocol version equals TxcvrNull's, the value goes
 * to the mag command; otherwise it goes to the transceiver command. The dialog then closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Unity;

using CoreInfrastructure = ELREVEX.Infrastructure;

namespace ELREVEX.Views.Dialogs.SetTime
{
    public partial class SetTimeView : Window
    {
        private readonly IUnityContainer Container;

        public SetTimeView(IUnityContainer container, Model.IMag mag, Model.ITransceiver txcvr)
        {
            Mag = mag;
            Txcvr = txcvr;
            InitializeComponent();
            Container = container;
            DatePicker.Focus();
            // set current date and time 
            DateTime currentDateTime = DateTime.UtcNow;
            // The date and all three fields come from the same UTC instant, so they show UTC
            // rather than local time.
            DatePicker.SelectedDate = currentDateTime.Date;
            HoursTextBox.Text = currentDateTime.ToString("HH");
            MinutesTextBox.Text = currentDateTime.ToString("mm");
            SecondsTextBox.Text = currentDateTime.ToString("ss");
        }

        public Model.IMag Mag { get; }
        public Model.ITransceiver Txcvr { get; }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (!DatePicker.SelectedDate.HasValue)
            {
                MessageBox.Show("You must enter a valid date", "Error setting Mag time manually", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!ValidateTime(out TimeSpan time))
            {
                MessageBox.Show("You must enter a valid time", "Error setting Mag time manually", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            DateTime d = DatePicker.SelectedDate.Value;
            // The time of day is added to midnight of the picked date: hours 14, minutes 05 and
            // seconds 30 give that day at 14:05:30.
            d = d.Add(time);

            // Only the TxcvrNull protocol version sends the time through the mag command; any
            // other version goes through the transceiver.
            if (Txcvr.Protocol.Version == CoreInfrastructure.Mag.Protocols.TxcvrNull.Version)
            {
                CoreInfrastructure.Commands.MagCommands.SetTimeManually.Execute(d);
            }
            else
            {
                CoreInfrastructure.Commands.TxcvrCommands.SetTime.Execute(d);
            }

            Close();
        }

        private bool ValidateTime(out TimeSpan time)
        {
            try
            {
                // Text that is not numeric, or an empty box (which produces "::"), throws a
                // FormatException. An out-of-range part such as 25 hours or 60 minutes throws an
                // OverflowException. Both are caught below.
                time = TimeSpan.Parse(HoursTextBox.Text + ":" + MinutesTextBox.Text + ":" + SecondsTextBox.Text);
            }
            catch (Exception)
            {
                // Zero is assigned only because an out parameter must be set; the caller ignores
                // it when the method returns false.
                time = TimeSpan.Parse("00:00:00");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The whole text is selected on focus, so typing replaces the two digits instead of adding
        /// to them.
        /// </summary>
        private void TimeTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).SelectAll();
        }
    }
}
