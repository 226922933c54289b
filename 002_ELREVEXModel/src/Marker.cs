/*
 * Keeps the survey's in-memory lists of markers and marker groups, saves each change through
 * IMarkerStorage and announces each add, edit, delete, load and bulk update on MarkerDataEvent.
 * Changes arrive through the survey commands registered in the constructor, and through Mag and
 * event handlers that drop locked "Sampling at N Hz" markers when sampling starts or the rate
 * changes. A snap-to-path marker has its time clamped to the mag reading range and its location
 * looked up from GPS readings at that time. A layback recalculation repeats that lookup for every
 * such marker and publishes BackgroundUpdates, which this class handles itself by reloading from
 * storage. Load must run before markers are added, because AddMarker needs MarkerGroups filled and
 * AddSamplingMarker uses the MarkerGroup that Load resolves from the container.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media;
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Device;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Infrastructure.VO;
using Prism;
using Unity;
using Prism.Commands;
using Prism.Events;

namespace ELREVEX.Model
{
    public class Marker : IMarker, IImportModel<MarkerVO>, System.ComponentModel.INotifyPropertyChanged
    {
        #region members

        protected IMarkerStorage MarkerStorage;
        protected IUnityContainer Container;
        protected IEventAggregator EventAggregator;
        protected ISyncMaster SyncMaster;

        #endregion

        #region Properties
        private IGPS Gps { get; set; }

        private IFishGPS FishGps { get; set; }

        public IMarkerGroup MarkerGroup { get; set; }

        private IMag Mag { get; set; }

        /// <summary>
        /// Uses FishGps when Mag.Structure reports an internal GPS and Gps otherwise; SetLocation
        /// and AddGPSEventMarker both read positions through it.
        /// </summary>
        protected IGPSBase PrimaryGps => 
            Mag.Structure.HasInternalGPS ? FishGps : (IGPSBase)Gps;

        public ISurvey Survey { get; }

        private List<MarkerVO> _markers = new List<MarkerVO>();

        /// <summary>
        /// Load replaces the backing list with a new one, so a reference taken from this getter
        /// before a reload no longer tracks the current markers.
        /// </summary>
        public List<MarkerVO> Markers { get => _markers; set => _markers = value; }
        private List<MarkerGroupVO> _markerGroups = new List<MarkerGroupVO>();

        public List<MarkerGroupVO> MarkerGroups { get => _markerGroups; set => _markerGroups = value; }

        #endregion

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public const string GpsEventMarkerGroup = "GPS Events";
        /// <summary>
        /// Used both to build sampling labels and, in IsSampleMarker, to recognise them, so
        /// changing it stops older sampling markers from being matched.
        /// </summary>
        private const string SampleRateChangedLabelPrefix = "Sampling at";

        #region constructor

        public Marker(IUnityContainer container, IEventAggregator eventAggregator, ISurvey survey, IMag mag, IGPS gps, IFishGPS fishGPS, ISyncMaster syncMaster, IMarkerStorage markerStorage)
        {
            this.Container = container;
            this.EventAggregator = eventAggregator;
            this.SyncMaster = syncMaster;
            this.Gps = gps;
            this.FishGps = fishGPS;
            this.Mag = mag;
            this.MarkerStorage = markerStorage;
            this.Survey = survey;
            // PublisherThread runs each handler synchronously on the caller's thread, so the
            // BackgroundUpdates event published by RecalculateMarkerPositions reloads this
            // instance before that method returns.
            EventAggregator.GetEvent<MarkerDataEvent>().Subscribe(OnMarkerDataEvent, ThreadOption.PublisherThread);
            EventAggregator.GetEvent<MagReadingReceivedEvent>().Subscribe(OnMagReadingReceived, ThreadOption.PublisherThread);
            EventAggregator.GetEvent<RecalculateLaybackCompletedEvent>().Subscribe(OnRecalculateLaybackCompleted
                , ThreadOption.PublisherThread);
            this.Mag.PropertyChanged += Mag_PropertyChanged;
            RegisterMarkerCommands();
        }

        private void OnRecalculateLaybackCompleted()
        {
            // Called for the event with a no-op progress callback; its true or false result is
            // ignored here.
            RecalculateMarkerPositions(part => { }); //nothing to report to
        }

        private void OnMagReadingReceived(MagDataEventArgs obj)
        {
            // only add mark for first fix
            if (Mag.MagReadings.Count < 10)
            {
                // Counts every locked marker, not only sampling ones, so an existing GPS event
                // marker also stops the first-fix marker from being added. For example, with 3
                // readings and no locked markers, a sampling marker is added.
                var sampleMarkerCount = Markers.Where(m => m.IsLocked).Count();
                // ignore marker count if a marker is already created 
                if (sampleMarkerCount == 0)
                {
                    AddSamplingMarker();
                }
            }
        }


        private void Mag_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A rate change only marks the data while sampling is running; a rate change while
            // stopped is picked up by the SamplingState branch below when sampling resumes.
            if (e.PropertyName == "SampleRate" && Mag.IsSampling)
            {
                AddSamplingMarker();
            }
            // we want to make sure we're not adding a duplicate mark when switching from pulse to continuous mode
            else if (e.PropertyName == "SamplingState" && Mag.SamplingState == SamplingState.On)
            {
                // only add a marker when sample rate changed
                if (Mag.SampleRateOfLastReading != Mag.SampleRate)
                {
                    // For example, if the last reading was taken at 10 Hz and sampling restarts at
                    // 10 Hz, no marker is added; restarting at 20 Hz adds one.
                    AddSamplingMarker();
                }
            }
        }

        public bool CanAdd(MarkerVO markerVo)
        {

            // A snapped marker needs at least two mag readings to place it; an unsnapped marker
            // can always be added. With a single reading and SnapToPath set, this returns false.
            return Mag.MagReadings.Count > 1 || !markerVo.SnapToPath;
        }


        private void AddSamplingMarker()
        {
            // Without readings there is no LastReading to take the time from.
            if (Mag.MagReadings.Count == 0)
            {
                return;
            }

            var samplingChangedTime = Mag.LastReading.ReadingTime;
            // The location comes from Gps readings at the last reading's time. SetLocation later
            // recomputes it from PrimaryGps, because the marker is snapped.
            var location = Gps.GPSReadings.GetFishLocation(samplingChangedTime);
            var markerVO = new MarkerVO()
            {
                Time = samplingChangedTime,
                GroupID = this.MarkerGroup.GetDefaultMarkerGroup().ID,
                Label = SampleRateChangedLabelPrefix + " " + Mag.SampleRate + "Hz",
                MarkerText = SampleRateChangedLabelPrefix + " " + Mag.SampleRate + "Hz",
                IsLocked = true,
                SnapToPath = true

            };
            markerVO.Location = location;
            // Goes through UpdateAddMarkerCommand, so UpdateOrAddMarker updates an existing
            // sampling marker at the same time instead of inserting a second one.
            SurveyCommands.UpdateAddMarkerCommand.Execute(markerVO);

        }

        /// <summary>
        /// Adds a GPS event marker with the specified label user defined
        /// </summary>
        /// <param name="label">The user specified marker label.</param>
        /// <param name="timeReceived">The GPS time when the GPS event was received</param>
        public void AddGPSEventMarker(string label, DateTime timeReceived)
        {
            Stopwatch sw = new Stopwatch();
            // The marker time is converted to GPS time through SyncMaster, while the position
            // below is looked up with the unconverted timeReceived. The "GPS Events" group is
            // created on first use.
            var markerVO = new MarkerVO()
            {
                Label = label,
                Time = this.SyncMaster.ConvertToGpsTime(timeReceived), // time is in GPS time which can be different than system time
                GroupID = this.GetMarkerGroupVO(GpsEventMarkerGroup, true).ID,
                IsLocked = true,
                SnapToPath = true
            };

            markerVO.Location = this.PrimaryGps.GPSReadings.CalculateRecentFishPosition(timeReceived);
            sw.Start();
            // Calls AddMarker directly rather than through a survey command, so none of the Add
            // checks (range, duplicate) apply here.
            AddMarker(markerVO);
            sw.Stop();
        }

        public bool Add(MarkerVO markerVo)
        {
            // Checks run in order and each failure returns false without changes: null marker, no
            // mag readings, a snapped time outside the first-to-last reading range, then a
            // duplicate as defined by IsDupeMarker.
            if (markerVo == null) return false;

            //Check for missing data
            if (Mag.MagReadings.Count < 1) return false;

            //Validate the marker
            if (markerVo.SnapToPath && !markerVo.Time.IsBetween(Mag.MagReadings.FirstReading.ReadingTime, Mag.MagReadings.LastReading.ReadingTime)) return false;    //The time is outside the range we're getting data for

            //And check if it's a duplicate
            if (IsDupeMarker(markerVo)) return false;

            AddMarker(markerVo);
            return true;
        }

        /// <summary>
        /// adds a marker at the off the specified time
        /// </summary>
        /// <param name="markerVo"></param>
        public void AddMarker(MarkerVO markerVo)
        {
            var sw = new Stopwatch();
            sw.Start();
            //validate data
            if (Mag.MagReadings.Count < 1 && markerVo.SnapToPath == true) return;  //missing data, 

            // Clamps rather than rejects. For example, with readings from 10:00:00 to 10:05:00, a
            // snapped marker at 10:07:00 is moved to 10:05:00.
            if (markerVo.SnapToPath)
            {
                markerVo.Time = markerVo.Time.ConstrainTo(Mag.FirstReading.ReadingTime, Mag.LastReading.ReadingTime); // Constrain the marker to the data
            }
            // add marker
            SetLocation(markerVo);
            // May create a new group through AddMarkerGroupCommand when the marker's group ID and
            // name do not match an existing group.
            markerVo.GroupID = GetGroupIDForNewMarker(markerVo); // Stuff above might have changed this...
            // First throws unless the resolved group ID is present in MarkerGroups.
            var markerGroup = MarkerGroups.First(x => x.ID == markerVo.GroupID);
            markerVo.GroupColorCode = (uint)markerGroup.SqlColor;
            Markers.Add(markerVo);
            // markerVo is passed by ref, so the event published next carries whatever reference
            // storage leaves in the variable.
            MarkerStorage.CreateMarker(ref markerVo);
            EventAggregator.GetEvent<MarkerDataEvent>().Publish(new MarkerDataEventArgs(markerVo, MarkerDataAction.Add));
        }

        public void SetLocation(MarkerVO markerVo)
        {
            // An unsnapped marker keeps the Location it was given; only snapped markers follow the
            // GPS track.
            if (markerVo.SnapToPath)
            {
                markerVo.Location = PrimaryGps.GPSReadings.GetFishLocation(markerVo.Time);
            }
        }

        /// <summary>
        /// Returns false and publishes nothing if any step throws; otherwise publishes
        /// BackgroundUpdates, which triggers Load through OnMarkerDataEvent.
        /// </summary>
        public bool RecalculateMarkerPositions(Action<int> reportProgress)
        {
            int count;
            int updatedCount;
            try
            {
                count = Markers.Count;
                updatedCount = 0;

                Markers.Where(m => m.SnapToPath).ForEach(mrk =>
                {
                    SetLocation(mrk);
                    updatedCount++;
                    // The percentage uses the count of all markers, not only snapped ones, and
                    // integer division. For example, with 4 markers of which 2 are snapped, it
                    // reports 25 then 50. With no markers the lambda never runs, so count is never
                    // zero here.
                    reportProgress(100 * updatedCount / count);
                });
                // Saves the whole list, including unsnapped markers whose location did not change.
                MarkerStorage.UpdateMarkers(Markers);
            }
            catch (Exception ex)
            {
                Logger.WriteLine("An error occurred updating markers' locations during a layback recalculation.\n" +
                                 ex.Message, LogCategory.Error);
                return false;
            }

            EventAggregator.GetEvent<MarkerDataEvent>().Publish(new MarkerDataEventArgs(null!, MarkerDataAction.BackgroundUpdates));
            return true;
        }

        /// <summary>
        /// Finds the marker to replace in one of three ways: sampling markers by time, other
        /// markers by PayloadId when it is set, otherwise by time alone. If nothing matches, the
        /// marker is added as new.
        /// </summary>
        public void UpdateOrAddMarker(MarkerVO newVo)
        {
            MarkerVO existingVo = null;

            // In the case of Sampling at XXHz markers, we always update the existing one at this time if it exists
            // Deletion is handled elsewhere, plus newVo won't have a Payload ID, so setting that up wouldn't work.
            if (IsSampleMarker(newVo))
            {
                // Matching only sampling markers at the same time lets a user marker share that
                // time without being overwritten.
                existingVo = Markers.FirstOrDefault(m => m.Time == newVo.Time && IsSampleMarker(m));
            }

            // If we got one by payload ID, great.  Otherwise update the one at this time, or insert a new marker
            else if (newVo.PayloadId != Guid.Empty)
            {
                existingVo = Markers.FirstOrDefault(m => m.PayloadId == newVo.PayloadId);
            }
            else
            {
                existingVo = Markers.FirstOrDefault(m => m.Time == newVo.Time);
            }
            if (existingVo == null)
            {
                AddMarker(newVo);
                return;
            }

            var group = MarkerGroups.FirstOrDefault(mg => mg.ID == newVo.GroupID);
            // If the group is not found, the colour code becomes 0.
            newVo.GroupColorCode = (uint)(group?.SqlColor ?? 0);

            UpdateMarker(existingVo, newVo);
        }

        public void UpdateMarker(MarkerVO newMarkerVO)
        {
            // Matches on Id; an unknown Id is silently ignored.
            var markerVo = Markers.FirstOrDefault(m => m.Id == newMarkerVO.Id);
            if (markerVo == null)
                return;
            UpdateMarker(markerVo, newMarkerVO);
        }

        public void UpdateMarker(MarkerVO existingVo, MarkerVO newVo)
        {
            // A locked marker keeps its own time, clamped to the mag reading range, and takes
            // every other field from newVo. An unlocked marker takes newVo's time clamped to the
            // survey start and end.
            if (existingVo.IsLocked)
            {
                // update location and time of the existing one
                var currentTime = existingVo.Time;
                existingVo.CopyFrom(newVo);
                existingVo.Time = currentTime.ConstrainTo(Mag.FirstReading.ReadingTime, Mag.LastReading.ReadingTime);
            }
            else
            {
                existingVo.CopyFrom(newVo);
                existingVo.Time = newVo.Time.ConstrainTo(Survey.StartTime, Survey.EndTime);
            }


            // Runs after the time is settled, so a snapped marker is relocated to the final time.
            SetLocation(existingVo);
            MarkerStorage.UpdateMarker(existingVo);
            EventAggregator.GetEvent<MarkerDataEvent>().Publish(new MarkerDataEventArgs(existingVo, MarkerDataAction.Edit));
        }

        public void DeleteMarker(MarkerVO markerVo)
        {
            Markers.Remove(markerVo);
            MarkerStorage.DeleteMarker(markerVo);
            EventAggregator.GetEvent<MarkerDataEvent>().Publish(new MarkerDataEventArgs(markerVo, MarkerDataAction.Delete));
        }

        public void DeleteMarkersInGroup(int groupId)
        {
            // ToList takes a snapshot first, because DeleteMarker removes from Markers and
            // changing a List while enumerating it throws.
            foreach (var m in Markers.Where(m => m.GroupID == groupId).ToList())
            {
                DeleteMarker(m);
            }
        }

        public bool IsDupeMarker(MarkerVO markerVo)
        {
            // An existing snapped marker counts as a duplicate when its time matches; an unsnapped
            // one when its location matches. The incoming marker's own SnapToPath is not
            // considered.
            return Markers.Any(
              m => ((m.SnapToPath == true && m.Time == markerVo.Time) ||
                (m.SnapToPath == false && m.Location.Equals(markerVo.Location))
              ));
        }

        public MarkerVO GetMarkerAtTime(DateTime time)
        {
            // Exact time match only; returns null when none matches.
            return Markers.FirstOrDefault(x => x.Time == time);
        }

        public void Load()
        {
            // Markers are replaced and their Load event published before the groups are read, so
            // MarkerDataEvent handlers run while MarkerGroups still holds the previous groups.
            var markers = MarkerStorage.ReadMarkerVOs().ToList();
            _markers = markers;
            EventAggregator.GetEvent<MarkerDataEvent>().Publish(new MarkerDataEventArgs(new MarkerVO(), MarkerDataAction.Load));
            MarkerGroup = this.Container.Resolve<IMarkerGroup>();
            _markerGroups = MarkerStorage.ReadMarkerGroupVOs().ToList();
            EventAggregator.GetEvent<MarkerGroupDataEvent>().Publish(new MarkerGroupDataEventArgs(new MarkerGroupVO(), MarkerGroupDataAction.Load));
        }

        public List<MarkerVO> CopyMarkerList()
        {
            var copyList = new List<MarkerVO>();
            foreach (var markerVO in this.Markers)
            {
                // Cloned through MarkerVO.Clone so that editing the copies does not touch the live
                // list.
                copyList.Add(MarkerVO.Clone(markerVO));
            }
            return copyList;
        }


        #region Commands

        private void RegisterMarkerCommands()
        {
            // The add and delete commands are registered as inverses of each other (AddMarker with
            // DeleteMarker), so reversing one runs the other. UpdateAddMarkerCommand is a plain
            // DelegateCommand with no inverse.
            SurveyCommands.UpdateMarkerCommand.RegisterCommand(
                new ReversibleUpdateCommand<MarkerVO>(UpdateMarker,
                    CommandScopes.Marker, "Update Marker"));
            SurveyCommands.AddMarkerCommand.RegisterCommand(new ReversibleAddDeleteCommand<MarkerVO>(
                AddMarker, DeleteMarker,
                CommandScopes.Marker, "Add Marker"));
            SurveyCommands.DeleteMarkerCommand.RegisterCommand(new ReversibleAddDeleteCommand<MarkerVO>(
                DeleteMarker, AddMarker,
                CommandScopes.Marker, "Delete Marker"));
            SurveyCommands.UpdateAddMarkerCommand.RegisterCommand(new DelegateCommand<MarkerVO>(UpdateOrAddMarker));
        }
        #endregion

        protected void OnMarkerDataEvent(MarkerDataEventArgs args)
        {
            // Load all marker if data has changed, e.g. recalculated
            if (args.Action == MarkerDataAction.BackgroundUpdates)
            {
                // Storage is treated as the source of truth after a bulk update, so the in-memory
                // lists are re-read from it.
                this.Load();
            }

        }

        protected void OnPropertyChanged(string propname)
        {
            // Copies the delegate to a local before testing it, so a handler removed on another
            // thread between the check and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propname));
            }
        }
        #endregion

        /// <summary>
        /// Chooses a group in order: the marker's own ID if it exists, then its GroupName (created
        /// if missing), then the first group not named "Layback Changes", and finally a new blue
        /// "User Markers" group.
        /// </summary>
        private int GetGroupIDForNewMarker(MarkerVO marker)
        {
            // If the marker has a valid group ID, keep it
            if (MarkerGroups.Any(x => x.ID == marker.GroupID))
            {
                return marker.GroupID;
            }

            // Get existing group by name if any
            if (!string.IsNullOrWhiteSpace(marker.GroupName))
            {
                return GetMarkerGroupVO(marker.GroupName).ID;
            }

            // Otherwise use the first marker group we can find
            var group = MarkerGroups.FirstOrDefault(mg => mg.Name != "Layback Changes");
            if (group != null)
            {
                return group.ID;
            }

            // If there are no available groups, create a new one called "User Markers"
            var userMarkerGroup = new MarkerGroupVO(-1, "User Markers", Colors.Blue);
            SurveyCommands.AddMarkerGroupCommand.Execute(userMarkerGroup);

            // Returns whatever ID the group object holds after AddMarkerGroupCommand has run.
            return userMarkerGroup.ID;
        }

        /// <summary>
        /// A group created here gets a random RGB colour. The second lookup passes false, so if the
        /// command did not add the group to MarkerGroups the method returns null instead of
        /// recursing again.
        /// </summary>
        public MarkerGroupVO GetMarkerGroupVO(string groupName, bool addIfMissing = true)
        {
            var markerGroupVo = MarkerGroups.FirstOrDefault(x => x.Name == groupName);
            if (markerGroupVo != null)
            {
                return markerGroupVo;
            }
            if (addIfMissing)
            {
                var bytes = new byte[3];
                var rand = new Random();
                rand.NextBytes(bytes);
                var color = Color.FromRgb(bytes[0], bytes[1], bytes[2]);
                SurveyCommands.AddMarkerGroupCommand.Execute(new MarkerGroupVO(-1, groupName, color));
                return GetMarkerGroupVO(groupName, false);
            }
            return null;
        }
        /// <summary>
        /// All three conditions must hold: the label contains the sampling prefix, the marker is
        /// locked and it has no PayloadId. A user marker whose label happens to contain the prefix
        /// still fails if it is unlocked.
        /// </summary>
        private bool IsSampleMarker(MarkerVO marker)
        {
            return marker.Label.Contains(SampleRateChangedLabelPrefix) && marker.IsLocked && marker.PayloadId == Guid.Empty;
        }
    }
}
