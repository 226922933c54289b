using System;
using System.Numerics;

/// <summary>
/// Ring buffer of the last window samples. Each output is the least-squares polynomial value at the
/// window's centre, so it lags input by half samples. For example, window 11 gives output for the
/// sample pushed 5 steps earlier.
/// </summary>
public class StreamingSavGol
{
    private readonly int window, half;
    private readonly double[] coeffs;
    private readonly double[] buffer;
    private readonly Vector<double>[] coeffVecs;
    private readonly int vecSize = Vector<double>.Count;
    private int index;            // next write position
    private bool filled;          // true after first full window

    /// <summary>
    /// Initialize a streaming Savitzky-Golay filter.
    /// </summary>
    /// <param name="order">
    /// The polynomial order for the filter.
    /// </param>
    /// <param name="windowSize">
    /// The size of the moving window; must be a positive odd number.
    /// </param>
    /// <remarks>
    /// The polynomial order must be lower than the window size.
    /// </remarks>
    /// <example>
    /// This example shows standard initialization with an 11 step window size.
    /// <code>var sg = new StreamingSavGol(order: 3, windowSize: 11);</code>
    /// </example>
    /// <exception cref="ArgumentException">
    /// Thrown when:
    /// - If the <paramref name="windowSize"/> is not an odd number.
    /// </exception>
    public StreamingSavGol(int order, int windowSize)
    {
        if (windowSize % 2 == 0)
            throw new ArgumentException("Window size must be odd.");

        window = windowSize;
        half = window / 2;
        coeffs = Design(order, windowSize);
        buffer = new double[window];
        coeffVecs = new Vector<double>[window];
        for (int i = 0; i < window; i++)
        {
            // Push reads coeffVecs only at multiples of vecSize where a full vector fits. The
            // broadcast entries are never used. For window 11 with vecSize 4, entries 0 and 4
            // cover coefficients 0..7, and 8..10 go through the scalar loop.
            coeffVecs[i] = i <= window - vecSize
                ? new Vector<double>(coeffs, i)
                : new Vector<double>(coeffs[i]);
        }
    }

    /// <summary>
    /// Push a new sample to a streaming Savitzky-Golay filter and return the filtered value
    /// of the window.
    /// </summary>
    /// <param name="sample">
    /// The new input sample to push into the filter.
    /// </param>
    /// <returns>
    /// The filtered value of the window. During initial filling (before the buffer
    /// contains a full window), this returns the raw sample itself instead of a filtered value.
    /// </returns>
    public double Push(double sample)
    {
        buffer[index] = sample;
        index = (index + 1) % window;          // advance ring pointer
        // filled turns true when index first wraps to 0, after exactly window pushes, and never
        // turns back.
        if (!filled && index == 0) filled = true; // first full lap

        // The first window-1 samples come back unchanged.
        if (!filled) return sample;            // startup: pass-through

        double result = 0.0;
        // head = oldest sample
        var head = index;
        var i = 0;
        for (; i <= window - vecSize; i += vecSize)
        {
            // The ring is not contiguous from head, so samples are gathered with wrap-around into
            // a temporary array.
            var temp = new double[vecSize];
            for (int j = 0; j < vecSize; j++)
            {
                int bufIdx = (head + i + j) % window;
                temp[j] = buffer[bufIdx];
            }

            var dataVec = new Vector<double>(temp);
            var coeffVec = coeffVecs[i];
            result += Vector.Dot(dataVec, coeffVec);
        }

        // Handle remaining scalars
        for (; i < window; i++)
        {
            int bufIdx = (head + i) % window;
            result += buffer[bufIdx] * coeffs[i];
        }

        return result;                                 // circular convolution
    }

    /// <summary>
    /// Design a Savitzky-Golay filter.
    /// </summary>
    /// <param name="polynomialOrder">
    /// The polynomial order.
    /// </param>
    /// <param name="windowSize">
    /// The window size; must be a positive odd number.
    /// </param>
    /// <returns>
    /// The Savitzky-Golay filter coefficients.
    /// </returns>
    /// <remarks>
    /// The polynomial order must be lower than the window size.
    /// </remarks>
    public static double[] Design(int polynomialOrder, int windowSize)
    {
        int half = windowSize >> 1; // half of window size
        // Rows run over offsets -half..half and columns over powers 0..order. AᵀA is only
        // invertible when order is below the window size.
        var A = new double[2 * half + 1, polynomialOrder + 1]; // Vandermonde-like matrix

        // fill A: A[j,k] = (−half + j)^k
        for (int j = -half; j <= half; j++)
            for (int k = 0; k <= polynomialOrder; k++)
                A[j + half, k] = Math.Pow(j, k);

        MathNet.Numerics.LinearAlgebra.Matrix<double> m =
            MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.DenseOfArray(A);

        // Pseudo inverse using normal equations: (AᵀA)⁻¹ Aᵀ
        m = m.TransposeThisAndMultiply(m).Inverse().Multiply(m.Transpose());

        // Filter coefficients (the first row corresponds to degree-0 term)
        var coeffs = new double[windowSize];
        // This relies on windowSize being odd, so that 2*half+1, the column count of m, equals
        // windowSize.
        for (int i = 0; i < windowSize; i++)
            coeffs[i] = m[0, i];      // only the first row is required
        
        return coeffs;
    }
}
