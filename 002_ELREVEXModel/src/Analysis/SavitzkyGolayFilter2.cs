using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model.Analysis
{
    /// <summary>
    /// Implentation based on the Sarvitzky-Golay smoothing algorithm
    /// https://en.wikipedia.org/wiki/Savitzky%E2%80%93Golay_filter
    /// http://www.statistics4u.info/fundstat_eng/cc_savgol.html
    /// Deeply inspired from MATLAB x = sgolayfilt(y, order, window)
    /// https://de.mathworks.com/help/signal/ref/sgolayfilt.html?lang=en#FPMatrix_4
    /// </summary>
    public sealed class SavitzkyGolayFilter2
    {

        /// <summary>
        /// Half the window; for example, a window of 7 gives 3. An even window is rounded down to
        /// the odd size below it.
        /// </summary>
        private readonly int sidePoints;
        private Matrix<double> coefficients;

        /// <summary>
        /// Construct and initialize a Savitzky-Golay filter.
        /// </summary>
        /// <param name="window">The number of points to compute the least squares smoothing polynomial.
        /// This value has to be odd and &gt;= 3.</param>
        /// <param name="polynomialOrder">The order of polynomial used to find the coefficients.
        /// This value has to &gt;= 2.</param>
        public SavitzkyGolayFilter2(int window, int polynomialOrder)
        {
            sidePoints = window >> 1;
            Design(polynomialOrder);
        }

        /// <summary>
        /// Smooths one series in place, replacing each reading's value with the filtered value at
        /// the same index.
        /// </summary>
        public void Process(List<MagReadingVO> readingVos, int seriesId)
        {
            double[] sample = new double[readingVos.Count];

            for (var i = 0; i < sample.Length; i++)
            {
                sample[i] = readingVos[i].GetSeriesValue(seriesId).Value;
            }

            double[] result = Process(sample);
            for (var i = 0; i < result.Length; i++)
            {
                readingVos[i].GetSeriesValue(seriesId).Value = result[i];
            }
        }

        /// <summary>
        /// Filter a discrete set of sample points.
        /// </summary>
        /// <param name="samples">The sample points, with a “slightly varying, but nearly equally spaced”
        /// independent variable.</param>
        /// <returns></returns>
        public double[] Process(double[] samples)
        {
            int sampleCount = samples.Length;
            double[] result = new double[sampleCount];
            // Window size 2 * sidePoints + 1.
            var kernelSize = (sidePoints << 1) + 1;
            var coefficientsKernel = new double[kernelSize];
            // A series shorter than the window has no full window to fit, so it is left as it is.
            if (sampleCount < kernelSize)
                return (double[])samples.Clone();

            // Initial points: fill the first side points with fixed source elements:
            Array.Copy(samples, coefficientsKernel, kernelSize);
            for (var i = 0; i < sidePoints; i++)
            {
                // Each leading point uses its own column of the matrix with the first full window,
                // so it is fitted off-centre rather than padded.
                result[i] = coefficients.Column(i).DotProduct(Vector<double>.Build.DenseOfArray(coefficientsKernel));
            }

            // Inner points: fill with symmetrical elements:
            for (var i = sidePoints; i < sampleCount - sidePoints; i++)
            {
                // ConstrainedCopy either copies the whole range or nothing at all.
                Array.ConstrainedCopy(samples, i - sidePoints, coefficientsKernel, 0, kernelSize);
                // The centre column holds the symmetric smoothing weights.
                result[i] = coefficients.Column(sidePoints).DotProduct(Vector<double>.Build.DenseOfArray(coefficientsKernel));
            }

            // Final points: fill the last side points with fixed source elements:
            Array.ConstrainedCopy(samples, sampleCount - kernelSize, coefficientsKernel, 0, kernelSize);
            for (var i = 0; i < sidePoints; i++)
            {
                // Trailing points use the columns after the centre, applied to the last full
                // window.
                result[sampleCount - sidePoints + i] = coefficients.Column(sidePoints + 1 + i).DotProduct(Vector<double>.Build.Dense(coefficientsKernel));
            }
            return result;
        }

        /// <summary>
        /// Calculate the Savitzky-Golay convolution coefficients using a least squares
        /// fit of values to a polynomial of order <paramref name="polynomialOrder"/> in the range
        /// -<see cref="sidePoints"/> ... to <see cref="sidePoints"/> and return a square
        /// matrix (with a row size of <see cref="sidePoints"/> * 2 + 1) containing filter coefficients .
        /// </summary>
        /// <param name="polynomialOrder">
        /// Order of the polynomial.
        /// </param>
        private void Design(int polynomialOrder)
        {
            // Vandermonde matrix: row i + sidePoints holds i^0..i^order for offsets
            // -sidePoints..sidePoints.
            var A = new double[(sidePoints << 1) + 1, polynomialOrder + 1];
            for (var i = -sidePoints; i <= sidePoints; i++)
            {
                for (var j = 0; j <= polynomialOrder; j++)
                {
                    A[i + sidePoints, j] = Math.Pow(i, j);
                }
            }

            var x = Matrix<double>.Build.DenseOfArray(A);
            // X (XᵀX)⁻¹ Xᵀ is the projection (hat) matrix. Column k gives the weights for the
            // fitted value at window position k. The inverse needs polynomialOrder + 1 no greater
            // than the window size.
            coefficients = x.Multiply(x.TransposeThisAndMultiply(x).Inverse()).Multiply(x.Transpose());
        }
    }
}
