/*
 * Serializable settings for heading bias and base-station correction; tolerance starts at 30 and
 * line heading bias at 1.
 */
using System;

namespace ELREVEX.Infrastructure.Commands
{
    [Serializable]
    public class HeadingBiasOptions : IHeadingBiasOptions
    {
        public bool IsHeadingBiasWanted { get; set; }
        public bool IsBaseStationCorrectionWanted { get; set; }
        public bool IsBaseStationCorrectionApplied { get; set; }

        /// <summary>
        /// True only when correction is both wanted and applied; either flag false yields false.
        /// </summary>
        public bool ApplyBaseStationCorrection => IsBaseStationCorrectionWanted && IsBaseStationCorrectionApplied;

        public double HeadingTolerance { get; set; } = 30;
        public double LineHeadingBias { get; set; } = 1;
        public double LineBearing { get; set; }
        public double TieHeadingBias { get; set; }
    }
}
