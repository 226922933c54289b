/*
 * Presentation model for a GPS panel view. It keeps the view, the IMag, IGPS and IFishGPS sources
 * and a layback resolved from the container, and hands itself to the view as its Model. Two
 * display flags, ShowBoatGPS and ShowFishGPS, raise PropertyChanged so that bound controls can
 * react to them.
 */
using System.ComponentModel;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Model;
using Prism.Events;
using Unity;

namespace ELREVEX.Views.GPS
{
    public class GPSPanelPresentationModel : DependencyObject, INotifyPropertyChanged, IGPSPanelPresentationModel, IGPSPresentationModel
    {
        // Fields
        protected IEventAggregator EventAggregator;

        /// <summary>
        /// Both flags start as true, so both displays are on until a setter turns one off.
        /// </summary>
        private bool showBoatGPS = true;
        private bool showFishGPS = true;

        /// <summary>
        /// The view is linked to this model during construction. Layback is resolved under the name
        /// "Main", so that named registration must exist before this constructor runs.
        /// </summary>
        public GPSPanelPresentationModel(IUnityContainer container, IEventAggregator eventaggregator, IMag mag, IGPS gps, IFishGPS fishGps, IGPSPanelView view)
        {
            View            = view;
            EventAggregator = eventaggregator;
            Mag             = mag;
            GPS             = gps;
            FishGPS         = fishGps;
            // Layback is still unassigned at this point, so anything the view reads from the model
            // while Model is being set will see it as null.
            View.Model      = this;
            Layback         = container.Resolve<ILayback>("Main");
        }

        // Properties
        public ILayback                       Layback         { get; set; }
        public IFishGPS                       FishGPS         { get; set; }
        public IGPSPanelView                  View            { get; set; }
        public IMag                           Mag             { get; set; }
        public IGPS                           GPS             { get; set; }
        
        public bool ShowBoatGPS
        {
            get { return showBoatGPS; }
            set
            {
                // The notification is raised even when the new value equals the old one.
                showBoatGPS = value;
                OnPropertyChanged("ShowBoatGPS");
            }
        }

        public bool ShowFishGPS
        {
            get { return showFishGPS; }
            set
            {
                showFishGPS = value;
                OnPropertyChanged("ShowFishGPS");
            }
        }


        // delegates

        public event PropertyChangedEventHandler PropertyChanged;

        // internal methods
        private void OnPropertyChanged(string propName)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null dereference.
            var propertychanged = PropertyChanged;
            propertychanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

    }
    

}
