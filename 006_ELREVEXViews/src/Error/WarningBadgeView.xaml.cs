using System.Windows;
using System.Windows.Controls;
using ELREVEX.Infrastructure.Commands;

namespace ELREVEX.Views.Error
{
    /// <summary>
    /// The error monitor's low attention counterpart: the count of unread warnings, in the colour
    /// of the most severe, shown while there are any; a click opens the monitor.
    /// </summary>
    public partial class WarningBadgeView : UserControl, IErrorNotificationView
    {
        public WarningBadgeView()
        {
            InitializeComponent();
        }

        public IErrorMonitorPresentationModel Model
        {
            get => DataContext as IErrorMonitorPresentationModel;
            set => DataContext = value;
        }

        private void BadgeButton_OnClick(object sender, RoutedEventArgs e)
        {
            ViewCommands.ShowErrorMonitorCommand.Execute(null);
        }
    }
}
