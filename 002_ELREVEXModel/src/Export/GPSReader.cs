/*
 * Walks forward through GPS fixes from a data reader opened in the constructor and gives positions
 * for reading times between consecutive fixes. The Current properties hold the fix at or after the
 * time reached and the Last properties the one before it. GotoPosition advances through
 * SkipGPSReadingsTillTime when a time falls outside that pair. It then sets Position and
 * FishPosition, either from the current row or by interpolating between the two fixes with the geo
 * calculator. Rows cannot be reread, so an earlier time never moves back to older fixes, and Close
 * releases the reader.
 */
using System;
using Microsoft.Data.SqlClient;
using ELREVEX.DataAccess;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;
using static ELREVEX.Infrastructure.Utils;

#nullable disable annotations

namespace ELREVEX.Model.Export
{
    public class GPSReader
    {
        protected ExportDataAccess ExportDataAccess;
        protected IGeoCalculator GeoCalculator { get; set; }
       
        private SqlDataReader _gpsReadingsDR;

        /// <summary>
        /// Holds the last computed heading; it starts at 0 and is kept whenever a new bearing
        /// cannot be taken.
        /// </summary>
        private double fishHeading;

        public GPSReader(IGeoCalculator geoCalculator, bool getSecondaryGPS = false)
        {
            GeoCalculator = geoCalculator;
            ExportDataAccess = new ExportDataAccess();
            // The GPS query is opened at construction; getSecondaryGPS selects which readings
            // ExportDataAccess fetches.
            _gpsReadingsDR = ExportDataAccess.FetchGPSReadings(getSecondaryGPS);
        }

        public DateTime LastGPSTime { get; set; }
        public DateTime CurrentGPSTime { get; set; }
        public GeoPoint FishPosition { get; set; }
        public GeoPoint LastFishPosition { get; set; }
        public GeoPoint CurrentFishPosition { get; set; }

        public GeoPoint Position { get; set; }
        public GeoPoint CurrentPosition { get; set; }
        public GeoPoint LastPosition { get; set; }
        /// <summary>
        /// Computed on each read from the last and current fish fixes, not from the interpolated
        /// FishPosition. A pair closer than 1e-8 in Distance's units, or a NaN bearing, leaves the
        /// previous heading.
        /// </summary>
        public double FishHeading {
            get
            {
                if (LastFishPosition != null && CurrentFishPosition != null &&
                    LastFishPosition.IsValid() && CurrentFishPosition.IsValid())
                {
                    if (LastFishPosition.Distance(CurrentFishPosition) > 0.00000001)
                    {
                        var newHeading = GeoCalculator.Bearing(LastFishPosition, CurrentFishPosition);
                        if (!newHeading.IsNaN())
                            fishHeading = newHeading;
                    }
                }

                return fishHeading;
            }
        }

        public bool SkipGPSReadingsTillTime(DateTime readingTime)
        {
            // Advances until the current fix is at or after the reading time; the last and current
            // positions move with the fix times. A gap of more than 10 seconds between fixes stops
            // early and returns false, leaving Position and FishPosition unchanged.
            while (DateTime.Compare(CurrentGPSTime, readingTime) < 0)
            {
                LastGPSTime = CurrentGPSTime;
                LastPosition = CurrentPosition;
                LastFishPosition = CurrentFishPosition;
                if (_gpsReadingsDR.Read())
                {
                    // Reads the time by ordinal 0, so the GPS query must return the time as its
                    // first column.
                    CurrentGPSTime = Utils.ConvertToUtc(_gpsReadingsDR[0]);
                    CurrentPosition = GetPosition();
                    CurrentFishPosition = GetFishPosition();
                    if (CurrentGPSTime.Subtract(LastGPSTime) > TimeSpan.FromSeconds(10))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
                
            // True when the fix reached lies no more than 10 seconds after the reading; a reading
            // at 0 s with the next fix at 12 s returns false.
            return (CurrentGPSTime.Subtract(readingTime)) <= TimeSpan.FromSeconds(10);
        }

        public bool InitPositionFromGPSReading()
        {
            // Only the first call reads a fix, and later calls leave the state untouched and
            // return true. Last and current start equal, so interpolation has nothing to blend
            // until another fix is read.
            if (CurrentGPSTime == DateTime.MinValue)
            {
                if (_gpsReadingsDR != null && _gpsReadingsDR.Read())
                {
                    CurrentGPSTime = GetGPSReadingTime();
                    CurrentPosition = GetPosition();
                    LastPosition = CurrentPosition;
                    Position = CurrentPosition;
                    CurrentFishPosition = GetFishPosition();
                    LastFishPosition = CurrentFishPosition;
                    FishPosition = CurrentFishPosition;
                }
                else
                    return false;
            }

            if (LastGPSTime == DateTime.MinValue)
                LastGPSTime = CurrentGPSTime;

            return true;
        }

        private DateTime GetGPSReadingTime()
        {
            return Utils.ConvertToUtc(_gpsReadingsDR["ReadingTime"]);
        }

        private GeoPoint GetPosition()
        {
            return new GeoPoint(Convert.ToDouble(_gpsReadingsDR["Latitude"]), Convert.ToDouble(_gpsReadingsDR["Longitude"]));
        }

        private GeoPoint GetFishPosition()
        {
            return new GeoPoint(
                Convert.ToDouble(_gpsReadingsDR["FishLatitude"]),
                Convert.ToDouble(_gpsReadingsDR["FishLongitude"]));
        }

        /// <summary>
        /// Named position columns come from the interpolated Position or FishPosition, with zones
        /// as strings. Any other name reads the raw value from the current GPS row, which is the
        /// fix at or after the reading and is not interpolated. An unknown name makes the data
        /// reader throw.
        /// </summary>
        public object GetColumn(string columnName)
        {
            object o = null;
            if (columnName == "Easting")
                o = Position.Easting;
            else if (columnName == "Northing")
                o = Position.Northing;
            else if (columnName == "Zone")
                o = Position.ZoneString;
            else if (columnName == "FishEasting")
                o = FishPosition.Easting;
            else if (columnName == "FishNorthing")
                o = FishPosition.Northing;
            else if (columnName == "FishZone")
                o = FishPosition.ZoneString;
            else if (columnName == "FishLatitude")
                o = FishPosition.Latitude;
            else if (columnName == "FishLongitude")
                o = FishPosition.Longitude;
            else if (columnName == "Latitude")
                o = Position.Latitude;
            else if (columnName == "Longitude")
                o = Position.Longitude;
            else 
            {
                o = _gpsReadingsDR[columnName];
            }

            return o;
        }

        public void Close()
        {
            if (_gpsReadingsDR != null)
                SQLUtils.CloseReader(_gpsReadingsDR);
        }

        public bool GotoPosition(DateTime time)
        {
            // A time inside the loaded fix pair needs no read; otherwise the reader advances. On
            // failure Position and FishPosition keep their previous values.
            if (!time.IsBetween(LastGPSTime, CurrentGPSTime))
            {
                if (!SkipGPSReadingsTillTime(time))
                {
                    return false;
                }
            }

            // A reading exactly at the fix time takes the current row's positions directly, with
            // no interpolation.
            if (DateTime.Compare(time, CurrentGPSTime) == 0)
            {
                Position = GetPosition();
                FishPosition = GetFishPosition();
            }
            else
            {
                double partOfWay = time.PartOfInterval(LastGPSTime, CurrentGPSTime);
                Position = SetInterpolatedPosition(partOfWay, LastPosition, CurrentPosition);
                FishPosition = SetInterpolatedPosition(partOfWay, LastFishPosition, CurrentFishPosition);
            }

            // Same 10-second rule as SkipGPSReadingsTillTime: true only when the current fix is at
            // most 10 seconds after the time.
            return (CurrentGPSTime.Subtract(time) <= TimeSpan.FromSeconds(10));
        }

        private GeoPoint SetInterpolatedPosition(double partOfWay, GeoPoint last, GeoPoint current)
        {
            // Identical endpoints need no geodesic calculation, and a null result from the
            // calculator also falls back to the current fix.
            if (last.Latitude.VirtuallyEquals(current.Latitude) && last.Longitude.VirtuallyEquals(current.Longitude))
                return current;
            
            GeoPoint newPosition = GeoCalculator.IntermediatePoint(partOfWay, last, current);
            if (newPosition == null) return current;
            return newPosition;
        }

        /// <summary>
        /// Unlike GotoPosition, these methods neither move the reader nor set Position; they
        /// interpolate within the fix pair already loaded.
        /// </summary>
        public GeoPoint InterpolatedPosition(DateTime magReadingTime)
        {
            return InterpolatedPosition(magReadingTime, LastPosition, CurrentPosition);
        }

        public GeoPoint InterpolatedFishPosition(DateTime magReadingTime)
        {
            return InterpolatedPosition(magReadingTime, LastFishPosition, CurrentFishPosition);
        }

        private GeoPoint InterpolatedPosition(DateTime magReadingTime, GeoPoint lastPosition,
            GeoPoint position)
        {
            TimeSpan intervalFromLastGPSReadingToMag = magReadingTime - LastGPSTime;
            TimeSpan intervalGpsBetweenConsecutiveReadings = CurrentGPSTime - LastGPSTime;

            // A fix interval of 1 ms or less returns the end point, which avoids dividing by a zero
            // interval; a reading within 1 ms of the last fix returns that fix's position.
            if (intervalGpsBetweenConsecutiveReadings.TotalMilliseconds <= 1)
                return position;
            if (intervalFromLastGPSReadingToMag.TotalMilliseconds <= 1)
                return lastPosition;
            // Fraction of the fix interval elapsed. Fixes at 0 s and 4 s with a reading at 1 s
            // give 1000 / 4000 = 0.25. A reading after the current fix gives more than 1 and is
            // passed to the calculator unchanged.
            double segmentOfInterval = intervalFromLastGPSReadingToMag.TotalMilliseconds /
                                       intervalGpsBetweenConsecutiveReadings.TotalMilliseconds;
            return GeoCalculator.IntermediatePoint(segmentOfInterval, lastPosition, position);
        }
    }
}
