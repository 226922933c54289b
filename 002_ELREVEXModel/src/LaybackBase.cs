/*
 * Holds a chain of cable points behind a GPS fix and turns each fix into a laid-back sensor
 * position. MoveTo sets the depth and recomputes the segment length, then builds the chain on
 * first use. It next drags the chain behind the new fix using the subclass's CalcNewCablePoint and
 * offsets sideways from the final segment by Offset. CableLength, SegmentCount, Depth and
 * UseCurrentDepth together determine SegmentLength.
 */
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.VO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ELREVEX.Model
{
    public abstract class LaybackBase : INotifyPropertyChanged
    {
        protected GeoPoint LastGpsPoint;
        /// <summary>
        /// Last valid bearing, kept so that subclasses can fall back to it when a bearing comes out
        /// NaN.
        /// </summary>
        protected double LastBearing;
        private double _offset;
        private double _cableLength;
        private GeoPoint _laidbackPosition;

        public double Offset
        {
            get { return _offset; }
            set { SetField(ref _offset, value); }
        }

        /// <summary>
        /// Spacing between neighbouring cable points; the chain holds SegmentCount + 1 points.
        /// </summary>
        protected double SegmentLength = 1.0;
        private int _segmentCount = 10;

        protected LaybackBase(IGeoCalculator geoCalculator)
        {
            GeoCalculator = geoCalculator;
            IsInitialized = false;
            Depth = 0.0;
            CablePoints = new List<GeoPoint>();
            // Setting SegmentCount already computes SegmentLength, and at this point CableLength
            // is still 0, so SegmentLength stays 0 until a cable length is set.
            SegmentCount = int.Parse(Utils.SafeGetAppSetting(settingKey: "LaybackPrecision", "10"), Utils.AppSettingsCulture);
        }
        
        public bool UseCurrentDepth { get; set; }
        public IGeoCalculator GeoCalculator { get; set; }
        public double Depth { get; set; }
        public bool IsInitialized { get; set; }

        public int SegmentCount
        {
            get { return _segmentCount; }
            set
            {
                _segmentCount = value;
                SetSegmentLength();
            }
        }

        public double CableLength
        {
            get { return _cableLength; }
            set { SetField(ref _cableLength, value); }
        }

        public List<GeoPoint> CablePoints { get; set; }

        public List<GeoPlotPoint> CableGeoPlotPoints => ConvertToGeoPlotPoints(CablePoints);

        /// <summary>
        /// A NaN bearing is treated as 0. With SegmentCount 10 and SegmentLength 1, this gives 11
        /// points running up to 10 m astern along bearing + 180.
        /// </summary>
        public void InitPosition(GeoPoint startPoint, double bearing)
        {
            if (double.IsNaN(bearing))
            {
                bearing = 0;
            }

            CablePoints = new List<GeoPoint>();
            double revBearing = (bearing + 180).WrapAngle(false);
            CablePoints.Add(startPoint);
            for (int i = 1; i < (SegmentCount + 1); i++)
            {
                var cablePoint = CalcInitCablePointPosition(startPoint, revBearing, i);
                CablePoints.Add(cablePoint);
            }
            _laidbackPosition = CalculateOffsetPositionFromEndPoint();
            IsInitialized = true;
        }

        /// <summary>
        /// Points come in coincident pairs stepping west by SegmentLength: with SegmentCount 4, the
        /// easting offsets are 0, 0, -SL, -SL, -2SL.
        /// </summary>
        public void InitPosition(GeoPoint startPoint)
        {
            LastGpsPoint = startPoint;
            CablePoints = new List<GeoPoint>();
            for (int i = 0; i < (SegmentCount + 1); i++)
            {
                CablePoints.Add(startPoint);
                double easting = (startPoint.Easting) + (SegmentLength * -(i % 2));
                startPoint = new GeoPoint(startPoint.Zone, startPoint.IsNorth, easting, startPoint.Northing);
            }
            _laidbackPosition = CalculateOffsetPositionFromEndPoint();
            IsInitialized = true;
        }

        public GeoPoint LaidbackPosition => _laidbackPosition;

        /// <summary>
        /// Needs at least two cable points, so SegmentCount must be at least 1.
        /// </summary>
        private GeoPoint CalculateOffsetPositionFromEndPoint()
        {
            GeoPoint endpoint = CablePoints[CablePoints.Count - 1];
            GeoPoint penultimatePoint = CablePoints[CablePoints.Count - 2];
            return CalculateOffsetPosition(penultimatePoint, endpoint, out double bearing);
        }

        /// <summary>
        /// The result lies |Offset| from the end point, perpendicular to the last segment's
        /// bearing; for example, bearing 180 with Offset 2 gives heading 90, while Offset -2 gives
        /// heading 270.
        /// </summary>
        private GeoPoint CalculateOffsetPosition(GeoPoint penultimatePoint, GeoPoint endpoint, out double bearing)
        {
            bearing = GeoCalculator.Bearing(penultimatePoint, endpoint);
            if (bearing.IsNaN())
            {
                bearing = 0;
            }
            double newHeading = bearing - (90 * Offset.SafeSign());
            return GeoCalculator.PointAtADistanceAlongABearing(endpoint, newHeading, Math.Abs(Offset));
        }

        /// <summary>
        /// On first use the chain is laid out from this fix and then updated from the same fix. The
        /// end point is replaced by a clone before the offset is taken.
        /// </summary>
        public GeoPoint MoveTo(GeoPoint newGpsPoint, double bearing, double depth)
        {
            Depth = depth;

            SetSegmentLength();

            if (CablePoints.Count == 0)
            {
                InitPosition(newGpsPoint, bearing);
            }

            UpdateCablePosition(newGpsPoint);
            var adjustedEndPoint = AdjustEndPoint(CablePoints.Last());
            CablePoints[CablePoints.Count - 1] = adjustedEndPoint;

            LastGpsPoint = newGpsPoint;
            _laidbackPosition = CalculateOffsetPositionFromEndPoint();
            return _laidbackPosition;
        }

        private GeoPoint AdjustEndPoint(GeoPoint last)
        {
            return last.Clone();
        }

        /// <summary>
        /// Without a bearing, first use falls back to the west-stepped layout, and the end point is
        /// used as it is.
        /// </summary>
        public GeoPoint MoveTo(GeoPoint newGpsPoint, double depth)
        {
            Depth = depth;

            SetSegmentLength();

            if (CablePoints.Count == 0)
            {
                InitPosition(newGpsPoint);
            }

            UpdateCablePosition(newGpsPoint);
            _laidbackPosition = CalculateOffsetPositionFromEndPoint();
            return _laidbackPosition;
        }

        /// <summary>
        /// Each point is stamped with the current UTC time, and its latitude and longitude fill
        /// both coordinate pairs; a null list yields an empty one.
        /// </summary>
        private static List<GeoPlotPoint> ConvertToGeoPlotPoints(IEnumerable<GeoPoint> list)
        {
            return list == null ? new List<GeoPlotPoint>() : list.Select(gp => new GeoPlotPoint(DateTime.UtcNow, gp.Latitude, gp.Longitude, gp.Latitude, gp.Longitude)).ToList();
        }

        /// <summary>
        /// Appends new latitude/longitude copies to the target's existing CablePoints rather than
        /// replacing them; Offset, UseCurrentDepth and IsInitialized are not copied.
        /// </summary>
        public ILayback CopyTo(ILayback newLayBack)
        {
            newLayBack.SegmentCount = SegmentCount;
            newLayBack.Depth = Depth;
            newLayBack.CableLength = CableLength;
            foreach (var point in CablePoints)
            {
                GeoPoint gp = new GeoPoint(point.Latitude, point.Longitude);
                newLayBack.CablePoints.Add(gp);
            }
            return newLayBack;
        }

        /// <summary>
        /// With UseCurrentDepth the cable is treated as the hypotenuse, so CableLength 10 and Depth
        /// 6 give sqrt(100 - 36) = 8, or 0.8 per segment over 10 segments. A depth greater than the
        /// cable length is reset to 0 so that the square root stays real.
        /// </summary>
        protected void SetSegmentLength()
        {
            if (UseCurrentDepth)
            {
                if (CableLength < Math.Abs(Depth))
                {
                    Depth = 0.0;
                }
                var workingLength = Math.Sqrt((CableLength * CableLength) - (Depth * Depth));
                SegmentLength = workingLength / SegmentCount;
            }    
            else
            {
                SegmentLength = CableLength / SegmentCount;
            } 
        }

        private GeoPoint UpdateCablePosition(GeoPoint newPoint, double depth)
        {
            Depth = depth;
            SetSegmentLength();
            return UpdateCablePosition(newPoint);
        }

        /// <summary>
        /// The first point is pinned to the fix, and each later point is recomputed from the one
        /// just moved, so the head's motion passes down the chain in one pass.
        /// </summary>
        private GeoPoint UpdateCablePosition(GeoPoint newPoint)
        {
            CablePoints[0] = newPoint;

            for (int i = 1; i < CablePoints.Count; i++)
            {
                CablePoints[i] = CalcNewCablePoint(CablePoints[i - 1], CablePoints[i]);
            }
            return CablePoints.Last();
        }

        protected abstract GeoPoint CalcInitCablePointPosition(GeoPoint startPoint, double reverseBearing, int i);
        protected abstract GeoPoint CalcNewCablePoint(GeoPoint thePoint, GeoPoint thePreviousPoint);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A CableLength change recomputes SegmentLength after listeners have been notified.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            if (string.Equals(propertyName, nameof(CableLength)))
                SetSegmentLength();
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values return false without raising any event.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public void WriteToConfig()
        {
            // Written with InvariantCulture to match how InitLayback parses these settings.
            Utils.SaveAppSetting(key: "Mag.CableLength", CableLength.ToString(CultureInfo.InvariantCulture));
            Utils.SaveAppSetting(key: "Mag.LaybackOffset", Offset.ToString(CultureInfo.InvariantCulture));
        }
    }
}
