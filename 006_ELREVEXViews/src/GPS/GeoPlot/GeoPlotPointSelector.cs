/*
 * Delegate type that maps a GeoPlotPoint to a GeoPoint.
 */
using ELREVEX.Infrastructure;

namespace ELREVEX.Views.GPS.GeoPlot;

public delegate GeoPoint GeoPlotPointSelector (GeoPlotPoint p);
