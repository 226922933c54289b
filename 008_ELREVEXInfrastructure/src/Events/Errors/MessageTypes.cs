/*
 * Describes how a message is shown: a display name, a pack URI for the icon, a brush and a
 * severity. The static instances are the shared set of message kinds.
 */
using System.Windows.Media;

namespace ELREVEX.Infrastructure.Events.Errors
{
    public class MessageTypes
    {
        public MessageTypes(string name, string imagesrc, Brush brush, int severity = 0)
        {
            Name = name;
            // File names are prefixed with the pack URI of the Views assembly's Shared/Images
            // folder, so only the bare file name is passed in.
            ImageSource = @"pack://application:,,,/Views;component/Shared/Images/" + imagesrc;
            Brush = brush;
            // Severity defaults to 0. In the instances below, warnings use 2, errors use 3 and the
            // rest use 0.
            Severity = severity;
        }

        public string Name { get; private set; }

        public string ImageSource { get; private set; }

        public Brush Brush { get; private set; }

        public int Severity { get; private set; }

        /// <summary>
        /// Uses the same name, icon, brush and severity as Warning, so it displays exactly like a
        /// warning.
        /// </summary>
        public static MessageTypes CheckSumError = new MessageTypes("Warning", "Alert_icon.png", Brushes.Orange, 2);

        public static MessageTypes Confirmation = new MessageTypes("Confirmation", "large_check.png", Brushes.ForestGreen);

        public static MessageTypes Debug = new MessageTypes("Debug", "large_check.png", Brushes.DeepPink);

        public static MessageTypes Default = new MessageTypes("", "Info_icon.png", Brushes.SteelBlue);

        public static MessageTypes Error = new MessageTypes("Error", "red_warning_triangle_icon.png", Brushes.Red, 3);

        public static MessageTypes Information = new MessageTypes("Information", "Info_icon.png", Brushes.SteelBlue);

        public static MessageTypes SerialPortError = new MessageTypes("SerialPortError", "red_warning_triangle_icon.png", Brushes.Red, 3);

        /// <summary>
        /// Shares the "Error" name and severity 3 with Error but has its own icon.
        /// </summary>
        public static MessageTypes TimeError = new MessageTypes("Error", "bad_sync_icon.png", Brushes.Red, 3);

        public static MessageTypes Warning = new MessageTypes("Warning", "Alert_icon.png", Brushes.Orange, 2);
    }
}
