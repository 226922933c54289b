using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using Prism.Events;

namespace ELREVEX.Views.LogTable;

/// <summary>
/// Drives the reading table of the LogRegion: the history grid holds the survey's readings (deleted ones only
/// while ShowDeleted), the now pane the newest; each reading is added as it arrives. A point or range chosen in
/// the plots moves the table to its first reading. Deleting hides readings in the mag (and its database), which
/// raises MagReadingListChangedEvent, upon which the readings are loaded again.
/// </summary>
public class MagLogTablePresentationModel : IMagLogTablePresentationModel
{
	private bool isNowMode;
	private bool showDeleted;

	public MagLogTablePresentationModel(IEventAggregator eventAggregator, IMagLogTableView view, IMag mag, ISeriesController seriesController, IViewSelectionModel viewSelectionModel)
	{
		EventAggregator = eventAggregator;
		Mag = mag;
		SeriesController = seriesController;
		ViewSelectionModel = viewSelectionModel;
		View = view;
		// The view builds its columns from the model when it loads, so it gets the model first.
		View.Model = this;
		Mag.PropertyChanged += Mag_PropertyChanged;
		SubscribeToEvents();
		LoadReadings();
	}

	private IEventAggregator EventAggregator { get; }
	private IViewSelectionModel ViewSelectionModel { get; }

	public IMag Mag { get; set; }
	public ISeriesController SeriesController { get; set; }
	public IMagLogTableView View { get; set; }

	public bool IsNowMode
	{
		get => isNowMode;
		set
		{
			isNowMode = value;
			if (isNowMode)
				View.EnterNowMode();
			else
				View.ExitNowMode();
			View.UpdateSamplingMode(Mag.IsSampling);
		}
	}

	public bool ShowDeleted
	{
		get => showDeleted;
		set
		{
			showDeleted = value;
			LoadReadings();
		}
	}

	private void SubscribeToEvents()
	{
		EventAggregator.GetEvent<MagReadingReceivedEvent>().Subscribe(OnMagReadingReceived, ThreadOption.UIThread, true);
		EventAggregator.GetEvent<MagReadingListChangedEvent>().Subscribe(OnMagReadingListChanged, ThreadOption.UIThread, true);
		EventAggregator.GetEvent<PlotSelectionChangedEvent>().Subscribe(OnPlotSelectionChanged, ThreadOption.UIThread, true);
		EventAggregator.GetEvent<PointSelectionChangedEvent>().Subscribe(OnPointSelectionChanged, ThreadOption.UIThread, true);
		EventAggregator.GetEvent<NowModeChangedEvent>().Subscribe(OnNowModeChanged, ThreadOption.UIThread, true);
		EventAggregator.GetEvent<ReloadSurveyEvent>().Subscribe(OnReloadSurvey, ThreadOption.UIThread, true);
		EventAggregator.GetEvent<SeriesListChangedEvent>().Subscribe(_ => View.ResetColumns(), ThreadOption.UIThread, true);
	}

	private void Mag_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(IMag.IsSampling))
			View.UpdateSamplingMode(Mag.IsSampling);
		else if (e.PropertyName == nameof(IMag.Structure))
			View.ResetColumns();
	}

	private void OnMagReadingReceived(MagDataEventArgs args)
	{
		if (args.MagReading == null)
			return;
		View.AddReading(args.MagReading);
	}

	private void OnMagReadingListChanged(EventArgs args)
	{
		LoadReadings();
	}

	private void OnNowModeChanged(NowModeChangedEventArgs args)
	{
		if (args.Scope == ViewSelectionModel && ViewSelectionModel.IsNowMode != IsNowMode)
			IsNowMode = ViewSelectionModel.IsNowMode;
	}

	private void OnPlotSelectionChanged(PlotSelectionChangedEventArgs args)
	{
		if (args.Scope != ViewSelectionModel)
			return;
		GotoReading(args.StartTime);
	}

	private void OnPointSelectionChanged(PointSelectionChangedEventArgs args)
	{
		// The table's own selection comes back through the event; it is already shown.
		if (args.Sender == this)
			return;
		if (args.StartReadingIndex >= 0)
			View.GotoRow(args.StartReadingIndex);
		else
			GotoReading(args.StartTime);
	}

	private void OnReloadSurvey(ReloadSurveyEventArgs args)
	{
		View.Clear();
		if (args.IsAfterLoad)
		{
			View.ResetColumns();
			LoadReadings();
		}
	}

	private void LoadReadings()
	{
		var readings = Mag.MagReadings?.Readings;
		if (readings == null)
			View.Clear();
		else
			View.LoadReadings(readings);
	}

	/// <summary>
	/// GotoRow takes the index of a reading in the survey's readings.
	/// </summary>
	private void GotoReading(DateTime time)
	{
		var index = Mag.MagReadings?.IndexAt(time) ?? -1;
		if (index >= 0)
			View.GotoRow(index);
	}

	public void NotifyPointSelectionChanged(DateTime readingTime)
	{
		var index = Mag.MagReadings?.IndexAt(readingTime) ?? -1;
		EventAggregator.GetEvent<PointSelectionChangedEvent>().Publish(new PointSelectionChangedEventArgs(this, index, index, readingTime, readingTime));
	}

	public void DeleteReadings(IList selectedItems)
	{
		var readings = selectedItems.OfType<MagReadingVO>().Where(r => !r.Deleted.HasValue).ToList();
		if (readings.Count > 0)
			Mag.HideReadings(readings);
	}

	public void UndeleteSelected(IList selectedItems)
	{
		var readings = selectedItems.OfType<MagReadingVO>().Where(r => r.Deleted.HasValue).ToList();
		if (readings.Count > 0)
			Mag.UnhideReadings(readings);
	}

	/// <summary>
	/// Restores the deleted readings of the whole survey.
	/// </summary>
	public void UndeleteAll()
	{
		Mag.UnhideReadings(new DateRange(DateTime.MinValue, DateTime.MaxValue));
	}

	public void UndoDelete()
	{
		Mag.UnhideLastHiddenReadings();
	}
}
