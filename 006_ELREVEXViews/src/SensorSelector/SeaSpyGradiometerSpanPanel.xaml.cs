/*
 * Code-behind for the SeaSpy gradiometer span panel; any mouse or key release marks the span as
 * touched in the model.
 */
using System.Windows.Input;

namespace ELREVEX.Views.SensorSelector
{
    public partial class SeaSpyGradiometerSpanPanel
    {
        public SeaSpyGradiometerSpanPanel()
        {
            InitializeComponent();
        }

        private void SeaSPYGradiomenterSpanPanel_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TouchSpan();
        }

        private void SeaSPYGradiomenterSpanPanel_OnPreviewKeyUp(object sender, KeyEventArgs e)
        {
            TouchSpan();
        }

        /// <summary>
        /// Skipped when there is no DataContext; otherwise it assumes the DataContext is a
        /// SensorSelectorPresentationModel.
        /// </summary>
        private void TouchSpan()
        {
            if (DataContext != null) ((SensorSelectorPresentationModel) DataContext).SeaSpyGradiometerSpanWasTouched = true;
        }
    }
}
