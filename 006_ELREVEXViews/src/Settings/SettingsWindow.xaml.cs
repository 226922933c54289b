/*
 * A window that implements ISettingsWindow explicitly, forwarding that interface's Show and Close
 * to the Window's own methods.
 */
using System.Windows;
using Prism.Events;

namespace ELREVEX.Views.Settings
{
    public partial class SettingsWindow : Window, ISettingsWindow
    {
        public SettingsWindow()
        {
            InitializeComponent();
        }

        void ISettingsWindow.Show()
        {
            Show();
        }

        void ISettingsWindow.Close()
        {
            Close();
        }
    }
}
