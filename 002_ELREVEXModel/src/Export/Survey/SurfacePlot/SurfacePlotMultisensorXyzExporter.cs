/*
 * Writes surface-plot data in XYZ form where every mag sensor becomes its own point, so one
 * reading can produce several lines. SetColumns adds an easting, northing and adjusted field
 * column for each mag sensor. WriteReading then formats them by walking the column list three at a
 * time.
 */
using System.IO;
using System.Text;
using Unity;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model.Analysis;

namespace ELREVEX.Model.Export.Survey.SurfacePlot;

public class SurfacePlotMultisensorXyzExporter( IUnityContainer container,IBaseStation baseStation, ISurveyLine surveyLine, ISeriesController seriesController )
    : SurfacePlotCsvExporter( container, baseStation, surveyLine, seriesController )
{
    /// <summary>
    /// Builds all lines for the reading first, then writes them in one call. A reading whose groups
    /// are all dropped writes an empty string.
    /// </summary>
    protected override void WriteReading( FileStream fs, MagReadingVO mr )
    {
        var sb = new StringBuilder();
        FormatXyzColumnsToMultipleLines(  sb, mr );
        WriteString( fs, sb.ToString() );
    }

    protected void FormatXyzColumnsToMultipleLines( StringBuilder sb, MagReadingVO mr )
    {
        var s = new StringBuilder();
        // Falls back to the column gutter when the options give no delimiter or only whitespace.
        var delimiter = string.IsNullOrWhiteSpace( Options.Delimiter) ? ColumnGutter : Options.Delimiter;

        // Steps through the columns as triples: with three mag sensors, nine columns give j values
        // of 0, 3 and 6. Trailing columns that do not fill a triple are never read.
        for ( var j = 0; j < ExportColumnList.Count - 2; j += 3 )
        {
            var easting = ExportColumnList[j].GetValue(mr);
            var northing = ExportColumnList[j + 1].GetValue(mr);
            var val = ExportColumnList[j + 2].GetValue(mr);
            // A group is dropped if any of its parts is empty or NaN, so readings with no position
            // or no value produce no line. A null value is treated as empty and is dropped too.
            if ( !string.IsNullOrEmpty( easting ) && ( easting != "NaN" ) && !string.IsNullOrEmpty( northing ) && ( northing != "NaN" ) && !string.IsNullOrEmpty( val ) &&
                 ( val != "NaN" ) )
                s.AppendLine( $"{easting}{delimiter}{northing}{delimiter}{val}" );
        }

        sb.Append( s );
    }

    protected override void SetColumns()
    {
        var columnId = 0;
        // Only sensors of type Mag get columns; other sensor types contribute no points.
        foreach ( var sensor in Mag.Structure.SensorList.Where( s => s.Type == SensorType.Mag ) )
            SetSensorColumns( sensor, columnId );
    }

    private void SetSensorColumns( Sensor sensor, int columnId )
    {
        ExportColumnList.Add( new SurveyExportColumn
                              {
                                  ColumnId = columnId++,
                                  Header = "Easting",
                                  GetValue = mr => GetSensorGeoPoint( sensor, mr )
                                                           ?.ToZone( Args.UtmZone ).Easting.ToString( UtmFormat ),
                              } );
        ExportColumnList.Add( new SurveyExportColumn
                              {
                                  ColumnId = columnId++,
                                  Header = "TrueNorthing",
                                  GetValue = mr => GetSensorGeoPoint( sensor, mr )
                                                           ?.ToZone( Args.UtmZone ).TrueNorthing.ToString( UtmFormat ),
                              } );
        // Field values come from the adjuster for that sensor's slot and are written with three
        // decimals, so 48213.45678 becomes 48213.457.
        ExportColumnList.Add( new SurveyExportColumn
                              {
                                  ColumnId = columnId++,
                                  Header = "Field",
                                  GetValue = mr => FieldAdjuster.AdjustForSlot( mr, sensor.SlotId )
                                                                .ToString( FieldFormat ),
                              } );
    }
}
