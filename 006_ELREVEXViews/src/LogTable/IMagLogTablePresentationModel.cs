/*
 * Log table model contract: mag, series controller, now-mode and show-deleted flags, point
 * selection by reading time, and delete and undelete operations on selected items passed as a
 * non-generic IList.
 */
using System;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model;
using ELREVEX.Model.Analysis;

namespace ELREVEX.Views.LogTable;

public interface IMagLogTablePresentationModel
{
	IMag Mag { get; set; }
	ISeriesController SeriesController { get; set; }
	bool IsNowMode { get; set; }
	IMagLogTableView View { get; set; }
	bool ShowDeleted { get; set; }
	void NotifyPointSelectionChanged (DateTime readingTime);
	void DeleteReadings (System.Collections.IList selectedItems);
	void UndeleteAll ();
	void UndeleteSelected (System.Collections.IList selectedItems);
	void UndoDelete ();
}
