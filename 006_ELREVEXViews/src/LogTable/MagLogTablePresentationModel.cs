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
/// Drives the reading table of the LogRegion. In now mode the table takes each reading as it arrives; out of it,
/// the table holds the readings of the plot selection. Deleting hides readings in the mag (and its database),
/// which raises MagReadingListChangedEvent, upon which the selection is read again.
/// </summary>
public class MagLogTablePresentationModel : IMagLogTablePresentationModel
{
	private bool isNowMode;
	private bool showDeleted;
	private List<MagReadingVO> loadedReadings = new List<MagReadingVO>();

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
			{
				View.Clear();
				View.EnterNowMode();
			}
			else
			{
				View.ExitNowMode();
				LoadSelection();
			}
			View.UpdateSamplingMode(Mag.IsSampling);
		}
	}

	public bool ShowDeleted
	{
		get => showDeleted;
		set
		{
			showDeleted = value;
			if (!IsNowMode)
				View.LoadReadings(loadedReadings);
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
		if (args.MagReading == null || !IsNowMode)
			return;
		View.AddReading(args.MagReading);
	}

	private void OnMagReadingListChanged(EventArgs args)
	{
		if (!IsNowMode)
			LoadSelection();
	}

	private void OnNowModeChanged(NowModeChangedEventArgs args)
	{
		if (args.Scope == ViewSelectionModel && ViewSelectionModel.IsNowMode != IsNowMode)
			IsNowMode = ViewSelectionModel.IsNowMode;
	}

	private void OnPlotSelectionChanged(PlotSelectionChangedEventArgs args)
	{
		if (args.Scope != ViewSelectionModel || IsNowMode)
			return;
		LoadReadings(args.StartTime, args.EndTime);
	}

	private void OnPointSelectionChanged(PointSelectionChangedEventArgs args)
	{
		// The table's own selection comes back through the event; it is already shown.
		if (args.Sender == this || IsNowMode)
			return;
		var row = VisibleReadings().TakeWhile(r => r.ReadingTime < args.StartTime).Count();
		View.GotoRow(row);
	}

	private void OnReloadSurvey(ReloadSurveyEventArgs args)
	{
		loadedReadings = new List<MagReadingVO>();
		View.Clear();
		if (args.IsAfterLoad)
		{
			View.ResetColumns();
			if (!IsNowMode)
				LoadSelection();
		}
	}

	private void LoadSelection()
	{
		LoadReadings(ViewSelectionModel.SelectionStartTime, ViewSelectionModel.SelectionEndTime);
	}

	private void LoadReadings(DateTime startTime, DateTime endTime)
	{
		var magReadings = Mag.MagReadings;
		if (magReadings == null || magReadings.Count == 0)
		{
			loadedReadings = new List<MagReadingVO>();
		}
		else
		{
			var start = Math.Max(0, magReadings.IndexAt(startTime));
			var end = Math.Min(magReadings.Count - 1, magReadings.IndexAt(endTime));
			loadedReadings = end < start ? new List<MagReadingVO>() : magReadings.Readings.GetRange(start, end - start + 1);
		}
		View.LoadReadings(loadedReadings);
	}

	private IEnumerable<MagReadingVO> VisibleReadings()
	{
		return loadedReadings.Where(r => ShowDeleted || !r.Deleted.HasValue);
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
