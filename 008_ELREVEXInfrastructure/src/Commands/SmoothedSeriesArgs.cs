using System;

namespace ELREVEX.Infrastructure.Commands
{
    /// <summary>
    /// Contains arguments to be sent with the Smooth Command
    /// The properties are based on the various smoothing options at https://github.com/fonderie-digitale/MathNet.Filtering
    /// </summary>
    public class SmoothedSeriesArgs
    {
        /// <summary>
        /// The Series Vector that is to be smoothed
        /// </summary>
        public object OriginalSeries { get; set; }

        /// <summary>
        /// The resulting smoothed Series Vector
        /// </summary>
        public object Series { get; set; }

        /// <summary>
        /// Name of the Series
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Length of the smoothing filter window. An accepted rule of thumb is to have the width equal 10 * the length of one Line.
        /// </summary>
        public int Window { get; set; } = 11;

        /// <summary>
        /// Order of the Savitzky-Golay smoothing, which is typically 2 or 4.
        /// </summary>
        public int Order { get; set; } = 2;

        /// <summary>
        /// Length of the median filter window. Values of 3 or 5 are suggested.
        /// </summary>
        public int DespikeWindow { get; set; } = 3;

        /// <summary>
        /// The sample absolute residual to the median average must exceed this threshold in order to be despiked.
        /// </summary>
        public double DespikeThreshold { get; set; } = 50;

        /// <summary>
        /// Include a despiking pre-filter pass
        /// </summary>
        public bool WantDespike { get; set; } = true;

        /// <summary>
        /// Type of smoothing you wish to employ
        /// </summary>
        public string SmoothingMethod { get; set; } = "SavitzkyGolay";

        /// <summary>
        /// When data points are despiked they can be interpolated using a linear method or simply left as zero values.
        /// </summary>
        public bool WantSpikeSamplesInterpolated { get; set; }
    }
}
