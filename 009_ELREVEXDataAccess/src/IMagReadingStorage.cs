/*
 * Declares storage for magnetometer readings: creating, reading, hiding and unhiding them, and
 * applying base-station correction.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Events;
using ELREVEX.Infrastructure.VO;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ELREVEX.DataAccess
{
	public interface IMagReadingStorage
	{
		bool HideReadings(IEnumerable<MagReadingVO> readings);
		/// <summary>
		/// Unhides only the readings from the most recent hide.
		/// </summary>
		bool UnhideLastHiddenReadings();
		bool UnhideReadings(IEnumerable<MagReadingVO> readings);
		bool UnhideReadings(DateRange range);
		bool ClearAllBaseStationCorrection();
		/// <summary>
		/// Takes a reading count and the average base magnetic field, reports progress, accepts a
		/// cancellation token and returns an int.
		/// </summary>
		int UpdateBaseStationCorrection(int magReadingsCount, double averageBaseMagField, IProgress<ProgressEventArgs> progress, CancellationToken cancellationToken);
		Task<int> CreateMagReadingAsync(MagReadingVO magReading, int gpsReadingID, int flag);

		System.DateTime GetLastModifiedTime();
		List<MagReadingVO> ReadLastDeletedMagReadings();
		List<MagReadingVO> ReadMagReadings();
		List<MagReadingVO> ReadHiddenReadings(List<MagReadingVO> magReadings, DateRange range);
		MagReadingVO ReadLastMagReading();
	}
}
