using MathNet.Numerics;
using System.Collections.Generic;

namespace ELREVEX.Infrastructure.Comparers
{
    /// <summary>
    /// Treats doubles as equal when they agree after rounding to DecimalPlacesToCompare places.
    /// With 1 place, 1.24 and 1.21 both round to 1.2 and are equal.
    /// </summary>
    public class DecimalPlaceComparer : IEqualityComparer<double>
    {
        public int DecimalPlacesToCompare = 1;

        public DecimalPlaceComparer(int decimalPlacesToCompare)
        {
            this.DecimalPlacesToCompare = decimalPlacesToCompare;
        }

        public bool Equals(double x, double y)
        {
            // Round to N decimal places each number before comparing
            x = Precision.Round(x, DecimalPlacesToCompare);
            y = Precision.Round(y, DecimalPlacesToCompare);

            // Compare with 0, not foolproof given floating point numbers.
            return Math.Abs(x - y) < 0.000000001;
        }

        public int GetHashCode(double obj)
        {
            // The hash is taken from the rounded value, so values that are equal here also hash
            // the same.
            return Precision.Round(obj, DecimalPlacesToCompare).GetHashCode();
        }
    }
}
