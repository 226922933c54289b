/*
 * Listens on the event aggregator for setup wizard events. Each tab change passes the newly
 * selected SetupAnchor to the model's SetCurrentTerminalDevice, while activation changes are
 * received and ignored. Both subscriptions are made in the constructor.
 */
using Prism.Events;
using ELREVEX.Model;
using ELREVEX.Views.Events;

namespace ELREVEX.Views.Setup.SetupWizard
{
    public class TestSamplingController
    {
        public IEventAggregator EventAggregator { get; }

        public IMag Mag { get; }

        public ISetupPresentationModel Model { get; }

        public TestSamplingController(ISetupPresentationModel model, IEventAggregator eventAggregator, IMag mag)
        {
            EventAggregator = eventAggregator;
            Mag = mag;
            Model = model;

            EventAggregator.GetEvent<SetupViewActivationChangedEvent>().Subscribe(OnSetupViewActivationChangedEvent);
            EventAggregator.GetEvent<SetupAnchorSelectionChangedEvent>().Subscribe(OnSetupAnchorSelectionChanged);
        }

        private void OnSetupViewActivationChangedEvent(SetupViewActivationChangedEventArgs args)
        {
        }

        private void OnSetupAnchorSelectionChanged(SetupAnchorSelectionChangedEventArgs args)
        {
            // The model chooses the terminal device from the anchor of the tab just entered.
            Model.SetCurrentTerminalDevice(args.Next);
        }
    }
}
