/*
 * Keeps the magnetometer base station's readings in step across persistent storage, an in-memory
 * reading accumulator and WPF dependency properties that a view can bind to. Load fills the state
 * directly; after a survey reload, Initialize fills it; and a completed "Base Station" file import
 * refreshes the file name and date range. The synchronous hide and unhide methods send each change
 * to both storage and the accumulator, then recompute the date range, and the HideReadings
 * overloads also push the affected readings onto DeletedReadingLists. Correction values live on
 * the separate survey Mag's readings and are written or cleared through IMagReadingStorage, with
 * ApplyCorrectionAsync doing its work on a thread-pool thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Annotations;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.VO;
using Prism.Events;
using Unity;

namespace ELREVEX.Model
{
    /// <summary>
    /// Derives from DependencyObject through Mag, since it calls GetValue and SetValue. Its
    /// dependency properties therefore belong to the thread that created the instance and must be
    /// set on that thread.
    /// </summary>
    public class BaseStation : Mag, IBaseStation, INotifyPropertyChanged
    {
        /// <summary>
        /// The survey's own injected IMag, whose readings carry BaseStationCorrection; this
        /// object's base station readings are held separately in MagReadings.
        /// </summary>
        public IMag Mag { get; set; }

        /// <summary>
        /// The constructor loads no data: the properties keep their defaults (empty name, MinValue
        /// times, false flags) until Load or a post-load ReloadSurveyEvent runs Initialize.
        /// </summary>
        public BaseStation(IUnityContainer container, IEventAggregator eventAggregator,
            IDataAccumulatorMagReading baseStationReadings, IMag mag)
        {
            Container = container;
            EventAggregator = eventAggregator;
            this.Mag = mag;
            MagReadings = baseStationReadings;
            MagReadings.Timeline.GapDefinition = TimeSpan.FromSeconds(90);
            DeletedReadingLists = new Stack<List<MagReadingVO>>();
            // The handler is marshalled to the UI thread because it sets dependency properties.
            // The subscriber is held weakly, so this subscription alone does not keep the instance
            // alive. The filter drops every import event whose FileType is not exactly "Base
            // Station".
            EventAggregator.GetEvent<FileImportProgressEvent>()
                .Subscribe(OnBaseStationDataLoaded, threadOption: ThreadOption.UIThread,
                    keepSubscriberReferenceAlive: false,
                    filter: args => args.FileType == "Base Station");
            // This subscription uses Prism's default publisher-thread option, so Initialize runs
            // on whichever thread publishes the reload.
            EventAggregator.GetEvent<ReloadSurveyEvent>().Subscribe(OnSurveyLoaded);
        }

        private void OnSurveyLoaded(ReloadSurveyEventArgs args)
        {
            // Reload events are published around a load, and only the one flagged as after the
            // load is acted on, once storage holds the new survey.
            if (args.IsAfterLoad)
                Initialize();
        }

        private void Initialize()
        {
            // Checks the survey readings, not the base station ones. If three readings have
            // corrections 0, 0 and 1.2, the flag is true; if every correction is 0 it is false.
            // With no readings, the Count test short-circuits and the flag is false without
            // enumerating Readings.
            IsBaseStationDataApplied = Mag.MagReadings.Count != 0 &&
                                       Mag.MagReadings.Readings.Any(mr => mr.BaseStationCorrection != 0);
            // When storage has no range, both ends fall back to MinValue, matching the property
            // defaults and the values UpdateBaseStationCorrectionDateRange sets for an empty
            // accumulator.
            var dateRange = BaseStationReadingStorage.GetDateRange() ?? new DateRange(DateTime.MinValue, DateTime.MinValue);
            BaseStationReadingEndTime = dateRange.End;
            BaseStationReadingStartTime = dateRange.Start;
            // Unlike UpdateBaseStationCorrectionDateRange, which tests the reading count, this
            // tests the stored range's Duration, so the result depends on the range rather than on
            // whether any reading exists.
            HasBaseStationData = dateRange.Duration > TimeSpan.Zero;
            LastBaseStationCorrectionFileName = BaseStationReadingStorage.GetFileName();
            // Resolved again on every Initialize, so each reload picks up whatever
            // IMagReadingStorage the container currently supplies.
            MagReadingStorage = Container.Resolve<IMagReadingStorage>();
        }

        /// <summary>
        /// Set from a completed import's file name or from storage in Initialize, and reset to ""
        /// by DeleteReadings.
        /// </summary>
        public string LastBaseStationCorrectionFileName
        {
            get => (string) GetValue(LastBaseStationCorrectionFileNameProperty);
            set => SetValue(LastBaseStationCorrectionFileNameProperty, value);
        }

        /// <summary>
        /// The change callback forwards to an empty virtual hook, so a subclass can react to name
        /// changes by overriding it.
        /// </summary>
        public static readonly DependencyProperty LastBaseStationCorrectionFileNameProperty =
            DependencyProperty.Register("LastBaseStationCorrectionFileName"
                , typeof(string), typeof(BaseStation),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None,
                    OnLastBaseStationCorrectionFileNameChanged));

        // Private static method that triggers the protected method
        private static void OnLastBaseStationCorrectionFileNameChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((BaseStation) d).OnLastBaseStationCorrectionFileNameChanged(e);
        }

        // Protected virtual method that can be overridden by subclasses
        protected virtual void OnLastBaseStationCorrectionFileNameChanged(DependencyPropertyChangedEventArgs e)
        {
        }


        public DateTime BaseStationReadingStartTime
        {
            get => (DateTime) GetValue(BaseStationReadingStartTimeProperty);
            set => SetValue(BaseStationReadingStartTimeProperty, value);
        }

        public static readonly DependencyProperty BaseStationReadingStartTimeProperty =
            DependencyProperty.Register("BaseStationReadingStartTime"
                , typeof(DateTime), typeof(BaseStation),
                new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.None,
                    OnBaseStationReadingStartTimeChanged));

        // Private static method that triggers the protected method
        private static void OnBaseStationReadingStartTimeChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because the property is registered with BaseStation as owner type, so
            // only BaseStation instances or subclasses carry it.
            var target = (BaseStation) d;
            var oldBaseStationReadingStartTime = (DateTime) e.OldValue;
            // Reads the new value back through the property getter rather than from e.NewValue;
            // the override receives the old and new times as typed values.
            var newBaseStationReadingStartTime = target.BaseStationReadingStartTime;
            target.OnBaseStationReadingStartTimeChanged(oldBaseStationReadingStartTime, newBaseStationReadingStartTime);
        }

        // Protected virtual method that can be overridden by subclasses
        protected virtual void OnBaseStationReadingStartTimeChanged(DateTime oldBaseStationReadingStartTime,
            DateTime newBaseStationReadingStartTime)
        {
        }

        /// <summary>
        /// Paired with BaseStationReadingStartTime; both are MinValue whenever there is no base
        /// station data.
        /// </summary>
        public DateTime BaseStationReadingEndTime
        {
            get => (DateTime) GetValue(BaseStationReadingEndTimeProperty);
            set => SetValue(BaseStationReadingEndTimeProperty, value);
        }

        public static readonly DependencyProperty BaseStationReadingEndTimeProperty =
            DependencyProperty.Register("BaseStationReadingEndTime"
                , typeof(DateTime), typeof(BaseStation),
                new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.None,
                    OnBaseStationReadingEndTimeChanged));

        // Private static method that triggers the protected method
        private static void OnBaseStationReadingEndTimeChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var target = (BaseStation) d;
            var oldBaseStationReadingEndTime = (DateTime) e.OldValue;
            var newBaseStationReadingEndTime = target.BaseStationReadingEndTime;
            target.OnBaseStationReadingEndTimeChanged(oldBaseStationReadingEndTime, newBaseStationReadingEndTime);
        }

        // Protected virtual method that can be overridden by subclasses
        protected virtual void OnBaseStationReadingEndTimeChanged(DateTime oldBaseStationReadingEndTime,
            DateTime newBaseStationReadingEndTime)
        {
        }

        /// <summary>
        /// True only while the accumulator or stored range shows base station data; it is the flag
        /// to check before using the start and end times.
        /// </summary>
        public bool HasBaseStationData
        {
            get => (bool) GetValue(HasBaseStationDataProperty);
            set => SetValue(HasBaseStationDataProperty, value);
        }

        public static readonly DependencyProperty HasBaseStationDataProperty =
            DependencyProperty.Register("HasBaseStationData"
                , typeof(bool), typeof(BaseStation),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
                    OnHasBaseStationDataChanged));

        // Private static method that triggers the protected method
        private static void OnHasBaseStationDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (BaseStation) d;
            var oldHasBaseStationData = (bool) e.OldValue;
            var newHasBaseStationData = target.HasBaseStationData;
            target.OnHasBaseStationDataChanged(oldHasBaseStationData, newHasBaseStationData);
        }

        // Protected virtual method that can be overridden by subclasses
        protected virtual void OnHasBaseStationDataChanged(bool oldHasBaseStationData, bool newHasBaseStationData)
        {
        }

        /// <summary>
        /// True when at least one survey reading carries a non-zero base station correction;
        /// ClearBaseStationCorrectionField sets it back to false.
        /// </summary>
        public bool IsBaseStationDataApplied
        {
            get => (bool) GetValue(IsBaseStationDataAppliedProperty);
            set => SetValue(IsBaseStationDataAppliedProperty, value);
        }

        public static readonly DependencyProperty IsBaseStationDataAppliedProperty =
            DependencyProperty.Register("IsBaseStationDataApplied"
                , typeof(bool), typeof(BaseStation),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
                    OnIsBaseStationDataAppliedChanged));

        // Private static method that triggers the protected method
        private static void OnIsBaseStationDataAppliedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (BaseStation) d;
            var oldIsBaseStationDataApplied = (bool) e.OldValue;
            var newIsBaseStationDataApplied = target.IsBaseStationDataApplied;
            target.OnIsBaseStationDataAppliedChanged(oldIsBaseStationDataApplied, newIsBaseStationDataApplied);
        }

        // Protected virtual method that can be overridden by subclasses
        protected virtual void OnIsBaseStationDataAppliedChanged(bool oldIsBaseStationDataApplied,
            bool newIsBaseStationDataApplied)
        {
        }

        /// <summary>
        /// Intermediate progress reports are ignored. Only the final, Completed report updates the
        /// name (null becomes "") and recomputes the range from the accumulator.
        /// </summary>
        private void OnBaseStationDataLoaded(FileImportProgressEventArgs eventArgs)
        {
            if (eventArgs.Completed)
            {
                LastBaseStationCorrectionFileName = eventArgs.FileName ?? "";
                UpdateBaseStationCorrectionDateRange();
            }
        }

        /// <summary>
        /// Recomputes the range from readings the accumulator currently holds, not from storage, so
        /// it must run after both stores have been changed.
        /// </summary>
        public void UpdateBaseStationCorrectionDateRange()
        {
            // An empty accumulator resets all three properties to their defaults and returns
            // before FirstReading or LastReading are read.
            if (MagReadings.Count == 0)
            {
                HasBaseStationData = false;
                BaseStationReadingEndTime = DateTime.MinValue;
                BaseStationReadingStartTime = DateTime.MinValue;
                return;
            }

            HasBaseStationData = true;
            BaseStationReadingEndTime = MagReadings.LastReading.ReadingTime;
            BaseStationReadingStartTime = MagReadings.FirstReading.ReadingTime;
        }

        /// <summary>
        /// Both the accumulator and the hide history are emptied before reading storage, so batches
        /// pushed for an earlier survey cannot be popped against the new readings.
        /// </summary>
        public override void Load()
        {
            MagReadings.Clear();
            DeletedReadingLists.Clear();
            MagReadings.Readings = BaseStationReadingStorage.Read(true);
            // Initialize runs after Readings is assigned, although its date range and file name
            // come from storage rather than from the accumulator.
            Initialize();
        }

        public void Clear()
        {
            MagReadings.Clear();
        }

        public override void HideReadings(DateRange range)
        {
            // ToList takes a snapshot of the matching readings before they are hidden, so the
            // pushed list still holds them afterwards.
            var list = Readings.Where(r => range.Contains(r.ReadingTime)).ToList();
            DeletedReadingLists.Push(list);
            BaseStationReadingStorage.HideRange(range);
            MagReadings.HideRange(range.Start, range.End);
            UpdateBaseStationCorrectionDateRange();
        }

        /// <summary>
        /// ToList fixes the batch once, so the list pushed onto DeletedReadingLists does not
        /// re-enumerate a lazy sequence that a later change could alter.
        /// </summary>
        public override void HideReadings(IEnumerable<MagReadingVO> hiddenReadings)
        {
            DeletedReadingLists.Push(hiddenReadings.ToList());
            BaseStationReadingStorage.HideReadings(hiddenReadings);
            MagReadings.HideReadings(hiddenReadings);
            UpdateBaseStationCorrectionDateRange();
        }

        /// <summary>
        /// This path restores the given readings in both stores but leaves DeletedReadingLists as
        /// it is.
        /// </summary>
        public override void UnhideReadings(IEnumerable<MagReadingVO> hiddenReadings)
        {
            MagReadings.UnhideReadings(hiddenReadings);
            BaseStationReadingStorage.Unhide(hiddenReadings);
            UpdateBaseStationCorrectionDateRange();
        }

        public void UnhideAll()
        {
            MagReadings.UnhideAll();
            BaseStationReadingStorage.UnhideAll();
            UpdateBaseStationCorrectionDateRange();
        }

        /// <summary>
        /// Storage is wiped first, then memory is cleared. The range update then finds zero
        /// readings and resets the times to MinValue and HasBaseStationData to false, and the
        /// stored and displayed file names are cleared.
        /// </summary>
        public void DeleteReadings()
        {
            BaseStationReadingStorage.DeleteAll();
            Clear();
            UpdateBaseStationCorrectionDateRange();
            BaseStationReadingStorage.SetFileName("");
            LastBaseStationCorrectionFileName = "";
        }

        /// <summary>
        /// Storage and the accumulator each restore their own most recent batch. The pop is guarded
        /// so that an empty history does not throw InvalidOperationException.
        /// </summary>
        public override void UnhideLastHiddenReadings()
        {
            BaseStationReadingStorage.UnhideLastBatch();
            MagReadings.UnhideLastHiddenReadings();
            if (DeletedReadingLists.Count > 0)
                DeletedReadingLists.Pop();
            UpdateBaseStationCorrectionDateRange();
        }

        /// <summary>
        /// Only the storage side is restored, on a thread-pool thread; the accumulator,
        /// DeletedReadingLists and the date range properties are left unchanged.
        /// </summary>
        public async Task<bool> UnhideLastHiddenReadingsAsync()
        {
            await Task.Run(() => BaseStationReadingStorage.UnhideLastBatch());
            return false;
        }

        /// <summary>
        /// Clears the persisted corrections in IMagReadingStorage, then zeroes the in-memory values
        /// on every survey reading, so both stores agree before IsBaseStationDataApplied is set to
        /// false.
        /// </summary>
        public void ClearBaseStationCorrectionField(List<MagReadingVO> readingList)
        {
            var magReadingStorage = Container.Resolve<IMagReadingStorage>();
            magReadingStorage.ClearAllBaseStationCorrection();
            foreach (var reading in Mag.MagReadings.Readings)
            {
                reading.BaseStationCorrection = 0;
            }

            IsBaseStationDataApplied = false;
            // The event is published with a null payload, so subscribers learn only that
            // corrections changed and must read the new state themselves.
            EventAggregator.GetEvent<BaseStationCorrectionAppliedEvent>().Publish(null);
        }

        /// <summary>
        /// Only storage is changed, on a thread-pool thread; the in-memory readings and date range
        /// are not refreshed here.
        /// </summary>
        public override async Task UnhideReadingsAsync(DateRange dateRange)
        {
            await Task.Run(() => BaseStationReadingStorage.Unhide(dateRange));
        }

        public override bool UnhideReadingsAsync(IProgress<ProgressEventArgs> progress,
            CancellationToken cancellationToken, Action onCompletion)
        {
            return false;
        }

        /// <summary>
        /// Runs the storage update on a thread-pool thread and returns its integer result, or 0 if
        /// the update is cancelled once it has started.
        /// </summary>
        public async Task<int> ApplyCorrectionAsync(double averageBaseMagField,
            IProgress<ProgressEventArgs> progress, CancellationToken cancellationToken)
        {
            return await Task.Run(() =>
            {
                // Names the pool thread only when it has no name yet, so a name set earlier is not
                // overwritten.
                if (Thread.CurrentThread.Name == null)
                    Thread.CurrentThread.Name = "ApplyCorrection";
                var magReadingStorage = Container.Resolve<IMagReadingStorage>();
                try
                {
                    // The survey reading count and the average base field are passed on to
                    // storage, which does the per-reading update and reports progress.
                    return magReadingStorage.UpdateBaseStationCorrection(Mag.MagReadings.Count, averageBaseMagField,
                        progress, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // MessageBox.Show is called from the pool thread here, not from the UI thread.
                    MessageBox.Show("Base Station Correction cancelled.");
                    return 0;
                }
            }, cancellationToken);
        }
    }
}
