/*
 * Concrete layback that models the towed cable as a chain of segment-length steps using the
 * geodetic calculator. At initialisation the points are laid out behind the start along the
 * reverse bearing. On each move, every point is placed one segment from the point ahead of it,
 * toward its own previous position, so the chain trails the head. Cable length and sideways offset
 * come from app settings through InitLayback, or from change records through SetLayback.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.VO;
using System;
using System.Globalization;

namespace ELREVEX.Model
{
    public class Layback : LaybackBase, ILayback
    {
        public Layback(IGeoCalculator geoCalculator) : base(geoCalculator)
        {
        }

        public void InitLayback()
        {
            // Settings are parsed with InvariantCulture, as WriteToConfig writes them, so a
            // comma-decimal culture reads them the same.
            double cableLength = double.Parse(Utils.SafeGetAppSetting(settingKey: "Mag.CableLength", "10.0"), CultureInfo.InvariantCulture);
            double offset = double.Parse(Utils.SafeGetAppSetting(settingKey: "Mag.LaybackOffset", "0.0"), CultureInfo.InvariantCulture);
            SetLayback(new LaybackChangeVO(Utils.SQLMinDate, cableLength, offset));
        }

        public ILayback SetLayback(LaybackChangeVO vo)
        {
            if (vo == null)
            {
                return this;
            }

            // Values that are practically unchanged return early with no property events;
            // otherwise assigning CableLength also recomputes SegmentLength through
            // OnPropertyChanged. The method returns this, so calls can be chained.
            if (CableLength.VirtuallyEquals(vo.Distance) && Offset.VirtuallyEquals(vo.Offset))
            {
                return this;
            }

            CableLength = vo.Distance;
            Offset = vo.Offset;
            return this;
        }

        protected override GeoPoint CalcInitCablePointPosition(GeoPoint startPoint, double reverseBearing, int i)
        {
            // Point i lies i segment lengths back along the reverse bearing; for example, with
            // SegmentLength 1.5, point 4 is 6 m behind the start.
            return GeoCalculator.PointAtADistanceAlongABearing(startPoint, reverseBearing,
                SegmentLength * i);
        }

        /// <summary>
        /// thePoint is the already-moved point ahead and thePreviousPoint is this point's old
        /// position. When the two coincide within 1e-12 no bearing can be formed, and thePoint is
        /// returned. A NaN bearing falls back to LastBearing, which is shared across all segments
        /// and calls, and a null result from the calculator also yields thePoint.
        /// </summary>
        protected override GeoPoint CalcNewCablePoint(GeoPoint thePoint, GeoPoint thePreviousPoint)
        {
            double latDelta = Math.Abs(thePoint.Latitude - thePreviousPoint.Latitude);
            double lonDelta = Math.Abs(thePoint.Longitude - thePreviousPoint.Longitude);
            // only calulate the bearing when the point actually moves, gets rid of some 0 bearing spikes
            if (latDelta < 0.000000000001 && lonDelta < 0.000000000001)
            {
                return thePoint;
            }
            double bearingfrom = GeoCalculator.Bearing(thePoint, thePreviousPoint);
            bearingfrom = double.IsNaN(bearingfrom) ? LastBearing : bearingfrom;
            LastBearing = bearingfrom;

            return GeoCalculator.PointAtADistanceAlongABearing(SegmentLength, bearingfrom, thePoint.Latitude, thePoint.Longitude) ?? thePoint;
        }
    }
}
