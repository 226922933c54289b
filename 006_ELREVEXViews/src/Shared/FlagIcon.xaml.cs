/*
 * Code-behind for a user control whose constructor only loads its markup-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELREVEX.Views.Shared
{
    /// <summary>
    /// Interaction logic for FlagIcon.xaml
    /// </summary>
    public partial class FlagIcon : UserControl
    {
        #region Constructor

        public FlagIcon()
        {
            InitializeComponent();            
        }

        #endregion
    }
    
}
