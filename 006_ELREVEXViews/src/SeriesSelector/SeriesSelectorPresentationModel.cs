/*
 * Keeps the main view's series selector in step with the analysis series that SeriesController
 * holds. Whenever the series list is replaced or changes, UpdateViewModel rebuilds a SeriesVM list
 * ordered by SlotId and splits it into the Gradients, Fields, Positions, Attitude, MetaDataSeries
 * and DerivedSeries collections the view binds to. Scale, shift and offset commands change the
 * AnalysisSeries objects, then publish SeriesSelectionEvent through the Prism event aggregator.
 * Before publishing, they refresh ViewSelectionModel.MainFullScale. Incoming events (live mag
 * readings, survey reloads, base-station corrections, series-list and licence changes) and WPF
 * dependency-property callbacks feed back into the same rebuild and publish paths.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Collections;
using ELREVEX.Model;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Model.Analysis;
using Unity;
using Unity.Resolution;
using ELREVEX.Infrastructure.VO;
using System.Collections.Specialized;
using ELREVEX.Infrastructure.Licensing;

namespace ELREVEX.Views.SeriesSelector
{
    /// <summary>
    /// Manages the main view's series selector
    /// </summary>
    public class SeriesSelectorPresentationModel :
        DependencyObject, ISeriesSelectorPresentationModel
    {
        #region Fields

        /// <summary>
        /// Prism aggregator used both to publish selection, visibility and series-list events and
        /// to receive the subscriptions made in SubscribeToEvents.
        /// </summary>
        private IEventAggregator EventAggregator;

        /// <summary>
        /// Only the mag-reading subscription keeps its token, so it is the only aggregator
        /// subscription UnsubscribeFromEvents can remove.
        /// </summary>
        private SubscriptionToken MagDataSubscriptionToken { get; set; }

        // Members
        private AnalysisSeriesList _seriesList;
        /// <summary>
        /// Set through the View property, which also hands this model to the view as its Model.
        /// </summary>
        private ISeriesSelectorView _view;

        #endregion
        #region Properties

        /// <summary>
        /// Passed as payload to the view commands and selection events. Its IsNowMode gates live
        /// readings, and it receives MainFullScale from SetMainFullScale.
        /// </summary>
        public IViewSelectionModel ViewSelectionModel { get; set; }
        public string TraceName { get; set; } = "Singleton series selector for main views.";

        #endregion
        #region Constructor

        /// <summary>
        /// Services are stored before SeriesList is assigned, because the SeriesList setter runs
        /// UpdateViewModel. View is still null at this point, so that first rebuild skips
        /// SetSelectorVisibility.
        /// </summary>
        public SeriesSelectorPresentationModel(
            IUnityContainer container,
            IEventAggregator eventAggregator,
            IViewSelectionModel viewSelectionModel,
            IBaseStation baseStation,
            ISeriesController seriesController,
            IMag mag,
            ILicence licence)
        {
            // Initialize members
            Container = container;
            EventAggregator = eventAggregator;
            ViewSelectionModel = viewSelectionModel;
            Mag = mag;
            Licence = licence;
            BaseStation = baseStation;
            SeriesController = seriesController;

            // The initial list comes from GetAllSeries, while later reloads (LoadSeries,
            // OnSeriesListChanged) read SeriesController.SeriesList.
            SeriesList = SeriesController.GetAllSeries();

            // Subscribe to events
            SubscribeToEvents();

            // Set UI to correspond to licence
            SetLicensedUi();
        }

        /// <summary>
        /// Reads the licence each time it runs, so it is called both at construction and again on
        /// every LicenseStatusChangedEvent.
        /// </summary>
        protected void SetLicensedUi()
        {
            this.AllowSmoothing = Licence.HasPermission(LicenceFeature.Smoothing);
       }


        #endregion
        #region Services

        public IBaseStation BaseStation { get; set; }
        public ISeriesController SeriesController { get; private set; }

        #endregion
        #region Models

        /// <summary>
        /// Flat list of every series view model in ascending SlotId order. It is rebuilt, not
        /// edited, by UpdateViewModel, and the chunk overload of SetCurrentValues relies on its
        /// positions.
        /// </summary>
        private ObservableCollection<SeriesVM> SeriesVmList { get; set; }
        /// <summary>
        /// Used only to resolve the named IMultiGeoImageModel when derived series are deleted.
        /// </summary>
        private IUnityContainer Container { get; set; }

        private IMag _mag;
        /// <summary>
        /// Read by SetMainFullScale, which passes Mag.Structure to SeriesController.GetMainSeries.
        /// </summary>
        public IMag Mag
        {
            get
            {
                return _mag;
            }
            set
            {
                _mag = value;
            }
        }

        public ILicence Licence { get; }
        #endregion

        #region Interface implementation

        /// <summary>
        /// Sets the current values based on the chunk's series highs
        /// </summary>
        public void SetCurrentValues(Views.MagPlot.Chunk chunk)
        {
            // Pairs values by position: entry i of SeriesVmList, which is in SlotId order, takes
            // SeriesHighs[i]. So SeriesHighs must be in that same order and hold at least
            // SeriesVmList.Count values, and SeriesVmList must already be built. For example, with
            // SlotIds 1, 2 and 5, the series at slot 5 takes SeriesHighs[2].
            for (int i = 0; i < SeriesVmList.Count; i++)
            {
                SeriesVmList[i].CurrentValue = chunk.SeriesHighs[i];
            }
        }

        /// <summary>
        /// Sets the current values in the series list given a MagReading.
        /// </summary>
        /// <param name="magReadingVO"></param>
        public void SetCurrentValues(MagReadingVO magReadingVO)
        {
            // Unlike the chunk overload, this one tolerates a view-model list that has not been
            // built yet.
            if (SeriesVmList != null)
            {
                foreach (SeriesVM vm in SeriesVmList)
                {
                    // Each series computes its own corrected value from the shared reading, so the
                    // result for a view model does not depend on its position in the list.
                    vm.CurrentValue = vm.Series.GetCorrectedReadingValue(magReadingVO);
                }
            }
        }


        /// <summary>
        /// Runs when ShowTargets, ShowMarkers, ShowLineMarkers or ShowGaps changes. It refreshes
        /// the list's properties before publishing, so subscribers see the updated list.
        /// </summary>
        public void OnSeriesVisibilityChanged()
        {
            SeriesList.UpdateProperties();
            EventAggregator.GetEvent<SeriesVisibilityEvent>().Publish(
                new SeriesVisibilityEventArgs(this));
        }

        /// <summary>
        /// Each reset and offset method below follows the same four steps: change the series, run
        /// the Y-offset view command, persist through SaveToDb, then publish the selection change.
        /// </summary>
        public void ResetSelectedSeries()
        {
            SeriesList.ResetScaleAndShift();
            // The command receives the ViewSelectionModel, not this model, as its parameter.
            ViewCommands.MagPlotZeroSelectedYOffsets.Execute(this.ViewSelectionModel);
            SeriesController.SaveToDb();
            NotifySeriesSelectionChanged();
        }

        /// <summary>
        /// Only series whose IsSelected is true are zeroed; unselected series keep their Y offset.
        /// </summary>
        public void ZeroSelectedOffsets()
        {
            foreach (var series in SeriesList.Where(s => s.IsSelected))
            {
                series.ZeroYOffset();
            }
            ViewCommands.MagPlotZeroSelectedYOffsets.Execute(this.ViewSelectionModel);
            SeriesController.SaveToDb();
            NotifySeriesSelectionChanged();
        }

        public void ResetSelectedOffsets()
        {
            foreach (var series in SeriesList.Where(s => s.IsSelected))
            {
                // FullScaleHeight (default 100.0) gives the reset a reference height, so a view
                // that sets a different height gets offsets sized to it.
                series.ResetYOffset(FullScaleHeight);
            }
            ViewCommands.MagPlotZeroSelectedYOffsets.Execute(this.ViewSelectionModel);
            SeriesController.SaveToDb();
            NotifySeriesSelectionChanged();
        }

        /// <summary>
        /// Changes are not saved with SaveToDb here, unlike the reset and offset methods above.
        /// </summary>
        public void ScaleAllSeriesToFullScale()
        {
            AnalysisSeriesList.ScaleAllSeriesToFullScale(SeriesList, FullScaleHeight);
            NotifySeriesSelectionChanged();
        }

        /// <summary>
        /// This method neither saves nor publishes a SeriesSelectionEvent itself. It only passes
        /// the whole list, the requested full scale and FullScaleHeight to SeriesController.
        /// </summary>
        public void SetSelectedSeriesFullScale(double fullScale)
        {
            SeriesController.SetFullScale(SeriesList, fullScale, FullScaleHeight);
        }

        /// <summary>
        /// After the command adds the derived series, LoadSeries takes SeriesController.SeriesList
        /// again, so the new series gets a view model.
        /// </summary>
        public void AddFilteredSeries(SmoothedSeriesArgs args)
        {
            AnalysisCommands.AddDerivedSeries.Execute(args);
            LoadSeries();
        }

        [Obsolete]
        public void ScaleAllSeries(double scaleFactor)
        {
            AnalysisSeriesList.ScaleAllSeries(SeriesList, scaleFactor);
            NotifySeriesSelectionChanged();
        }

        /// <summary>
        /// The log-delta scaling methods modify the series in place and then publish, which also
        /// refreshes MainFullScale.
        /// </summary>
        public void DeltaScaleAllSeries(double delta)
        {
            AnalysisSeriesList.ScaleAllSeriesByLogDelta(SeriesList, delta);
            NotifySeriesSelectionChanged();
        }

        public void DeltaScaleSelectedSeries(double delta)
        {
            AnalysisSeriesList.ScaleSelectedSeriesByLogDelta(SeriesList, delta);
            NotifySeriesSelectionChanged();
        }

        /// <summary>
        /// viewHeight is passed through so AnalysisSeriesList can relate the shift delta to the
        /// visible height.
        /// </summary>
        public void DeltaShiftYAllSeries(double delta, double viewHeight)
        {
            AnalysisSeriesList.DeltaShiftYAllSeries(SeriesList, delta, viewHeight);
            NotifySeriesSelectionChanged();
        }

        public void DeltaShiftYSelectedSeries(double delta, double viewHeight)
        {
            AnalysisSeriesList.DeltaShiftYSelectedSeries(SeriesList, delta, viewHeight);
            NotifySeriesSelectionChanged();
        }

        /// <summary>
        /// Scales selected series so that [max - min] displays its entire range in the view.
        /// </summary>
        [Obsolete]
        public void ScaleSelectedSeries(double newScale)
        {
            AnalysisSeriesList.SetScaleSelectedSeries(SeriesList, newScale);
            NotifySeriesSelectionChanged();
        }

        /// <summary>
        /// Gets or sets the list of series.
        /// </summary>
        public AnalysisSeriesList SeriesList
        {
            get
            {
                return _seriesList;
            }
            set
            {
                // Detaches the handler from the outgoing list before replacing it, so later edits
                // to that list no longer rebuild this selector.
                if (_seriesList != null)
                    _seriesList.CollectionChanged -= _seriesList_CollectionChanged;

                _seriesList = value;
                // The rebuild runs even when the new value is null. UpdateViewModel then only
                // empties the old SeriesVM list.
                UpdateViewModel(SeriesList);

                // From here on, any change to the new list's contents rebuilds the view models
                // through _seriesList_CollectionChanged.
                if (_seriesList != null)
                    _seriesList.CollectionChanged += _seriesList_CollectionChanged;
            }
        }

        /// <summary>
        /// The setter dereferences the value at once, so it expects a non-null view.
        /// </summary>
        public ISeriesSelectorView View
        {
            get { return _view; }
            set
            {
                _view = value;
                // Gives the view its back-reference before the rebuild, so SetSelectorVisibility
                // runs against a view already linked to this model.
                _view.Model = this;
                UpdateViewModel(SeriesList);
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Runs on the finalizer thread when the object is collected, and only removes the
        /// mag-reading subscription and the collection handler.
        /// </summary>
        ~SeriesSelectorPresentationModel()
        {
            UnsubscribeFromEvents();
        }

        /// <summary>
        /// Defaults to false and is driven only by SetLicensedUi from the Smoothing licence
        /// feature.
        /// </summary>
        public Boolean AllowSmoothing
        {
            get { return (Boolean)GetValue(AllowSmoothingProperty); }
            set { SetValue(AllowSmoothingProperty, value); }
        }

        public static readonly DependencyProperty AllowSmoothingProperty =
            DependencyProperty.Register("AllowSmoothing", typeof(Boolean), typeof(SeriesSelectorPresentationModel),
                new PropertyMetadata(false));


        /// <summary>
        /// Live readings update the displayed current values only while the view selection is in
        /// now mode; other readings are dropped.
        /// </summary>
        private void OnMagDataReceived(MagDataEventArgs args)
        {
            if (ViewSelectionModel.IsNowMode )
                SetCurrentValues(args.MagReading);
        }

        /// <summary>
        /// Same as NotifySeriesSelectionChanged except that the payload carries IsCorrectedChanged
        /// = true, so subscribers can tell a correction toggle apart from an ordinary selection
        /// change.
        /// </summary>
        private void NotifyIsCorrectedChanged()
        {
            SetMainFullScale();
            EventAggregator.GetEvent<SeriesSelectionEvent>().Publish(
                new SeriesSelectionEventArgs(this, ViewSelectionModel)
                { IsCorrectedChanged = true });
        }

        /// <summary>
        /// MainFullScale is refreshed before publishing, so subscribers that read
        /// ViewSelectionModel see the current main-series full scale.
        /// </summary>
        private void NotifySeriesSelectionChanged()
        {
            SetMainFullScale();
            EventAggregator.GetEvent<SeriesSelectionEvent>().Publish(
                new SeriesSelectionEventArgs(this, ViewSelectionModel));
        }


        /// <summary>
        /// A binding assigned to a dependency property pushes the source's current value at once.
        /// If BaseStation's value differs from the default false, OnIsBaseStationDataAppliedChanged
        /// rebuilds the view models during construction.
        /// </summary>
        private void SubscribeToEvents()
        {
            // Set dependency-linked events
            BindingOperations.SetBinding(this, IsBaseStationDataAppliedProperty,
                new Binding("IsBaseStationDataApplied") { Source = BaseStation });

            // On application exit, the list's properties are refreshed once more through
            // OnAppExit.
            Application.Current.Exit += new ExitEventHandler(OnAppExit);

            // The true argument asks Prism to hold a strong reference to the handler; the later
            // subscriptions use Prism's default weak reference.
            MagDataSubscriptionToken = EventAggregator.GetEvent<MagReadingReceivedEvent>().Subscribe(
                OnMagDataReceived, true);
            EventAggregator.GetEvent<ReloadSurveyEvent>().Subscribe(OnLoadSurvey);
            EventAggregator.GetEvent<BaseStationCorrectionAppliedEvent>().Subscribe(OnBaseStationCorrectionApplied);
            EventAggregator.GetEvent<SeriesListChangedEvent>().Subscribe(OnSeriesListChanged);
            EventAggregator.GetEvent<LicenseStatusChangedEvent>().Subscribe(OnLicenseStatusChanged);

        }

        /// <summary>
        /// Re-evaluates AllowSmoothing whenever the licence status changes, so the UI follows a
        /// licence change without a restart.
        /// </summary>
        private void OnLicenseStatusChanged(LicenseStatusChangedEventArgs args)
        {
            SetLicensedUi();
        }

        /// <summary>
        /// This runs for every SeriesListChangedEvent, including the one UpdateSeriesList publishes
        /// from this same object, so publishing there also reloads this selector from the
        /// controller.
        /// </summary>
        private void OnSeriesListChanged(SeriesListChangedEventArgs args)
        {
            this.SeriesList = SeriesController.SeriesList;
            this.UpdateViewModel(SeriesList);
        }

        private void OnBaseStationCorrectionApplied(EventArgs args)
        {
            UpdateViewModel(SeriesList);
        }

        /// <summary>
        /// The two flags are checked independently, so arguments with both set first clear the list
        /// and then reload it.
        /// </summary>
        private void OnLoadSurvey(ReloadSurveyEventArgs args)
        {
            if (args.IsBeforeLoad)
            {
                SeriesList.Clear();
            }
            // After a load, the controller's list replaces the current one, which also moves the
            // CollectionChanged handler onto the new list.
            if (args.IsAfterLoad)
            {
                LoadSeries();
            }
        }

        /// <summary>
        /// Virtual so a subclass can change where series come from; the base version takes
        /// SeriesController.SeriesList.
        /// </summary>
        public virtual void LoadSeries()
        {
            SeriesList = SeriesController.SeriesList;
            UpdateViewModel(SeriesList);
        }

        /// <summary>
        /// Only derived series can be deleted. Mixed selections warn about the rest, and deletion
        /// needs up to two confirmations before anything changes.
        /// </summary>
        public void DeleteSelected()
        {
            var selected = SeriesList.Where(s => s.IsSelected).ToList();
            // With nothing selected, no message is shown.
            if (selected.Count == 0)
                return;
            var deleting = selected.Where(s => s.IsDerived).ToList();

            // Example: three selected series, two of them derived. 2 < 3 shows the warning, then
            // the confirmation asks to delete 2 derived series.
            if (deleting.Count < selected.Count)
            {
                User.ShowMessageBox("Only Derived Series can be deleted.", "Delete Series", MessageBoxButton.OK);
            }
            // If no selected series is derived, the warning is the only message shown.
            if (deleting.Count <= 0)
                return;

            // Only an explicit Cancel stops here; any other result continues to the deletion.
            MessageBoxResult result = User.ShowMessageBox($"Ok to delete {deleting.Count} derived series?",
                                                            "Delete Derived Series", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.Cancel)
                return;

            // The IDs are cast to int? so they can be compared with im.Series?.Id. Images without
            // a series give null, which never matches these non-null IDs and so is never counted.
            List<int?> derivedSeriesIds = new List<int?>(selected.Where(s => s.IsDerived).Select(s => (int?)s.Id));
            var multiGeoImageModel = Container.Resolve<IMultiGeoImageModel>(GeoImageTypes.CustomSeries.Name);
            // Counts the custom-series surface-plot images that depend on any series being
            // deleted, to warn that they go too.
            var imageCount = multiGeoImageModel.ImageModels.Count(im => derivedSeriesIds.Contains(im.Series?.Id));
            if (imageCount > 0)
            {
                // Example: one image and two series gives "Ok to delete 1 surface plot that relies
                // on these series?".
                var plurality = imageCount > 1 ? "plots that rely" : "plot that relies";
                var those = derivedSeriesIds.Count > 1 ? "these" : "this";
                MessageBoxResult imageResult = User.ShowMessageBox($"Ok to delete {imageCount} surface {plurality} on {those} series?",
                            "Delete Surface Plot Images?", MessageBoxButton.OKCancel);
                // Here anything other than OK, including closing the dialog, cancels the whole
                // deletion.
                if (imageResult != MessageBoxResult.OK)
                    return;
            }
            var derivedSeries = deleting;

            // The command deletes the series first; they are then taken out of the local list so
            // the selector no longer shows them.
            AnalysisCommands.DeleteDerivedSeries.Execute(derivedSeries);

            // Each Remove can raise CollectionChanged and so rebuild the view models once per
            // removed series.
            foreach (var series in derivedSeries)
            {
                SeriesList.Remove(series);
            }
            // Image models are refreshed only when some images depended on the deleted series.
            if (imageCount > 0)
            {
                multiGeoImageModel.Refresh(true);
            }
            // A final rebuild after all removals ensures the category collections reflect the
            // reduced list.
            UpdateViewModel(SeriesList);
        }

        /// <summary>
        /// Refreshes the list's properties, then tells every SeriesListChangedEvent subscriber,
        /// this selector included, that the list changed.
        /// </summary>
        public void UpdateSeriesList()
        {
            SeriesList.UpdateProperties();
            EventAggregator.GetEvent<SeriesListChangedEvent>().Publish(
                new SeriesListChangedEventArgs(this));
        }

        /// <summary>
        /// Rebuilds all the bound collections from scratch instead of editing them. Each category
        /// property gets a new ObservableCollection, so WPF bindings see a property change.
        /// </summary>
        public void UpdateViewModel(IEnumerable<AnalysisSeries> seriesList)
        {
            // The old flat list is emptied. If seriesList is null, the method returns here and the
            // category collections keep their previous contents.
            SeriesVmList?.Clear();
            if (seriesList == null)
                return;

            // Sorting by SlotId fixes the order used by both the flat list and every category.
            // Example: SlotIds 3, 1, 2 become view models for 1, 2, 3.
            ObservableCollection<SeriesVM> viewmodels =
                new ObservableCollection<SeriesVM>(
                    seriesList.OrderBy(a => a.SlotId)
                                    .Select(s => new SeriesVM(s))
                );
            SeriesVmList = viewmodels;

            // A derived series always lands in DerivedSeries whatever its units. The remaining
            // collections take non-derived series by their Units value.
            DerivedSeries = new ObservableCollection<SeriesVM>(viewmodels.Where(vm => vm.Series.IsDerived == true));
            // A non-derived series whose Units matches none of the five unit constants appears in
            // no category collection, though it stays in SeriesVmList.
            Gradients = new ObservableCollection<SeriesVM>(viewmodels.Where(vm => vm.Series.IsDerived == false && vm.Series.Units == AnalysisSeries.GradientUnits));
            Fields = new ObservableCollection<SeriesVM>(viewmodels.Where(vm => vm.Series.IsDerived == false && vm.Series.Units == AnalysisSeries.FieldUnits));
            Positions = new ObservableCollection<SeriesVM>(viewmodels.Where(vm => vm.Series.IsDerived == false && vm.Series.Units == AnalysisSeries.PositionUnits));
            Attitude = new ObservableCollection<SeriesVM>(viewmodels.Where(vm => vm.Series.IsDerived == false && vm.Series.Units == AnalysisSeries.AttitudeUnits));
            MetaDataSeries = new ObservableCollection<SeriesVM>(viewmodels.Where(vm => vm.Series.IsDerived == false && vm.Series.Units == AnalysisSeries.NoUnits));

            // The current IsCorrected state is pushed only to field-unit series. Gradients,
            // positions, attitude, metadata and derived series are not changed.
            foreach(SeriesVM svm in Fields)
            {
                svm.Series.SetIsCorrected(IsCorrected);
            }

            // Null-conditional, because rebuilds happen before any view is attached (during
            // construction and on early events).
            View?.SetSelectorVisibility();
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Set by the binding to BaseStation made in SubscribeToEvents, not by this class.
        /// </summary>
        public Boolean IsBaseStationDataApplied
        {
            get { return (Boolean)GetValue(IsBaseStationDataAppliedProperty); }
            set { SetValue(IsBaseStationDataAppliedProperty, value); }
        }

        /// <summary>
        /// The metadata lacks BindsTwoWayByDefault, so the binding is one-way and values flow only
        /// from BaseStation into this property.
        /// </summary>
        public static readonly DependencyProperty IsBaseStationDataAppliedProperty =
            DependencyProperty.Register("IsBaseStationDataApplied", typeof(Boolean), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata(false,
                    new PropertyChangedCallback(OnIsBaseStationDataAppliedChanged)));

        /// <summary>
        /// WPF invokes the static callback only when the value actually changes. It forwards to the
        /// instance method using the current property value as the new value.
        /// </summary>
        private static void OnIsBaseStationDataAppliedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SeriesSelectorPresentationModel)d).OnIsBaseStationDataAppliedChanged((Boolean)e.OldValue, ((SeriesSelectorPresentationModel)d).IsBaseStationDataApplied);
        protected virtual void OnIsBaseStationDataAppliedChanged(Boolean oldIsBaseStationDataApplied, Boolean newIsBaseStationDataApplied)
        {
            UpdateViewModel(SeriesList);
        }

        /// <summary>
        /// Refreshes the list's properties one last time before the application closes.
        /// </summary>
        private void OnAppExit(object sender, ExitEventArgs e)
        {
            SeriesList?.UpdateProperties();
        }

        /// <summary>
        /// The other aggregator subscriptions keep no token, so they are not removed here.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            if (MagDataSubscriptionToken != null)
                EventAggregator.GetEvent<MagReadingReceivedEvent>().Unsubscribe(MagDataSubscriptionToken);

            if (_seriesList != null)
                _seriesList.CollectionChanged -= _seriesList_CollectionChanged;
        }

        /// <summary>
        /// Any change to the list's contents, whether add, remove or clear, triggers a full rebuild
        /// rather than an incremental update.
        /// </summary>
        private void _seriesList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateViewModel(SeriesList);
        }

        public ObservableCollection<SeriesVM> Gradients
        {
            get { return (ObservableCollection<SeriesVM>)GetValue(GradientsProperty); }
            set { SetValue(GradientsProperty, value); }
        }

        public static readonly DependencyProperty GradientsProperty =
            DependencyProperty.Register("Gradients", typeof(ObservableCollection<SeriesVM>), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata( null,
                    new PropertyChangedCallback(OnGradientsChanged)));

        private static void OnGradientsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SeriesSelectorPresentationModel)d).OnGradientsChanged(e);
        /// <summary>
        /// Empty virtual hook; the base class does nothing when Gradients is replaced.
        /// </summary>
        protected virtual void OnGradientsChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public ObservableCollection<SeriesVM> Fields
        {
            get { return (ObservableCollection<SeriesVM>)GetValue(FieldsProperty); }
            set { SetValue(FieldsProperty, value); }
        }

        public static readonly DependencyProperty FieldsProperty =
            DependencyProperty.Register("Fields", typeof(ObservableCollection<SeriesVM>), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
                    new PropertyChangedCallback(OnFieldsChanged)));

        private static void OnFieldsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SeriesSelectorPresentationModel)d).OnFieldsChanged((ObservableCollection<SeriesVM>)e.OldValue, ((SeriesSelectorPresentationModel)d).Fields);
        protected virtual void OnFieldsChanged(ObservableCollection<SeriesVM> oldFields, ObservableCollection<SeriesVM> newFields)
        {
        }

        public ObservableCollection<SeriesVM> DerivedSeries
        {
            get { return (ObservableCollection<SeriesVM>)GetValue(DerivedSeriesProperty); }
            set { SetValue(DerivedSeriesProperty, value); }
        }

        public static readonly DependencyProperty DerivedSeriesProperty =
            DependencyProperty.Register("DerivedSeries", typeof(ObservableCollection<SeriesVM>), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
                    new PropertyChangedCallback(OnDerivedSeriesChanged)));

        private static void OnDerivedSeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SeriesSelectorPresentationModel)d).OnDerivedSeriesChanged((ObservableCollection<SeriesVM>)e.OldValue, ((SeriesSelectorPresentationModel)d).DerivedSeries);
        protected virtual void OnDerivedSeriesChanged(ObservableCollection<SeriesVM> oldDerivedSeries, ObservableCollection<SeriesVM> newDerivedSeries)
        {
        }

        public ObservableCollection<SeriesVM> MetaDataSeries
        {
            get { return (ObservableCollection<SeriesVM>)GetValue(MetaDataSeriesProperty); }
            set { SetValue(MetaDataSeriesProperty, value); }
        }

        public static readonly DependencyProperty MetaDataSeriesProperty =
            DependencyProperty.Register("MetaDataSeries", typeof(ObservableCollection<SeriesVM>), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Defaults to false. Changing it reapplies correction to the field series and publishes a
        /// selection event flagged as a correction change.
        /// </summary>
        public Boolean IsCorrected
        {
            get { return (Boolean)GetValue(IsCorrectedProperty); }
            set { SetValue(IsCorrectedProperty, value); }
        }

        public static readonly DependencyProperty IsCorrectedProperty =
            DependencyProperty.Register("IsCorrected", typeof(Boolean), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
                    new PropertyChangedCallback(OnIsCorrectedChanged)));

        private static void OnIsCorrectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SeriesSelectorPresentationModel)d).OnIsCorrectedChanged((Boolean)e.OldValue, ((SeriesSelectorPresentationModel)d).IsCorrected);
        /// <summary>
        /// The rebuild runs before the notification, so field series already carry the new
        /// correction state when subscribers handle the event.
        /// </summary>
        protected virtual void OnIsCorrectedChanged(Boolean oldIsCorrected, Boolean newIsCorrected)
        {
            UpdateViewModel(SeriesList);
            NotifyIsCorrectedChanged();
        }

        /// <summary>
        /// Defaults to true. Its change hook is an empty virtual method, so the base class reacts
        /// to nothing here.
        /// </summary>
        public Boolean AllowCorrection
        {
            get { return (Boolean)GetValue(AllowCorrectionProperty); }
            set { SetValue(AllowCorrectionProperty, value); }
        }

        public static readonly DependencyProperty AllowCorrectionProperty =
            DependencyProperty.Register("AllowCorrection", typeof(Boolean), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None,
                    new PropertyChangedCallback(OnAllowCorrectionChanged)));

        private static void OnAllowCorrectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SeriesSelectorPresentationModel)d).OnAllowCorrectionChanged((Boolean)e.OldValue, ((SeriesSelectorPresentationModel)d).AllowCorrection);
        protected virtual void OnAllowCorrectionChanged(Boolean oldAllowCorrection, Boolean newAllowCorrection)
        {
        }

        public ObservableCollection<SeriesVM> Positions
        {
            get { return (ObservableCollection<SeriesVM>)GetValue(PositionsProperty); }
            set { SetValue(PositionsProperty, value); }
        }

        public static readonly DependencyProperty PositionsProperty =
            DependencyProperty.Register("Positions", typeof(ObservableCollection<SeriesVM>), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata(null));

        public ObservableCollection<SeriesVM> Attitude
        {
            get { return (ObservableCollection<SeriesVM>)GetValue(AttitudeProperty); }
            set { SetValue(AttitudeProperty, value); }
        }

        public static readonly DependencyProperty AttitudeProperty =
            DependencyProperty.Register("Attitude", typeof(ObservableCollection<SeriesVM>), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
                    new PropertyChangedCallback(OnAttitudeChanged)));

        private static void OnAttitudeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SeriesSelectorPresentationModel)d).OnAttitudeChanged(e);
        protected virtual void OnAttitudeChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// ShowFields, ShowMetaData, ShowGradients, ShowDerivedSeries, ShowPositions and ShowAll
        /// default to true. ShowAttitude defaults to false. Their change hooks are empty, so this
        /// class only stores them.
        /// </summary>
        public Boolean? ShowFields
        {
            get { return (Boolean?)GetValue(ShowFieldsProperty); }
            set { SetValue(ShowFieldsProperty, value); }
        }

        public static readonly DependencyProperty ShowFieldsProperty =
            DependencyProperty.Register("ShowFields", typeof(Boolean?), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata(true,
                    new PropertyChangedCallback(OnShowFieldsChanged)));

        private static void OnShowFieldsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SeriesSelectorPresentationModel)d).OnShowFieldsChanged(e);
        protected virtual void OnShowFieldsChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public Boolean? ShowMetaData
        {
            get { return (Boolean?)GetValue(ShowMetaDataProperty); }
            set { SetValue(ShowMetaDataProperty, value); }
        }

        public static readonly DependencyProperty ShowMetaDataProperty =
            DependencyProperty.Register("ShowMetaData", typeof(Boolean?), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

        public Boolean? ShowGradients
        {
            get { return (Boolean?)GetValue(ShowGradientsProperty); }
            set { SetValue(ShowGradientsProperty, value); }
        }

        public static readonly DependencyProperty ShowGradientsProperty =
            DependencyProperty.Register("ShowGradients", typeof(Boolean?), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata(true,
                    new PropertyChangedCallback(OnShowGradientsChanged)));

        private static void OnShowGradientsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SeriesSelectorPresentationModel)d).OnShowGradientsChanged(e);
        protected virtual void OnShowGradientsChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public Boolean? ShowDerivedSeries
        {
            get { return (Boolean?)GetValue(ShowDerivedSeriesProperty); }
            set { SetValue(ShowDerivedSeriesProperty, value); }
        }

        public static readonly DependencyProperty ShowDerivedSeriesProperty =
            DependencyProperty.Register("ShowDerivedSeries", typeof(Boolean?), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata(true,
                    new PropertyChangedCallback(OnShowDerivedSeriesChanged)));

        private static void OnShowDerivedSeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SeriesSelectorPresentationModel)d).OnShowDerivedSeriesChanged(e);
        protected virtual void OnShowDerivedSeriesChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public Boolean? ShowPositions
        {
            get { return (Boolean?)GetValue(ShowPositionsProperty); }
            set { SetValue(ShowPositionsProperty, value); }
        }

        public static readonly DependencyProperty ShowPositionsProperty =
            DependencyProperty.Register("ShowPositions", typeof(Boolean?), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata(true,
                    new PropertyChangedCallback(OnShowPositionsChanged)));

        private static void OnShowPositionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SeriesSelectorPresentationModel)d).OnShowPositionsChanged(e);
        protected virtual void OnShowPositionsChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public Boolean ShowAttitude
        {
            get { return (Boolean)GetValue(ShowAttitudeProperty); }
            set { SetValue(ShowAttitudeProperty, value); }
        }

        public static readonly DependencyProperty ShowAttitudeProperty =
            DependencyProperty.Register("ShowAttitude", typeof(Boolean), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
                    new PropertyChangedCallback(OnShowAttitudeChanged)));

        private static void OnShowAttitudeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SeriesSelectorPresentationModel)d).OnShowAttitudeChanged(e);
        protected virtual void OnShowAttitudeChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public Boolean? ShowAll
        {
            get { return (Boolean?)GetValue(ShowAllProperty); }
            set { SetValue(ShowAllProperty, value); }
        }

        public static readonly DependencyProperty ShowAllProperty =
            DependencyProperty.Register("ShowAll", typeof(Boolean?), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata(true,
                    new PropertyChangedCallback(OnShowAllChanged)));

        private static void OnShowAllChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SeriesSelectorPresentationModel)d).OnShowAllChanged(e);
        protected virtual void OnShowAllChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// ShowTargets, ShowMarkers, ShowLineMarkers and ShowGaps are the visibility flags whose
        /// changes refresh the list and publish SeriesVisibilityEvent.
        /// </summary>
        public Boolean ShowTargets
        {
            get { return (Boolean)GetValue(ShowTargetsProperty); }
            set { SetValue(ShowTargetsProperty, value); }
        }

        public static readonly DependencyProperty ShowTargetsProperty =
            DependencyProperty.Register("ShowTargets", typeof(Boolean), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None,
                    new PropertyChangedCallback(OnShowTargetsChanged)));

        private static void OnShowTargetsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SeriesSelectorPresentationModel)d).OnShowTargetsChanged((Boolean)e.OldValue, ((SeriesSelectorPresentationModel)d).ShowTargets);
        /// <summary>
        /// The old and new values are not consulted; any change simply republishes visibility.
        /// </summary>
        protected virtual void OnShowTargetsChanged(Boolean oldShowTargets, Boolean newShowTargets)
        {
            OnSeriesVisibilityChanged();
        }

        public Boolean? ShowMarkers
        {
            get { return (Boolean?)GetValue(ShowMarkersProperty); }
            set { SetValue(ShowMarkersProperty, value); }
        }

        public static readonly DependencyProperty ShowMarkersProperty =
            DependencyProperty.Register("ShowMarkers", typeof(Boolean?), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata(true,
                    new PropertyChangedCallback(OnShowMarkersChanged)));

        private static void OnShowMarkersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SeriesSelectorPresentationModel)d).OnShowMarkersChanged(e);
        protected virtual void OnShowMarkersChanged(DependencyPropertyChangedEventArgs e)
        {
            OnSeriesVisibilityChanged();
        }

        public Boolean? ShowLineMarkers
        {
            get { return (Boolean?)GetValue(ShowLineMarkersProperty); }
            set { SetValue(ShowLineMarkersProperty, value); }
        }

        public static readonly DependencyProperty ShowLineMarkersProperty =
            DependencyProperty.Register("ShowLineMarkers", typeof(Boolean?), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None,
                    new PropertyChangedCallback(OnShowLineMarkersChanged)));

        private static void OnShowLineMarkersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SeriesSelectorPresentationModel)d).OnShowLineMarkersChanged(e);
        protected virtual void OnShowLineMarkersChanged(DependencyPropertyChangedEventArgs e)
        {
            OnSeriesVisibilityChanged();
        }

        public Boolean? ShowGaps
        {
            get { return (Boolean?)GetValue(ShowGapsProperty); }
            set { SetValue(ShowGapsProperty, value); }
        }

        public static readonly DependencyProperty ShowGapsProperty =
            DependencyProperty.Register("ShowGaps", typeof(Boolean?), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata(false,
                    new PropertyChangedCallback(OnShowGapsChanged)));

        private static void OnShowGapsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SeriesSelectorPresentationModel)d).OnShowGapsChanged(e);
        protected virtual void OnShowGapsChanged(DependencyPropertyChangedEventArgs e)
        {
            OnSeriesVisibilityChanged();
        }

        public Boolean IgnoreSeriesSelection
        {
            get { return (Boolean)GetValue(IgnoreSeriesSelectionProperty); }
            set { SetValue(IgnoreSeriesSelectionProperty, value); }
        }

        public static readonly DependencyProperty IgnoreSeriesSelectionProperty =
            DependencyProperty.Register("IgnoreSeriesSelection", typeof(Boolean), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None,
                    new PropertyChangedCallback(OnIgnoreSeriesSelectionChanged)));

        private static void OnIgnoreSeriesSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SeriesSelectorPresentationModel)d).OnIgnoreSeriesSelectionChanged(e);
        protected virtual void OnIgnoreSeriesSelectionChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Defaults to false, which matches IgnoreSeriesSelection's default of true, so the rule
        /// enforced in the change hook already holds before the first change.
        /// </summary>
        public Boolean IsExpanded
        {
            get { return (Boolean)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(Boolean), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
                    new PropertyChangedCallback(OnIsExpandedChanged)));

        private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SeriesSelectorPresentationModel)d).OnIsExpandedChanged(e);
        /// <summary>
        /// Keeps selection ignored while the selector is collapsed: expanding sets
        /// IgnoreSeriesSelection to false, and collapsing sets it to true.
        /// </summary>
        protected virtual void OnIsExpandedChanged(DependencyPropertyChangedEventArgs e)
        {
            this.IgnoreSeriesSelection = !(this.IsExpanded);
        }

        /// <summary>
        /// Reference height, default 100.0, used when resetting offsets and scaling to full scale.
        /// Changing it refreshes MainFullScale.
        /// </summary>
        public Double FullScaleHeight
        {
            get { return (Double)GetValue(FullScaleHeightProperty); }
            set { SetValue(FullScaleHeightProperty, value); }
        }

        public static readonly DependencyProperty FullScaleHeightProperty =
            DependencyProperty.Register("FullScaleHeight", typeof(Double), typeof(SeriesSelectorPresentationModel),
                new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.None,
                    new PropertyChangedCallback(OnFullScaleHeightChanged)));

        private static void OnFullScaleHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SeriesSelectorPresentationModel)d).OnFullScaleHeightChanged((Double)e.OldValue, ((SeriesSelectorPresentationModel)d).FullScaleHeight);
        /// <summary>
        /// Only MainFullScale is recomputed here; no selection event is published.
        /// </summary>
        protected virtual void OnFullScaleHeightChanged(Double oldFullScaleHeight, Double newFullScaleHeight)
        {
            SetMainFullScale();
        }

        /// <summary>
        /// Called before every selection publish and on FullScaleHeight changes. It needs Mag to be
        /// set, because it reads Mag.Structure.
        /// </summary>
        protected void SetMainFullScale()
        {
            // get primary field (which is field magnitude if available)
            var mainSeries = SeriesController.GetMainSeries(Mag.Structure);
            // If the controller finds no main series, MainFullScale keeps its previous value
            // instead of being cleared.
            if (mainSeries != null)
            {
                ViewSelectionModel.MainFullScale = mainSeries.FullScale;
            }
        }
        #endregion
    }
}
