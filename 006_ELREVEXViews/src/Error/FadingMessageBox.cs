using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ELREVEX.Infrastructure.Events.Errors;
using Prism.Events;

namespace ELREVEX.Views.Error
{
    /// <summary>
    /// The pop-up that shows a warning while the error monitor is hidden; one window is reused
    /// for every message, and it fades out unless the mouse rests on it. Clicking it marks the
    /// warning as read and opens nothing more.
    /// </summary>
    public class FadingMessageBox : Window
    {
        private static FadingMessageBox _instance;

        private readonly IEventAggregator _eventAggregator;
        private readonly TextBlock _messageTB = new() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(8), MaxWidth = 400 };
        private MessageTypes _messageType = MessageTypes.Information;
        private bool _isRead;

        /// <summary>
        /// Returns the open pop-up, or a new one once the last has closed.
        /// </summary>
        public static FadingMessageBox GetInstance(IEventAggregator eventAggregator)
        {
            if (_instance == null)
            {
                _instance = new FadingMessageBox(eventAggregator);
                _instance.Closed += (s, e) => _instance = null;
            }
            return _instance;
        }

        private FadingMessageBox(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            Topmost = true;
            BorderThickness = new Thickness(2);
            Content = _messageTB;
            MouseLeftButtonUp += FadingMessageBox_MouseLeftButtonUp;
            MouseEnter += (s, e) => BeginAnimation(OpacityProperty, null);
            MouseLeave += (s, e) => ResetFader();
        }

        public string Message
        {
            get => _messageTB.Text;
            set
            {
                _messageTB.Text = value;
                _isRead = false;
            }
        }

        public MessageTypes MessageType
        {
            get => _messageType;
            set
            {
                _messageType = value ?? MessageTypes.Information;
                BorderBrush = _messageType.Brush;
            }
        }

        /// <summary>
        /// Starts the fade again from full opacity: the box stays 5 s, fades over 2 s, then closes.
        /// </summary>
        public void ResetFader()
        {
            var fade = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(2)))
            {
                BeginTime = TimeSpan.FromSeconds(5)
            };
            fade.Completed += (s, e) =>
            {
                if (Opacity <= 0)
                {
                    Close();
                }
            };
            BeginAnimation(OpacityProperty, fade);
        }

        private void FadingMessageBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isRead)
            {
                _isRead = true;
                _eventAggregator.GetEvent<UserReadWarningEvent>().Publish(new WarningEventArgs(Message, MessageType));
            }
            Close();
        }
    }
}
