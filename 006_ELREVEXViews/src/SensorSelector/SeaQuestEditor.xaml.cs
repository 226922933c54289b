/*
 * Code-behind for a control that flags parts of its DataContext, an
 * ISensorSelectorPresentationModel, as touched. WingSetWasTouched is set when the left mouse
 * button is released over the wing set panel or a wing span preset is picked, and
 * GpsOptionWasTouched when it is released over the GPS option panel. The control keeps no state of
 * its own; each flag is written straight onto the presentation model.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace ELREVEX.Views.SensorSelector
{
    /// <summary>
    /// Interaction logic for SeaQuestEditor.xaml
    /// </summary>
    public partial class SeaQuestEditor : UserControl
    {
        #region Constructor........................................................
        public SeaQuestEditor()
        {
            InitializeComponent();
        }
        #endregion Constructor.....................................................

        /// <summary>
        /// Preview event, so the flag is set before child controls in the panel handle the release;
        /// with no DataContext the click is ignored.
        /// </summary>
        private void WingSetPanel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (DataContext == null)
                return;
            var pm = (ISensorSelectorPresentationModel)DataContext;
            if (pm != null)
                pm.WingSetWasTouched = true;
        }

        private void GpsOptionPanel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (DataContext == null)
                return;
            var pm = (ISensorSelectorPresentationModel)DataContext;
            if (pm != null)
                pm.GpsOptionWasTouched = true;

        }

        private void WingSpanPresets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes raised before the control has loaded do not count as a touch.
            if (IsLoaded == false)
                return;

            if (e.AddedItems.Count > 0)      // Only respond if select event, not deselect
            {
                var pm = (ISensorSelectorPresentationModel)DataContext;
                if (pm != null)
                    pm.WingSetWasTouched = true;
            }
        }

    }
}
