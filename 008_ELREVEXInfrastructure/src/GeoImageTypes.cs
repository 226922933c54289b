/*
 * Defines the shared GeoImageType values and two arrays of them for lookup and iteration.
 */
namespace ELREVEX.Infrastructure {
    public class GeoImageTypes {
        public static GeoImageType Unknown = new GeoImageType(-1, "Unknown", false, "");
        public static GeoImageType Background = new GeoImageType(0, "Background", false, "");
        public static GeoImageType Field = new GeoImageType(1, "Field", true, "nT");
        public static GeoImageType Gradient = new GeoImageType(2, "Gradient", true, "nT/m");
        /// <summary>
        /// The analytic signal has the same values as the gradient for reasons.
        /// </summary>
        public static GeoImageType AnalyticSignal = Gradient;
        public static GeoImageType PartialGradient = new GeoImageType(3, "PartialGradient", true, "nT/m");
        public static GeoImageType CustomSeries = new GeoImageType(4, "CustomSeries", true, "");

        /// <summary>
        /// Static initializers run in textual order, so both arrays see the values above. Because
        /// these are structs, the arrays hold copies, and reassigning a field later does not change
        /// them. Unknown is in neither array, and Background is only in All.
        /// </summary>
        public static GeoImageType[] WithData = { Field, Gradient, PartialGradient, CustomSeries };
        public static GeoImageType[] All = { Background, Field, Gradient, PartialGradient, CustomSeries };
    }
}
