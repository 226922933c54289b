/*
 * Sign helper for doubles that returns 0 for NaN rather than letting Math.Sign throw.
 */
using System;

namespace ELREVEX.Infrastructure.ExtensionMethods
{
    public static class MathEx
    {
        public static int SafeSign(this double d)
        {
            if (d.IsNaN())
                return 0;

            return Math.Sign(d);
        }
    }
}
