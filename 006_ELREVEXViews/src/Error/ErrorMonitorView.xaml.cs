using System.Windows;
using System.Windows.Controls;
using ELREVEX.Infrastructure.Events.Errors;

namespace ELREVEX.Views.Error
{
    /// <summary>
    /// The error monitor: the last message above the warnings and the reading-time errors of its
    /// model. ViewModuleController puts it in a window of its own.
    /// </summary>
    public partial class ErrorMonitorView : UserControl, IErrorMonitorView, IErrorNotificationView
    {
        private MessageTypes _messageType = MessageTypes.Information;

        public ErrorMonitorView()
        {
            InitializeComponent();
        }

        public IErrorMonitorPresentationModel Model
        {
            get => DataContext as IErrorMonitorPresentationModel;
            set => DataContext = value;
        }

        public string Message
        {
            get => MessageTB.Text;
            set => MessageTB.Text = value;
        }

        public MessageTypes MessageType
        {
            get => _messageType;
            set
            {
                _messageType = value ?? MessageTypes.Information;
                MessageTB.Foreground = _messageType.Brush;
            }
        }

        public void UpdateNewTimeError()
        {
            if (TimeErrorsList.Items.Count > 0)
                TimeErrorsList.ScrollIntoView(TimeErrorsList.Items[TimeErrorsList.Items.Count - 1]);
        }

        public void UpdateNewWarning()
        {
            if (WarningsList.Items.Count > 0)
                WarningsList.ScrollIntoView(WarningsList.Items[WarningsList.Items.Count - 1]);
        }

        /// <summary>
        /// Shows the window the view sits in; a view not yet in a window stays as it is.
        /// </summary>
        public void Show()
        {
            if (Parent is Window window)
            {
                window.Show();
                window.Activate();
            }
        }

        public void ShowWarnings()
        {
            Tabs.SelectedItem = WarningsTab;
        }

        public void ShowTimeErrors()
        {
            Tabs.SelectedItem = TimeErrorsTab;
        }
    }
}
