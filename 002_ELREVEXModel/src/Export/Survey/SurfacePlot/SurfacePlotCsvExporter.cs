using MathNet.Numerics;
using Unity;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Mag;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Model.Analysis;

namespace ELREVEX.Model.Export.Survey.SurfacePlot;

/// <summary>
/// Exports one surface-plot series as easting, northing and value per reading; the base exporter
/// drives reading selection, filtering and writing through the options built here.
/// </summary>
public class SurfacePlotCsvExporter( IUnityContainer container, IBaseStation baseStation, ISurveyLine surveyLine, ISeriesController seriesController )
    : SurveyCsvExporter( container, baseStation, surveyLine )
{
    protected ExportSurfacePlotArgs Args;
    protected Func<MagReadingVO,double> ZGetter;
    protected Func<MagReadingVO,double> CalcCorrectedZFunction;
    protected const string UtmFormat = "F3";
    protected const string FieldFormat = "F3";
    protected const string GradientFormat = "F5";

    public ISeriesController SeriesController { get; } = seriesController;

    /// <summary>
    /// Appends an export file with one series
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    public bool Export( ExportSurfacePlotArgs args)
    {
        // Args must be set before the inner Export runs, since CopyOptions, SetColumns and the Z
        // getters all read it.
        Args = args;
        // A missing region is replaced by an empty GeoBounds so the clone and restore below never
        // meet null.
        Args.ExportedRegion ??= new GeoBounds(  );
        //save the initial passed bounds
        ExportedBounds = Args.ExportedRegion.Clone();
        // The inner export widens ExportedBounds while writing; the widened bounds are handed back
        // in Args.ExportedRegion, which SurfacePlot reads as the region of the exported data.
        var exported = Export( CopyOptions()  );
        //restore the bounds after export
        Args.ExportedRegion = ExportedBounds.Clone();
        return exported;

    }



    /// <summary>
    /// Maps surface-plot settings onto general export options; the header is off and UTM is on,
    /// because the output is plain rows of coordinates and values for a plotting tool.
    /// </summary>
    protected SurveyExportOptions CopyOptions()
    {
        return new SurveyExportOptions( true )
               {
                   Canceller = Args.Canceller,
                   HeadingTolerance = Args.SurfacePlotArgs.HeadingTolerance,
                   LineBearing = Args.SurfacePlotArgs.LineBearing,
                   LineHeadingBias = Args.SurfacePlotArgs.LineHeadingBias,
                   TieHeadingBias = Args.SurfacePlotArgs.TieHeadingBias,
                   IsHeadingBiasWanted = Args.SurfacePlotArgs.IsHeadingBiasWanted,
                   GradientSlotIds = Args.SurfacePlotArgs.GradientSlotIds,
                   IsMagLineLevellingWanted = Args.SurfacePlotArgs.IsMagLineLevellingWanted && Args.SurfacePlotArgs.CanLevelMags,
                   IsBaseStationCorrectionWanted = Args.SurfacePlotArgs.IsBaseStationCorrectionWanted,
                   IsBaseStationCorrectionApplied = Args.SurfacePlotArgs.IsBaseStationCorrectionApplied,
                   ReadingFilter = Args.SurfacePlotArgs.ReadingFilter,
                   SelectedRegion = Args.SurfacePlotArgs.SelectedRegion,
                   Filename = Args.FilePath,
                   AutoLaunchFile = false,
                   ShowHeader = false,
                   ShowUTM = true,
                   SurveyLines = Args.SurfacePlotArgs.SelectedLines
               };
    }

    protected override void SetColumns()
    {
        int columnId = 0;
        // Positions take the offset of the chosen series, so points sit where that sensor was
        // rather than at the reading origin; an unknown id falls back to a zero offset.
        var firstSeries = SeriesController.SeriesList.FirstOrDefault( s => s.Id == Args.SurfacePlotArgs.SeriesId );
        var offset = firstSeries?.Offset ?? Offset3D.Zero;
        ExportColumnList.Add( new SurveyExportColumn
                              {
                                  ColumnId = columnId++,
                                  Header = "Easting",
                                  Format = UtmFormat,
                                  GetValue = mr => GetOffsetGeoPoint( offset, mr )
                                                           ?.ToZone( Args.UtmZone ).Easting
                                                           .ToString( UtmFormat ),
                              } );
        ExportColumnList.Add( new SurveyExportColumn
                              {
                                  ColumnId = columnId++,
                                  Header = "Northing",
                                  Format = UtmFormat,
                                  GetValue = mr => GetOffsetGeoPoint( offset, mr )
                                                           ?.ToZone( Args.UtmZone ).TrueNorthing
                                                           .ToString( UtmFormat ),
                              } );

        // The value column has no header or id; it is the third column, and the XYZ formatter
        // relies on that position.
        ExportColumnList.Add( new SurveyExportColumn
                              {
                                  Format = FieldFormat,
                                  GetValue = mr =>CalcCorrectedZFunction(mr).ToString(FieldFormat)
                              } );
    }

    protected override void SetDelegates()
    {
        SetCalcCorrectedZGetter();
    }

    /// <summary>
    ///     For Single Sensor
    /// Reads DB for field or gradient in nT or nT/m
    /// Reads DB for analytic signal in nT/m
    /// Chooses belt field from number of channels
    /// Read sensor reading for others
    /// If gradient is wanted, calculate gradient
    /// </summary>
    protected virtual void SetZGetter()
    {
        var imageType = Args.SurfacePlotArgs.ImageType;
        var isGradientAndAnalytic = imageType == GeoImageTypes.AnalyticSignal
                                    && Mag.Structure.MagType is MagType.VectorMag or MagType.Gradiometer;

        // Analytic signal is read straight from the stored total gradient, but only for three-axis
        // or gradient mags; other mag types fall through to the branches below.
        if ( isGradientAndAnalytic )
            ZGetter = mr => mr.TotalGradient;
        else if ( imageType == GeoImageTypes.PartialGradient )
        {
            // Without two slots every reading yields NaN, and the XYZ formatter drops NaN rows.
            if ( Args.SurfacePlotArgs.GradientSlotIds.Count() < 2 )
            {
                User.Tell("Need to select 2 mags for calculating gradient",MessageTypes.Warning,false);
                ZGetter = mr => Double.NaN;
                return;
            }
            // Only the first two selected slots are used; any further slots are ignored.
            var slot1 = Args.SurfacePlotArgs.GradientSlotIds[0];
            var slot2 = Args.SurfacePlotArgs.GradientSlotIds[1];
            ZGetter = GetGradientFunction( slot1, slot2 );
        }
        else if ( imageType == GeoImageTypes.CustomSeries )
        {
            // A series that is not an AnalysisSeries yields NaN for every reading, and the XYZ
            // formatter drops NaN rows.
            AnalysisSeries aSeries = Args.SurfacePlotArgs.Series as AnalysisSeries;
            ZGetter = mr => aSeries?.GetValue( mr ) ?? Double.NaN;
        }
        else if ( Mag.Structure.HasAll( new[] { 2, 1 } ) )
            ZGetter = mr => ( mr.GetMag( 2, false ).Field + mr.GetMag( 1, false )
                .Field ) / 2;
        else if ( Mag.Structure.Has( 4, SensorType.Mag )
                  || Mag.Structure.Has( 7, SensorType.Mag ) )
            ZGetter = mr => mr.GetMag( 4, false ).Field;
        else if ( Mag.Structure.Has( 5, SensorType.Mag )
                  || Mag.Structure.Has( 6, SensorType.Mag ) )
            ZGetter = mr => mr.GetMag( 5, false ).Field;
        else
            ZGetter = mr => mr.GetMag( 0, false ).Field;
    }

    /// <summary>
    /// The result is the absolute field difference divided by the sensor span, so it is always zero
    /// or positive. For example, 48010 and 48000 nT at 2 m give 5 nT/m.
    /// </summary>
    private Func<MagReadingVO, double> GetGradientFunction( int slotId1, int slotId2 )
    {
        var span = Mag.Structure.GetSensorSpan( slotId1, slotId2 );
        // A zero span gives a factor of 0 instead of a division by zero, so coincident sensors
        // report a gradient of 0.
        var invSpan = span == 0 ? 0 : 1 / span;
        return mr =>
               {
                   var val1 = FieldAdjuster.AdjustForSlot( mr,slotId1);
                   var val2 = FieldAdjuster.AdjustForSlot( mr, slotId2 );
                   return invSpan * Math.Abs( val1 - val2 );
               };
    }

    /// <summary>
    ///  Gets the basic value, by Reading Property, Sensor Value, or Gradient.
    /// Then adjusts it by the applying corrections that all 3d plots need.
    /// So that it is ready to pass to whatever imager.
    /// 
    ///     For Single Sensor
    /// Reads DB for field or gradient in nT or nT/m
    /// Reads DB for analytic signal in nT/m
    /// Chooses belt field from number of channels
    /// Read sensor reading for others
    /// If gradient is wanted, calculate gradient
    ///  </summary>
    protected void SetCalcCorrectedZGetter()
    {
        // ZGetter has to be chosen first because the closure below calls it on every reading.
        SetZGetter();
        CalcCorrectedZFunction = mr =>
                                 {
                                     var z = ZGetter( mr );
                                     // The general field correction is applied to every image
                                     // type, including gradients and custom series.
                                     z = FieldAdjuster.Adjust( z, mr );
                                     return z;
                                 };
    }
}
