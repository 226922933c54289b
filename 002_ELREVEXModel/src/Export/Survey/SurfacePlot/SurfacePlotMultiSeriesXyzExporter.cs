/*
 * Surface-plot XYZ exporter that writes one easting, northing and value line per chosen analysis
 * series for each reading, instead of one per mag sensor. It reuses the parent's line writer,
 * which reads the column list in groups of three, and only changes how those columns are built.
 * Each series contributes its own position, shifted by that series' offset, and its own value.
 */
using Unity;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Analysis;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model.Analysis;

namespace ELREVEX.Model.Export.Survey.SurfacePlot;

public class SurfacePlotMultiSeriesXyzExporter : SurfacePlotMultisensorXyzExporter
{
    public SurfacePlotMultiSeriesXyzExporter( IUnityContainer container, IBaseStation baseStation, ISurveyLine surveyLine,
        ISeriesController seriesController)
        : base( container, baseStation, surveyLine, seriesController )
    {
    }

    /// <summary>
    /// Adds columns in the selected series order, three per series, so the parent's grouping by
    /// list position pairs them correctly. For example, two series give six columns and up to two
    /// lines per reading.
    /// </summary>
    protected override void SetColumns()
    {
        var columnId = 0;
        foreach ( var series in SeriesController.GetSeriesList( Args.SurfacePlotArgs.SeriesIdList ) )
            SetSeriesColumns( series, columnId );
    }

    private void SetSeriesColumns( AnalysisSeries series, int columnId )
    {
        ExportColumnList.Add( new SurveyExportColumn
                              {
                                  ColumnId = columnId++,
                                  Header = "Easting",
                                  Series = series,
                                  GetValue = mr =>
                                             {
                                                 // A null point yields a null string, which the line
                                                 // writer treats as empty, so the line is dropped.
                                                 var geoPoint = GetSeriesGeoPoint( series, mr );
                                                 if ( geoPoint == null )
                                                     return null;
                                                 return geoPoint.ToZone( Args.UtmZone ).Easting.ToString( UtmFormat );
                                             }
                              } );
        ExportColumnList.Add( new SurveyExportColumn
                              {
                                  ColumnId = columnId++,
                                  Header = "TrueNorthing",
                                  Series = series,
                                  GetValue = mr =>
                                             {
                                                 var geoPoint = GetSeriesGeoPoint( series, mr );
                                                 if ( geoPoint == null )
                                                     return null;
                                                 return geoPoint.ToZone( Args.UtmZone )
                                                         .TrueNorthing.ToString( UtmFormat );
                                             }
                              } );
        // Derived series and series that are not mag fields use the series' own string value. A
        // mag field series is recomputed from its slot by the field adjuster and formatted with
        // the series format string.
        ExportColumnList.Add( new SurveyExportColumn
                              {
                                  ColumnId = columnId,
                                  Header = "Z",
                                  Series = series,
                                  GetValue = mr => series.IsDerived
                                                        ? series.GetValueAsString( mr )
                                                        : series.SensorType != SensorType.Mag
                                                        || !series.PropertyName.Contains( "Field" )
                                                            ? series.GetValueAsString( mr )
                                                            : FieldAdjuster.AdjustForSlot( mr, series.SlotId )
                                                                           .ToString( series.FormatString )
                              } );
    }

    /// <summary>
    /// Places a series at the reading's location shifted by that series' offset.
    /// </summary>
    private GeoPoint GetSeriesGeoPoint( Series series, MagReadingVO mr )
    {
        return GetOffsetGeoPoint( series.Offset, mr );
    }
}
