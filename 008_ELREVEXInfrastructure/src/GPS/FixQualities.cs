/*
 * Names the integer fix-quality codes as constants, so callers compare against a name rather than
 * a bare number.
 */
namespace ELREVEX.Infrastructure.GPS
{
    public class FixQualities
    {
        /// <summary>
        /// Zero is named Invalid, and the codes run without gaps up to nine.
        /// </summary>
        public const int Invalid  = 0;
        public const int GPSFix   = 1;
        public const int DGPSFix  = 2;
        public const int PPSFix   = 3;
        public const int RealTimeKinematic = 4;
        public const int FloatRTK = 5;
        public const int Estimated = 6;
        public const int Manual    = 7;
        public const int Simulated = 8;
        public const int SBAS      = 9;
    }
}
