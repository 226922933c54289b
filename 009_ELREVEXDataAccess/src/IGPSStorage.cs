/*
 * Declares a lookup of GPS fixes around a given time, returned as plot points.
 */
using ELREVEX.Infrastructure;
namespace ELREVEX.DataAccess
{
	using System;
	using System.Collections.Generic;
	public interface IGPSStorage
	{
		List<GeoPlotPoint> GetFixesAroundTime(DateTime time);
	}
}
