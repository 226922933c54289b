/*
 * Decides which UTM zone the survey works in and publishes UtmZoneChangedEvent whenever the public
 * setter changes it. The zone comes from survey data when there is some, otherwise from live GPS
 * or a default. IsUtmZoneDeterminedByData records that data fixed the zone; after that, GPS
 * readings and newly loaded images no longer move it. Subscriptions made in the constructor keep
 * the zone current as guidelines load, GPS data arrives and background images are added or
 * deleted.
 */
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.VO;
using Prism.Events;
using Unity;
using System;
using System.Linq;

namespace ELREVEX.Model
{
    public class UtmZoneMaster : IUtmZoneMaster
    {
        protected IEventAggregator EventAggregator { get; }
        protected ISurvey Survey { get; }
        protected IGuideLine GuideLine { get; }

        protected IGPS Gps { get; }

        IUnityContainer _container;
        public IMultiGeoImageModel BackgroundImageModel { get; }

        /// <summary>
        /// Zone 31 until a survey is initialised or data sets it.
        /// </summary>
        protected int? utmZone = 31;

        public int? UtmZone
        {
            get { return utmZone; }
            private set
            {
                // Writes through this setter publish only on a real change;
                // InitSurveyUtmZoneFromDb writes the field directly and so publishes nothing.
                if (value != utmZone) {
                    utmZone = value;
                    EventAggregator.GetEvent<UtmZoneChangedEvent>().Publish(utmZone);
                }
            }
        }


        public bool IsUtmZoneDeterminedByData { get; set; }

        public UtmZoneMaster(IUnityContainer container, IEventAggregator eventAggregator, IGuideLine guideLine, IGPS gps)
        {
            _container = container;
            EventAggregator = eventAggregator;
            GuideLine = guideLine;
            Gps = gps;
            BackgroundImageModel = container.Resolve<IMultiGeoImageModel>(GeoImageTypes.Background.Name);
            SubscribeToEvents();
        }

        /// <summary>
        /// The order of preference is the zone found in loaded data, then a valid GPS reading, then
        /// defaultZone, then the current zone. Only the first case sets the flag. For example, with
        /// no data, no valid GPS and defaultZone 33, the zone becomes 33 and the flag stays false.
        /// </summary>
        public void InitSurveyUtmZone(int? defaultZone = default)
        {
            IsUtmZoneDeterminedByData = false;
            int? zone = GetUtmZoneFromModel();
            if (zone.HasValue) {
                IsUtmZoneDeterminedByData = true;
            }
            else if (Gps.IsReadingValid) {
                zone = Gps.GetGeoPoint().Zone;
            }
            else {
                zone = defaultZone ?? UtmZone;
            }
            UtmZone = zone;
        }


        public void InitSurveyUtmZoneFromDb(int newZone = 31)
        {
            IsUtmZoneDeterminedByData = false;
            var z = GetUtmZoneFromDatabase();
            if (z.HasValue) {
                IsUtmZoneDeterminedByData = true;
                utmZone = z;
                return;
            }
            utmZone = newZone;
        }

        /// <summary>
        /// Each later source overwrites the earlier one, so a background image outranks the first
        /// guideline, which outranks the first stored GPS reading; the result is null only when all
        /// three are absent.
        /// </summary>
        private int? GetUtmZoneFromModel()
        {
            int? uZone = null;

            var readings = _container.Resolve<GPSStorage>().FetchFirstNReadings(1, true );
            if (readings is not null && readings.Count > 0)
                uZone = readings[0].ToGeoPoint().Zone;


            if (GuideLine.GuideLines.Count > 0) {
                GuideLineVO guideline = GuideLine.GuideLines[0];
                uZone = new GeoPoint(guideline.StartLatitude, guideline.StartLongitude).ToStandardZone().Zone;
            }

            if (BackgroundImageModel.ImageModels.Count > 0)
                uZone = BackgroundImageModel.ImageModels[0].Bounds.TopLeft.ToStandardZone().Zone;

            return uZone;
        }

        /// <summary>
        /// Reads storage rather than loaded models. It returns the first hit in this order: first
        /// guideline, background image zone, first marker with a location, first GPS reading. It
        /// returns null when none exists.
        /// </summary>
        public int? GetUtmZoneFromDatabase()
        {
            int? uZone = null;

            var guidelines = _container.Resolve<GuideLineStorage>().FetchFirstNReadings(1);
            if (guidelines != null && guidelines.Count > 0) {
                GuideLineVO gv = guidelines[0];

                return new GeoPoint(gv.StartLatitude, gv.StartLongitude).ToStandardZone().Zone;
            }


            int? imageZone = _container.Resolve<GeoImageStorage>().ReadFirstUtmZone("Background");
            if (imageZone.HasValue)
                return imageZone;

            MarkerVO? m = _container.Resolve<MarkerStorage>().ReadMarkerVOs()
                .FirstOrDefault(marker => marker.Location != null);

            if (m != null)
                return m.Location.Zone;


            var readings = _container.Resolve<GPSStorage>().FetchFirstNReadings(1, true);
            if (readings is not null && readings.Count > 0)
                return readings[0].ToGeoPoint().Zone;
                

            return uZone;

        }

        private void SubscribeToEvents()
        {
            EventAggregator.GetEvent<GuideLineLoadedEvent>().Subscribe(OnGuideLineLoaded);
            EventAggregator.GetEvent<GPSDataReceivedEvent>().Subscribe(OnGpsDataReceived);
            EventAggregator.GetEvent<GeoImageChangedEvent>().Subscribe(OnGeoImageChanged, ThreadOption.UIThread);
            EventAggregator.GetEvent<MultiGeoImageChangedEvent>().Subscribe(OnGeoImageChanged, ThreadOption.UIThread);
        }

        /// <summary>
        /// Add and Load only set the zone while data has not fixed it. Both image branches return,
        /// so the delete handling below is skipped. A multi-image with no images changes nothing,
        /// and other model types fall through.
        /// </summary>
        private void OnGeoImageChanged(GeoImageChangedEventArgs args)
        {

            if (!IsUtmZoneDeterminedByData)
            { 


                if (args.Action == DataAction.Add || args.Action == DataAction.Load) {
                    switch (args.GeoImageModel) {
                        case IGeoImageModel geoImageModel:
                            UtmZone = geoImageModel.Bounds.TopLeft.Zone;
                            IsUtmZoneDeterminedByData = true;
                            return;

                        case IMultiGeoImageModel multiGeoImageModel:
                            {
                                if (multiGeoImageModel.ImageModels.Count > 0) {
                                    UtmZone = multiGeoImageModel.ImageModels[0].Bounds.UtmZone;
                                    IsUtmZoneDeterminedByData = true;
                                }
                                return;
                            }
                    }
                }
            }

            // After deletions the zone is recomputed from what is still loaded. If nothing
            // remains, the flag is cleared but the last zone is kept, so later GPS data or images
            // can set it again.
            if (args.Action == DataAction.Delete || args.Action == DataAction.MultipleDeletes) {
                int? zone = GetUtmZoneFromModel();
                if (!zone.HasValue) {
                    IsUtmZoneDeterminedByData = false;
                    return;
                }

                UtmZone = zone;
                IsUtmZoneDeterminedByData = true;
            }
        }

        private void OnGpsDataReceived(GPSDataEventArgs args)
        {
            if (args.GPSReading == null) return;


            // Until data fixes the zone, every reading moves it; only a reading received while
            // Gps.IsLogging is true fixes it.
            if (!IsUtmZoneDeterminedByData) {
                UtmZone = UtmConvert.StandardZone(args.GPSReading.Latitude, args.GPSReading.Longitude);
                if (Gps.IsLogging == true)
                    IsUtmZoneDeterminedByData = true;
            }

        }

        private void OnGuideLineLoaded(int linesAdded)
        {

            // If every guideline is gone while the zone was fixed, it is recomputed from remaining
            // data, GPS or the current zone.
            if (IsUtmZoneDeterminedByData && GuideLine.GuideLines.Count == 0)
                InitSurveyUtmZone();

            // Otherwise, while nothing has fixed the zone, the first loaded guideline fixes it at
            // that guideline's start point.
            if (!IsUtmZoneDeterminedByData && GuideLine.GuideLines.Count > 0) {
                GuideLineVO guideline = GuideLine.GuideLines[0];
                if (!IsUtmZoneDeterminedByData) {
                    UtmZone = new GeoPoint(guideline.StartLatitude, guideline.StartLongitude).ToStandardZone().Zone;
                    IsUtmZoneDeterminedByData = true;
                }
            }
        }
    }
}
