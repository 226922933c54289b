/*
 * Reads 70-character observatory rows that report X, Y and Z components, taken from
 * eight-character fields at 32, 42 and 52. X and Y are held in fields until Z is set, and then the
 * total field becomes the vector magnitude of the three.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ELREVEX.Parsing.Base;

namespace ELREVEX.Parsing.BaseStation
{
    public class IntermagnetObservatoryParserXyz : BaseStationFixedLengthParser
    {
        private double _x;
        private double _y;
        private double _z;

        public IntermagnetObservatoryParserXyz()
        {
            TotalLineLength = 70;
            Name = "Intermagnet Observatory XYZ Parser";
        }

        public override bool CanParse(string line)
        {
            line = line.TrimStart();
            // Any single non-space character after XYZ is accepted, for example F.
            Regex r = new Regex(@"Reported\s+XYZ\S");
            if (r.IsMatch(line))
                return true;
            return false;
        }

        protected override List<IColumnDefinition> GetColumnDefinitions()
        {
            return
            [
                new DateTimeFixedLengthColumnDefinition("Date", 0, 10, SetDate),
                new TimeSpanFixedLengthColumnDefinition("Time", 11, 12, SetTime),
                new DoubleFixedLengthColumnDefinition("X Value", 32, 8, SetX),
                new DoubleFixedLengthColumnDefinition("Y Value", 42, 8, SetY),
                new DoubleFixedLengthColumnDefinition("Z Value", 52, 8, SetZ)
            ];
        }
        protected bool SetX(double x)
        {
            _x = x;
            return true;
        }
        protected bool SetY(double y)
        {
            _y = y;
            return true;
        }
        /// <summary>
        /// Setting Z triggers the magnitude, so this relies on X and Y having been set earlier for
        /// the same row, and the column list orders them that way.
        /// </summary>
        protected bool SetZ(double z)
        {
            _z = z;
            CalculateMagField();
            return true;
        }
        protected void CalculateMagField()
        {
            // For X=3, Y=4 and Z=12, the field is sqrt(9+16+144)=13.
            double magField = Math.Sqrt((_x * _x) + (_y * _y) + (_z * _z));
            SetMagField(magField);
        }
    }
}
