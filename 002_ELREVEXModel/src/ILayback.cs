using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Infrastructure.Geodesy;

namespace ELREVEX.Model;

/// <summary>
/// Cable layback model: gives the sensor position behind the vessel from cable length, offset,
/// depth and segments.
/// </summary>
public interface ILayback
{

    /// <summary>
    /// Used to calculate lead-in or line-in distances under-sea.
    /// </summary>
    IGeoCalculator GeoCalculator { get; set; }

    GeoPoint LaidbackPosition { get; }

    /// <summary>
    /// All distances are in meters
    /// </summary>
    double CableLength { get; set; }

    double Offset { get; set; }
    /// <summary>
    /// When set, live depth is used instead of the stored Depth.
    /// </summary>
    bool UseCurrentDepth { get; set; }

    double Depth { get; set; }

    /// <summary>
    /// down the cable into zigzag 
    /// </summary>
    int SegmentCount { get; set; }

    /// <summary>
    /// Points along the cable, one per segment joint when modelled in SegmentCount segments.
    /// </summary>
    List<GeoPoint> CablePoints { get; set; }

    List<GeoPlotPoint> CableGeoPlotPoints { get; }

    bool IsInitialized { get; set; }

    /// <summary>
    /// Must run before MoveTo; IsInitialized shows whether it has.
    /// </summary>
    void InitPosition(GeoPoint startPoint);

    void InitPosition(GeoPoint startPoint, double bearing);

    GeoPoint MoveTo(GeoPoint newPoint, double depth);
    /// <summary>
    /// Overload with an explicit bearing for when the heading is known rather than taken from
    /// movement.
    /// </summary>
    GeoPoint MoveTo(GeoPoint newPoint, double bearing, double depth);


    /// <summary>
    /// Copies settings into the given instance and returns it.
    /// </summary>
    ILayback CopyTo(ILayback newLayBack);

    /// <summary>
    /// Copy the parameters from Lbcv
    /// </summary>
    /// <param name="vo"></param>
    /// <returns></returns>
    ILayback SetLayback(LaybackChangeVO vo);

    void InitLayback();

    /// <summary>
    /// Saves the current parameters to configuration.
    /// </summary>
    void WriteToConfig();
}
