/*
 * Log table view contract that holds a reference back to its model. It loads, adds and inserts
 * readings, clears, enters and exits now mode, jumps to a row index, sizes its review and now
 * panes, and updates the sampling state.
 */
using System.Collections;
using System.Collections.Generic;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Views.LogTable;

public interface IMagLogTableView
{
	IMagLogTablePresentationModel Model { get; set; }
	void AddReading (MagReadingVO magReading);
	void Clear ();
	void EnterNowMode ();
	void ExitNowMode ();
	void GotoRow (int startReadingIndex);
	void LoadReadings (IList<MagReadingVO> readings);
	void ResetColumns ();
	void UpdateSamplingMode (bool isSampling);
	void MaximizeReviewPane ();
	void MaximizeNowPane ();
	void SplitPanesEqually ();
	void InsertIntoReadings (ReadingVO mr);
	void AddReadingBuffer (List<MagReadingVO> readingBuffer);
}
