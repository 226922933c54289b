/*
 * Clamps and range-tests integers against two bounds given in either order.
 */
namespace ELREVEX.Infrastructure.ExtensionMethods
{
    public static class IntExtensions
    {

        #region Integers

        public static Int32 ConstrainTo(this Int32 x, Int32 a, Int32 b)
        {
            // Reversed bounds are handled, so ConstrainTo(5, 3, 1) gives Min(Max(1, 5), 3) = 3.
            if (a >= b)
            {
                return Math.Min(Math.Max(b, x), a);
            }
            return Math.Min(Math.Max(a, x), b);
        }

        public static Boolean IsBetween(this Int32 x, Int32 a, Int32 b)
        {
            // Both ends are inclusive in either order, so IsBetween(2, 3, 1) is true.
            return (a <= x && x <= b) || (b <= x && !(x > a));
        }

        #endregion
    }
}
