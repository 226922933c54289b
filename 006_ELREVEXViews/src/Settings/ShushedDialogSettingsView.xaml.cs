/*
 * A settings view whose ViewModel property just reads and writes the DataContext.
 */
using System.Windows.Controls;
using System.Windows;
using ELREVEX.Infrastructure;

namespace ELREVEX.Views.Settings
{
    public partial class ShushedDialogSettingsView : UserControl, IShushedDialogSettingsView
    {
        public ShushedDialogSettingsViewModel? ViewModel
        {
            get
            {
                // This is a direct cast: a DataContext of another type throws here, while null
                // gives null.
                return (ShushedDialogSettingsViewModel)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }

        public ShushedDialogSettingsView()
        {
            InitializeComponent();
        }
    }
}
