/*
 * Grids scattered x, y, z text points onto a square matrix of cells with an odd size, and derives
 * horizontal gradients and the analytic-signal magnitude from it. Gradients come either from
 * finite differences or from the 2-D FFT, where the spectrum is shifted, multiplied by wavenumber
 * factors, unshifted and inverted. Load reads the points, records the bounding box and grid size
 * in shared fields, and averages the points in each cell. The other loaders and savers reuse MinX,
 * MinY, the block increments and the grid size to map between coordinates and cells, so Load (or
 * setting those fields) has to come first. Long loops check Canceller, and Trace sends messages to
 * NotificationEvent and the trace file only while IsTraceOn is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.IntegralTransforms;
using System.IO;
using MathNet.Numerics.LinearAlgebra;
using System.Numerics;
using MathNet.Numerics.LinearAlgebra.Single;
using System.Windows;
using ELREVEX.Infrastructure.ExtensionMethods;
using System.Threading;

namespace ELREVEX.Infrastructure.Geodesy
{
    public class AnalyticSignalCalculator
    {
        /// <summary>
        /// Bounding box of the points read by the last Load. Together with MinX and MinY it puts
        /// cell (0,0) at (MinX, MinY) for every later coordinate-to-cell and cell-to-coordinate
        /// conversion.
        /// </summary>
        public double MaxX, MaxY;
        /// <summary>
        /// Optional. While it is null, ThrowIfCancelled never throws; once cancellation is
        /// requested, the next check in a loop or transform step throws OperationCanceledException.
        /// </summary>
        public CancellationTokenSource Canceller { get; set; }
        /// <summary>
        /// Holds the trace file. The delete steps join it to TraceFileName by plain concatenation,
        /// so it is expected to end with a separator, as the default does.
        /// </summary>
        public string WorkingDirectory { get; set; } = "C:\\Users\\jdoe\\Documents\\Contoso Survey\\BOB\\temp\\";
        /// <summary>
        /// File read by the parameterless calculations CalculateAnalyticSignal and
        /// CalculateAnalyticSignal2.
        /// </summary>
        public string InputFilePath = "BOB_temp_as.xyz";
        public string TraceFileName = "TraceNotify.csv";
        public char Delimiter { get; set; } = '\t';
        public double MinX = Double.MaxValue;
        public double MinY = Double.MaxValue;

        public event Action<string> NotificationEvent;
        public event Action<Matrix<Complex>> ImageEvent;
        /// <summary>
        /// Number put in front of each trace heading so successive intermediate results are
        /// numbered; each calculation resets it to 0.
        /// </summary>
        protected int ImageNo;
        /// <summary>
        /// Grid size. Load sets it to an odd value equal to InputRows, and CalculateGradientXyFd
        /// copies it from its input matrix.
        /// </summary>
        public int InputColumns { get; set; }
        public int InputRows { get; set; }
        /// <summary>
        /// Cell size in the units of the input coordinates. It divides the extents and offsets
        /// throughout, so it must be positive and set before Load.
        /// </summary>
        public double BlockIncY { get; set; }
        public double BlockIncX { get; set; }
        /// <summary>
        /// Needed by SaveMatrixAsLatLonXyz; there the cast of a null value to int throws
        /// InvalidOperationException.
        /// </summary>
        public int? UtmZone { get; set; }
        public bool IsTraceOn { get; set; }

        /// <summary>
        /// Returns null when the file yields no points or the grid would hold fewer than 16 cells.
        /// Otherwise it returns a complex matrix whose real parts are the mean z of each cell and
        /// whose empty cells are 0.
        /// </summary>
        public Matrix<Complex> Load(string filePath)
        {
            // MaxX, MinX, MaxY and MinY are passed by ref and only ever widened, so they are
            // reset here before each load.
            MaxX = MaxY = Double.MinValue;
            MinX = MinY = Double.MaxValue;
            List<XYZ> allData = LoadXyz(filePath, ref MaxX, ref MinX, ref MaxY, ref MinY, Delimiter);

            Trace($"{allData.Count} points read. BlockInc: {BlockIncX}X{BlockIncY}");
            if (allData.Count == 0)
            {
                return null;
            }

            // Math.Abs keeps the extents non-negative, so the cell counts below are never
            // negative.
            double width = Math.Abs(MaxX - MinX);
            double height = Math.Abs(MaxY - MinY);
            // Example: a width of 100 with BlockIncX 10 gives 10 columns, and a height of 75 with
            // BlockIncY 10 gives ceil(7.5) = 8 rows, before the adjustments below.
            InputColumns = (int)Math.Ceiling(width / BlockIncX);
            InputRows = (int)Math.Ceiling(height / BlockIncY);
            // An even count is lowered by one so the size is odd; the 10 columns and 8 rows from
            // the example become 9 and 7.
            if (Euclid.IsEven(InputColumns))
            {
                InputColumns--;
            }
            if (Euclid.IsEven(InputRows))
            {
                InputRows--;
            }
            // Both dimensions take the smaller value, 7 by 7 in the example, so the grid is
            // square. GetComponentMatrices builds its wavenumber grids from RowCount alone, and
            // the odd size leaves one zero-frequency index at (n-1)/2.
            InputRows = Math.Min(InputRows, InputColumns);
            InputColumns = Math.Min(InputRows, InputColumns);
            Trace($"Width = {width} = {MaxX - MinX}");
            Trace($"Height = {height} = {MaxY - MinY}");

            Trace($" {InputColumns} X {InputRows} matrix with {InputColumns * InputRows} cells");
            // Because the grid is odd and square, 3 by 3 = 9 is rejected and 5 by 5 = 25 is the
            // smallest grid accepted.
            if (InputColumns * InputRows < 16)
            {
                Trace($"Not enough blocks.");
                return null;
            }
            Matrix<Complex> B = Matrix<Complex>.Build.Dense(InputRows, InputColumns, (0));
            int overlaps = 0, skipped = 0;
            double maxLoaded = Double.MinValue, minLoaded = Double.MaxValue;
            foreach (XYZ xyz in allData)
            {
                // Floor binning puts a point at MinX in column 0; x = MinX + 25 with BlockIncX 10
                // falls in column 2. Points on the far edge, or beyond the trimmed square, land
                // past the last index and are counted as skipped.
                int row = (int)Math.Floor((xyz.y - MinY) / BlockIncY);
                int col = (int)Math.Floor((xyz.x - MinX) / BlockIncX);
                if ((row > InputRows - 1) || (col > InputColumns - 1))
                {
                    skipped++;
                    continue;
                }
                // Counts a point that lands in a cell already holding one; the new point is still
                // accumulated, not dropped.
                if (B[row, col] != 0)
                {
                    overlaps++;
                }
                // The imaginary part counts the points and the real part sums their z. Two points
                // with z 3 and 5 leave 8 + 2i.
                B[row, col] = B[row, col] + Complex.ImaginaryOne;
                B[row, col] = B[row, col] +xyz.z;
                maxLoaded = Math.Max(xyz.z, maxLoaded);
                minLoaded = Math.Min(xyz.z, minLoaded);

                ThrowIfCancelled();
            }
            // Turns the per-cell sums into means before the matrix is returned.
            BlockMean(B, maxLoaded, minLoaded);
            Trace("Loaded data: ");
            if (overlaps > 0)
            {
                Trace($"Data overlapped in some cells -- {overlaps} overlaps");
            }
            if (skipped > 0)
            {
                Trace($"Skipped some data -- {skipped} ");
            }
            if (B == null)
            {
                Trace("No data loaded.");
            }
            else
            {
                Trace($"{ImageNo++}) Input matrix:");
                Trace(B);
            }

            return B;
        }

        /// <summary>
        /// Divides each cell's real sum by its count from the imaginary part, storing a real mean
        /// with a zero imaginary part: 8 + 2i becomes 4. Cells with no points stay 0, not NaN, so
        /// they enter the FFT as zeros. loadMax and loadMin only feed the trace message.
        /// </summary>
        private void BlockMean(Matrix<Complex> B, double loadMax, double loadMin)
        {
            double maxVal = Double.MinValue;
            double minVal = Double.MaxValue;
            for (int r = 0; r < InputRows; r++)
            {
                for (int c = 0; c < InputColumns; c++)
                {
                    double number = B[r, c].Imaginary;

                    if (number > 0)
                    {
                        B[r, c] = B[r, c].Real / number;
                        maxVal = Math.Max(B[r, c].Real, maxVal);
                        minVal = Math.Min(B[r, c].Real, minVal);
                    }
                }
                // A screen-only progress message per row, so the trace file receives only the
                // summary line.
                Trace($"Averaging row {r}/{InputRows}", true);
                ThrowIfCancelled();
            }

            Trace($"Loaded {loadMax} to {loadMin}. Averaged {maxVal} to {minVal}");
        }

        /// <summary>
        /// Rebuilds a grid from the file using the current MinX, MinY, block increments and
        /// InputRows/InputColumns, so Load or an equivalent setup must come first. Unfilled cells
        /// stay NaN, and a later point in the same cell overwrites an earlier one. zTransform
        /// applies only to the stored value; maxZ and minZ track the raw z of every parsed line,
        /// including lines outside the grid.
        /// </summary>
        public Matrix<double> LoadXyzToMatrix(string filePath, out double maxZ, out double minZ, ZTransformDelegate zTransform = null, char delimiter = '\t')
        {
            minZ = Double.MaxValue;
            maxZ = Double.MinValue;

            Matrix<double> destinationMtx = Matrix<double>.Build.Dense(InputRows, InputColumns, (x, y) => Double.NaN);
            using (StreamReader reader = new StreamReader(filePath))
            {
                while (!reader.EndOfStream)
                {
                    string[] contents = reader.ReadLine().Split(delimiter);
                    if (contents.Count() == 3)
                    {
                        try
                        {
                            double x = Double.Parse(contents[0]);
                            double y = Double.Parse(contents[1]);
                            double z = Double.Parse(contents[2]);
                            minZ = Math.Min(minZ, z);
                            maxZ = Math.Max(maxZ, z);
                            // Round rather than Load's Floor. With BlockIncY 10, y = MinY + 14
                            // gives row 1 in both, but y = MinY + 16 gives row 2 here against row
                            // 1 in Load.
                            int row = (int)Math.Round((y - MinY) / BlockIncY);
                            int col = (int)Math.Round((x - MinX) / BlockIncX);
                            // Only upper bounds are tested. A point below the minimum gives a
                            // negative index; the indexer then throws, the catch below takes it,
                            // and the line is skipped.
                            if ((row < InputRows) && (col < InputColumns))
                            {
                                destinationMtx[row, col] = zTransform != null ? zTransform(z) : z;
                            }
                        }
                        catch { continue; }
                    }
                }
            }
            return destinationMtx;
        }

        /// <summary>
        /// Keeps the values of sourceMtx only within a disc of about maskRadius around some point
        /// in the file, and returns NaN elsewhere. The disc is stamped in cell units around each
        /// point's cell.
        /// </summary>
        public Matrix<double> LoadXyzMaskToMatrix(string filePath, Matrix<double> sourceMtx, double maskRadius, char delimiter = '\t')
        {
            Matrix<double> maskMatrix = Matrix<double>.Build.Dense(sourceMtx.RowCount, sourceMtx.ColumnCount);
            int rows = InputRows;
            int cols = InputColumns;
            // Diameter in cells, at least 1, which the next two lines make odd.
            int mWidth = Math.Max(1, (int)(2.0 * maskRadius / BlockIncX));
            int mHeight = Math.Max(1, (int)(2.0 * maskRadius / BlockIncY));
            // An odd size stays as it is and an even size gains one. maskRadius 4 with an
            // increment of 2 gives 4, which becomes 5; radius 5 gives 5, which stays 5.
            mWidth -= mWidth % 2 - 1;
            mHeight -= mHeight % 2 - 1;
            int cx = mWidth >> 1;
            int cy = mHeight >> 1;
            // The squared-distance limit for the disc. For a 5 by 5 stamp cx = cy = 2, so hs = 4:
            // offset (1,1) with distance 2 is kept, offset (2,1) with distance 5 is not, which
            // leaves 13 cells.
            int hs = cx * cy;
            Matrix<double> maskSubMtx = Matrix<double>.Build.Dense(mHeight, mWidth, (row, col) =>
            {
                var deltaX = col - cx;
                var deltaY = row - cy;
                return (deltaX * deltaX + deltaY * deltaY) <= hs ? 1 : 0;
            });
            using (StreamReader reader = new StreamReader(filePath))
            {
                while (!reader.EndOfStream)
                {
                    string[] contents = reader.ReadLine().Split(delimiter);
                    if (contents.Count() == 3)
                    {
                        try
                        {
                            double x = Double.Parse(contents[0]);
                            double y = Double.Parse(contents[1]);
                            double z = Double.Parse(contents[2]);
                            // Ceiling here, against Floor in Load and Round in LoadXyzToMatrix, so
                            // the stamp centre can sit one cell past the cell Load used.
                            int col = (int)Math.Ceiling((x - MinX) / BlockIncX);
                            int row = (int)Math.Ceiling((y - MinY) / BlockIncY);
                            // Points that fail the IsBetween test against the bounding box from
                            // Load add nothing to the mask.
                            if (!x.IsBetween(MinX, MaxX))
                            {
                                continue;
                            }
                            if (!y.IsBetween(MinY, MaxY))
                            {
                                continue;
                            }

                            // Top-left corner of the stamp in the grid. Example: cx = 2 and col =
                            // 1 give xmsk = -1, so one stamp column is cut (mwOff = 1), four
                            // remain (mw = 4), and the stamp is placed at column 0.
                            var xmsk = col - cx;
                            var ymsk = row - cy;
                            var mwOff = xmsk < 0 ? -xmsk : 0;
                            var mhOff = ymsk < 0 ? -ymsk : 0;
                            // At the right and bottom edges the stamp is trimmed to cols - xmsk
                            // columns or rows - ymsk rows; SetSubMatrix also drops any cell past
                            // the edge.
                            var mw = xmsk < 0 ? mWidth + xmsk : Math.Min(mWidth, cols - xmsk);
                            var mh = ymsk < 0 ? mHeight + ymsk : Math.Min(mHeight, rows - ymsk);
                            xmsk = Math.Max(0, xmsk);
                            ymsk = Math.Max(0, ymsk);

                            SetSubMatrix(maskMatrix, xmsk, ymsk, maskSubMtx.SubMatrix(mhOff, mh, mwOff, mw));
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            // A mask value of 1 keeps the source value; every other cell becomes NaN.
            return Matrix<double>.Build.Dense(sourceMtx.RowCount, sourceMtx.ColumnCount, (r, c) => maskMatrix[r, c] == 1.0 ? sourceMtx[r, c] : Double.NaN);
        }

        /// <summary>
        /// Sets cells to 1 wherever the stamp is 1, with px as the column offset and py as the row
        /// offset. It never clears a cell, so the discs of neighbouring points merge.
        /// </summary>
        void SetSubMatrix(Matrix<double> mtx, int px, int py, Matrix<double> cnvMtx)
        {
            int cols = cnvMtx.ColumnCount;
            int rows = cnvMtx.RowCount;
            int x = 0, y = 0;
            for (int ix = 0; ix < cols; ix++)
            {
                for (int iy = 0; iy < rows; iy++)
                {
                    if (cnvMtx[iy, ix] == 1.0)
                    {
                        x = px + ix;
                        y = py + iy;
                        if (x < mtx.ColumnCount && y < mtx.RowCount)
                        {
                            mtx[y, x] = 1.0;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Keeps lines that split into exactly three numbers and widens the ref bounds with each
        /// one. Lines that fail to parse are skipped silently. An OutOfMemoryException shows a
        /// message box and stops reading, and the points read so far are returned.
        /// </summary>
        List<XYZ> LoadXyz(string filePath, ref double maxX, ref double minX, ref double maxY, ref double minY, char delimiter)
        {
            List<XYZ> allData = new List<XYZ>();
            double minZ = Double.MaxValue;
            double maxZ = Double.MinValue;

            using (StreamReader reader = new StreamReader(filePath))
            {
                while (!reader.EndOfStream)
                {
                    // Cancellation is checked once per line, so very large files can still be
                    // stopped.
                    ThrowIfCancelled();
                    string[] contents = reader.ReadLine().Split(delimiter);
                    if (contents.Count() == 3)
                    {
                        try
                        {
                            double x = Double.Parse(contents[0]);
                            double y = Double.Parse(contents[1]);
                            double z = Double.Parse(contents[2]);
                            allData.Add(new XYZ(x, y, z));
                            maxX = Math.Max(maxX, x);
                            minX = Math.Min(minX, x);
                            maxY = Math.Max(maxY, y);
                            minY = Math.Min(minY, y);
                            minZ = Math.Min(minZ, z);
                            maxZ = Math.Max(maxZ, z);
                        }
                        catch (Exception ex)
                        {
                            if (ex.GetType() == typeof(OutOfMemoryException))
                            {
                                MessageBox.Show(filePath + " is too large for available memory.", "Out of Memory");
                                break;
                            }
                            else continue;
                        }
                    }
                }
            }
            return allData;
        }

        /// <summary>
        /// Writes one matrix row per line, each complex value in round-trip "R" format followed by
        /// a tab.
        /// </summary>
        public void Save(string filePath, Matrix<Complex> m)
        {
            using (StreamWriter sw = new StreamWriter(filePath))
            {
                for (int row = 0; row < m.RowCount; row++)
                {
                    for (int col = 0; col < m.ColumnCount; col++)
                    {
                        sw.Write(m[row, col].ToString("R") + "\t");
                    }
                    sw.Write("\n");
                }
            }
        }


        /// <summary>
        /// Reverses the Floor binning to give each cell's lower corner: col 3 with BlockIncX 10 and
        /// MinX 500 gives X = 530. NaN cells are left out, so the output holds only populated
        /// cells, as tab-separated X Y Z.
        /// </summary>
        public void SaveMatrixAsUtmXyz(string filePath, Matrix<double> m)
        {
            int nanCount = 0;
            using (StreamWriter sw = new StreamWriter(filePath))
            {
                for (int row = 0; row < m.RowCount; row++)
                {
                    for (int col = 0; col < m.ColumnCount; col++)
                    {
                        double X = col * BlockIncX + MinX;
                        double Y = row * BlockIncY + MinY;
                        double Z = m[row, col];
                        if (Double.IsNaN(Z))
                        {
                            nanCount++;
                            continue;
                        }
                        sw.Write($"{X:R}\t{Y:R}\t{Z:R}\n");
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same cell coordinates, converted through GeoPoint with UtmZone, and writes
        /// longitude before latitude. Cancellation is checked after each row.
        /// </summary>
        public void SaveMatrixAsLatLonXyz(string filePath, Matrix<double> m)
        {
            int nanCount = 0;
            using (StreamWriter sw = new StreamWriter(filePath))
            {
                for (int row = 0; row < m.RowCount; row++)
                {
                    for (int col = 0; col < m.ColumnCount; col++)
                    {
                        double X = col * BlockIncX + MinX;
                        double Y = row * BlockIncY + MinY;
                        double Z = m[row, col];
                        if (Double.IsNaN(Z))
                        {
                            nanCount++;
                            continue;
                        }
                        GeoPoint geo = new GeoPoint((int)UtmZone, X, Y);
                        sw.Write($"{geo.Longitude:R}\t{geo.Latitude:R}\t{Z:R}\n");
                    }
                    ThrowIfCancelled();
                }
            }
        }
        /// <summary>
        /// Appends rather than overwrites, writing comma-separated rows and then a blank line so
        /// successive tables stay apart in one file. A call with only a path and a double matrix
        /// resolves to this overload, because C# prefers the candidate that needs no default
        /// arguments.
        /// </summary>
        public void SaveTable(string filePath, Matrix<double> m)
        {
            using (StreamWriter sw = new StreamWriter(filePath, true))
            {
                for (int row = 0; row < m.RowCount; row++)
                {
                    for (int col = 0; col < m.ColumnCount; col++)
                    {
                        double X = m[row, col];
                        sw.Write($"{X:R}");
                        sw.Write((col == m.ColumnCount - 1) ? "\n" : ",");
                    }
                }
                sw.Write("\n");
            }
        }

        /// <summary>
        /// With isXyz, a header of x coordinates is written first; it starts with a comma so it
        /// lines up over the column of y values at the start of each row. Unless wantRealsOnly is
        /// set, each value is followed by two spaces.
        /// </summary>
        public void SaveTable(string filePath, Matrix<double> m, bool isXyz = false, bool wantRealsOnly = false)
        {
            using (StreamWriter sw = new StreamWriter(filePath, true))
            {
                if (isXyz)
                {
                    for (int col = 0; col < m.ColumnCount; col++)
                    {
                        double x = col * BlockIncX + MinX;
                        sw.Write($",{x:R}");
                    }
                    sw.Write("\n");
                }
                for (int row = 0; row < m.RowCount; row++)
                {
                    if (isXyz)
                    {
                        double y = row * BlockIncY + MinY;
                        sw.Write($"{y:R},");
                    }
                    for (int col = 0; col < m.ColumnCount; col++)
                    {
                        double r = m[row, col];
                        if (wantRealsOnly)
                        {
                            sw.Write($"{r:R}");
                        }
                        else
                        {
                            sw.Write($"{r:R}  ");
                        }
                        sw.Write((col == m.ColumnCount - 1) ? "\n" : ",");
                    }
                }
                sw.Write("\n");
            }
        }
        /// <summary>
        /// Writes each cell as "r + ii", or only its real part when wantRealsOnly is set, with the
        /// same optional coordinate header and y column.
        /// </summary>
        public void SaveTable(string filePath, Matrix<Complex> m, bool isXyz = false, bool wantRealsOnly = false)
        {
            using (StreamWriter sw = new StreamWriter(filePath, true))
            {
                if (isXyz)
                {
                    for (int col = 0; col < m.ColumnCount; col++)
                    {
                        double x = col * BlockIncX + MinX;
                        sw.Write($",{x:R}");
                    }
                    sw.Write("\n");
                }
                for (int row = 0; row < m.RowCount; row++)
                {
                    if (isXyz)
                    {
                        double y = row * BlockIncY + MinY;
                        sw.Write($"{y:R},");
                    }
                    for (int col = 0; col < m.ColumnCount; col++)
                    {
                        double r = m[row, col].Real;
                        double i = m[row, col].Imaginary;
                        if (wantRealsOnly)
                        {
                            sw.Write($"{r:R}");
                        }
                        else
                        {
                            sw.Write($"{r:R} + {i:R}i");
                        }
                        sw.Write((col == m.ColumnCount - 1) ? "\n" : ",");
                    }
                }
                sw.Write("\n");
            }
        }

        public void Trace(Matrix<double> mtrx)
        {
            if (!IsTraceOn)
            {
                return; 
            }
        }
        public void Trace(Matrix<Complex> mtrx)
        {
            if (!IsTraceOn)
            {
                return;
            }
        }

        /// <summary>
        /// Does nothing while IsTraceOn is false. Otherwise it raises NotificationEvent and, unless
        /// the message is screen-only, appends it with a newline to the trace file, opening and
        /// closing the file on each call.
        /// </summary>
        public void Trace(string msg, bool isForScreenOnly = false)
        {
            if(!IsTraceOn)
            {
                return;
            }
            NotificationEvent?.Invoke(msg);
            if (isForScreenOnly)
            {
                return;
            }
            using (StreamWriter sw = new StreamWriter(Path.Combine(WorkingDirectory, TraceFileName), true))
            {
                sw.Write(msg + "\n");
            }
        }

        /// <summary>
        /// Reads each tab-delimited line as one row, storing every field as a real part. rows and
        /// cols must cover the file's line and field counts, or the indexer throws.
        /// </summary>
        Matrix<Complex> LoadMatrix(string filePath, int rows, int cols)
        {
            Matrix<Complex> mtx = Matrix<Complex>.Build.Dense(rows, cols);
            using (StreamReader reader = new StreamReader(filePath))
            {
                int row = 0, col = 0;
                while (!reader.EndOfStream)
                {
                    col = 0;
                    foreach (var field in reader.ReadLine().Split('\t'))
                    {
                        mtx[row, col++] = (Complex)Double.Parse(field);
                    }
                    row++;
                }
            }
            return mtx;
        }

        // Averages the x and y gradients and takes the sq root of the sum of their squares
        public virtual Matrix<double> CalculateAnalyticSignal2()
        {
            ImageNo = 0;
            try
            {
                // Deleting a file that does not exist raises no exception, so this branch runs
                // only when the delete fails, for example while the file is held open. The
                // calculation then stops with null after a screen-only notice.
                File.Delete(WorkingDirectory + TraceFileName);
            }
            catch
            {
                Trace("Close " + TraceFileName + " first.\n", true);
                return null;
            }
            Matrix<Complex> B = Load(InputFilePath);

            if (B == null)
            {
                return null;
            }
            Matrix<double> destinationMtx = Matrix<double>.Build.Dense(InputRows, InputColumns);
            // Only interior cells are computed, so the border rows and columns stay 0.
            for (int row = 1; row < InputRows - 1; row++)
            {
                for (int col = 1; col < InputColumns - 1; col++)
                {
                    double gradX, gradY;
                    double gradXRt = Math.Abs(B[row, col].Real - B[row, col + 1].Real);
                    double gradXLt = Math.Abs(B[row, col].Real - B[row, col - 1].Real);
                    double gradYFwd = Math.Abs(B[row, col].Real - B[row + 1, col].Real);
                    double gradYBack = Math.Abs(B[row, col].Real - B[row - 1, col].Real);
                    gradX = (gradXRt + gradXLt) / 2.0;
                    gradY = (gradYFwd + gradYBack) / 2.0;
                    // Example: a centre of 10 with right 14 and left 8 gives gradX = (4 + 2) / 2 =
                    // 3; up 10 and down 12 give gradY = 1. The cell becomes sqrt(10) / BlockIncX.
                    destinationMtx[row, col] = Math.Sqrt(gradX * gradX + gradY * gradY) / BlockIncX;
                }
            }
            Trace($"{ImageNo++}) Analytic Signal");
            Trace(destinationMtx);

            Trace("Done analytic signal!");
            return destinationMtx;
        }


        /// <summary>
        /// Takes the grid size from the input, not from Load. A failed delete of the trace file
        /// only produces a notice here, and the calculation goes on. Border cells of both outputs
        /// stay 0.
        /// </summary>
        public virtual void CalculateGradientXyFd(GeoMatrix inputGeoMatrix, out GeoMatrix gradX, out GeoMatrix gradY)
        {
            ImageNo = 0;
            gradX = gradY = null;
            InputRows = inputGeoMatrix.RowCount;
            InputColumns = inputGeoMatrix.ColumnCount;
 
            try
            {
                File.Delete(WorkingDirectory + TraceFileName);
            }
            catch
            {
                Trace("Close " + TraceFileName + " first.\n", true);
            }
            Matrix<double> mtxInput = inputGeoMatrix.Matrix;

            if (mtxInput == null)
            {
                return;
            }
            Matrix<double> mtxGradX = Matrix<double>.Build.Dense(InputRows, InputColumns);
            Matrix<double> mtxGradY = Matrix<double>.Build.Dense(InputRows, InputColumns);
            for (int row = 1; row < InputRows - 1; row++)
            {
                for (int col = 1; col < InputColumns - 1; col++)
                {
                    // The signs give (r - l)/2Δ, a central difference.
                    double gradRt = (mtxInput[row, col + 1] - mtxInput[row, col]) / BlockIncX;
                    double gradLt = (mtxInput[row, col] - mtxInput[row, col - 1]) / BlockIncX;
                    mtxGradX[row, col] = (gradRt + gradLt) / 2.0;

                    // Rows are the y axis, scaled by BlockIncY. Example: neighbours above and
                    // below of 2 and 8 with BlockIncY 3 give (8 - 2) / 6 = 1.
                    double gradFwd = (mtxInput[row + 1, col] - mtxInput[row, col]) / BlockIncY;
                    double gradBack = (mtxInput[row, col] - mtxInput[row - 1, col]) / BlockIncY;
                    mtxGradY[row, col] = (gradFwd + gradBack) / 2.0;
                }
            }
            gradX = new GeoMatrix( inputGeoMatrix, mtxGradX);
            gradY = new GeoMatrix( inputGeoMatrix, mtxGradY);
            Trace("Done calculating x and y gradients!");
        }

        /// <summary>
        /// Gradients in the frequency domain: forward FFT, shift zero frequency to the centre,
        /// multiply by i·k, unshift, then inverse FFT. GetComponentMatrices sizes everything from
        /// RowCount, so the input must be square.
        /// </summary>
        public virtual void CalculateGradientXY(GeoMatrix inputGeoMatrix, out GeoMatrix gradX, out GeoMatrix gradY)
        {
            inputGeoMatrix.CalculateStats();
            Matrix<Complex> B = inputGeoMatrix.Matrix.ToComplex();
            gradX = gradY = null;
            ImageNo = 0;
            FourierOptions fourierOptions = FourierOptions.Default;
            if (B == null)
            {
                return;
            }

            // Fourier.Forward2D overwrites B with its spectrum in place.
            ForwardFft2D(B, fourierOptions);
            Trace($"{ImageNo++}) After FFT2D");
            Trace(B);
            B = fftShift(B);
            Trace($"{ImageNo++}) After FFTShift");
            Trace(B);
            GetComponentMatrices(B, out Matrix<Complex> gradXMtx, out Matrix<Complex> gradYMtx);

            gradXMtx = ifftShift(gradXMtx, "X");
            gradYMtx = ifftShift(gradYMtx, "Y");

            InverseFft2D(gradXMtx, fourierOptions);
            InverseFft2D(gradYMtx, fourierOptions);
            Trace($"{ImageNo++}) x After Inverse fft:");
            Trace(gradXMtx);
            Trace($"{ImageNo++}) y After Inverse fft:");
            Trace(gradYMtx);

            gradX = new GeoMatrix(inputGeoMatrix, gradXMtx); 
            gradY = new GeoMatrix(inputGeoMatrix, gradYMtx);
            gradX.CalculateStats();
            gradY.CalculateStats();

            Trace("Done Calculate Gradient X and Y!");
        }


        /// <summary>
        /// Keeps only the real parts; imaginary parts are dropped.
        /// </summary>
        private Matrix<double> ComplexMatrixToDouble(Matrix<Complex> x_trn)
        {
            return Matrix<double>.Build.Dense(x_trn.RowCount, x_trn.ColumnCount, (i, j) => x_trn[i, j].Real );
        }

        /// <summary>
        /// Uses the same trace-file guard as CalculateAnalyticSignal2, then loads InputFilePath and
        /// hands the grid to the overload below.
        /// </summary>
        public virtual Matrix<double> CalculateAnalyticSignal()
        {
            try
            {
                File.Delete(WorkingDirectory + TraceFileName);
            }
            catch
            {
                Trace("Close " + TraceFileName + " first.\n", true);
                return null;
            }
            Matrix<Complex> B = Load(InputFilePath);

            if (B == null)
            {
                return null;
            }

           return CalculateAnalyticSignal(B);
        }

        /// <summary>
        /// The caller's matrix is transformed in place and afterwards holds its unshifted spectrum,
        /// while the local B moves on to the shifted copy. The result is sqrt(dx² + dy² + dz²) per
        /// cell, using the real parts of the inverse transforms.
        /// </summary>
        public Matrix<double> CalculateAnalyticSignal(Matrix<Complex> B)
        {
            if (B == null)
            {
                return null;
            }
            ImageNo = 0;
            FourierOptions fourierOptions = FourierOptions.Default;
            ForwardFft2D(B, fourierOptions);
            Trace($"{ImageNo++}) After FFT2D");
            Trace(B);
            B = fftShift(B);
            Trace($"{ImageNo++}) After FFTShift");
            Trace(B);
            GetComponentMatrices(B, out Matrix<Complex> x_trn, out Matrix<Complex> y_trn, out Matrix<Complex> z_trn);
            // Drops the local reference to the shifted spectrum so it can be collected before the
            // three inverse shifts and transforms allocate their own matrices.
            B = null;
            x_trn = ifftShift(x_trn, "X");
            y_trn = ifftShift(y_trn, "Y");
            z_trn = ifftShift(z_trn, "Z");

            InverseFft2D(x_trn, fourierOptions);
            InverseFft2D(y_trn, fourierOptions);
            InverseFft2D(z_trn, fourierOptions);
            Trace($"{ImageNo++}) x After Inverse fft:");
            Trace(x_trn);
            Trace($"{ImageNo++}) y After Inverse fft:");
            Trace(y_trn);
            Trace($"{ImageNo++}) z After Inverse fft:");
            Trace(z_trn);


            // BlockIncX scales all three components, which matches square cells.
            double blockSize = BlockIncX;
            Matrix<double> destinationMtx = RealMagnitude(x_trn, y_trn, z_trn, blockSize);
            Trace($"{ImageNo++}) Analytic Signal");
            Trace(destinationMtx);

            Trace("Done analytic signal!");
            return destinationMtx;
        }
        /// <summary>
        /// Wraps the in-place forward transform with a cancellation check; the inverse below is
        /// wrapped the same way.
        /// </summary>
        void ForwardFft2D(Matrix<Complex> mtx, FourierOptions fourierOptions)
        {
            Fourier.Forward2D(mtx, fourierOptions);
            ThrowIfCancelled();
        }

        void InverseFft2D(Matrix<Complex> mtx, FourierOptions fourierOptions)
        {
            Fourier.Inverse2D(mtx, fourierOptions);
            ThrowIfCancelled();
        }

        /// <summary>
        /// Wavenumbers run from -π to π radians per cell across the shifted grid. For width 7,
        /// gridext = 3, so index 0 maps to -π, index 3 to 0 and index 6 to π. There is no division
        /// by cell size here; RealMagnitude applies it.
        /// </summary>
        void GetComponentMatrices(Matrix<Complex> B_trn, out Matrix<Complex> x_trn, out Matrix<Complex> y_trn)
        {
            int width = B_trn.RowCount;
            int gridext = (width - 1) / 2;

            // kx changes with the row index i, and its transpose ky changes with the column index.
            // x_trn uses ky because columns are the x axis, and y_trn uses kx.
            Matrix<Complex> kx = Matrix<Complex>.Build.Dense(width, width, (i, j) => (Complex)((i - gridext) / (double)gridext * Math.PI));
            Matrix<Complex> ky = kx.Transpose();
            kx *= Complex.ImaginaryOne;
            ky *= Complex.ImaginaryOne;
            x_trn = B_trn.PointwiseMultiply(ky);
            ky = null;
            y_trn = B_trn.PointwiseMultiply(kx);
            kx = null;
            Trace($"{ImageNo++})fft * kx");
            Trace(x_trn);
            Trace($"{ImageNo++})fft * ky");
            Trace(y_trn);
            ThrowIfCancelled();
        }


        void GetComponentMatrices(Matrix<Complex> B_trn, out Matrix<Complex> x_trn, out Matrix<Complex> y_trn, out Matrix<Complex> z_trn)
        {
            int width = B_trn.RowCount;
            int gridext = (width - 1) / 2;

            Matrix<Complex> kx = Matrix<Complex>.Build.Dense(width, width, (i, j) => (Complex)((i - gridext) / (double)gridext * Math.PI));
            Matrix<Complex> ky = kx.Transpose();
            // kj is |k| for each cell, for example sqrt(2)·π at the corner where both components
            // are π. After the negation below, the z spectrum is multiplied by -|k| while x and y
            // are multiplied by i·k.
            Matrix<Complex> kj = (ky.PointwisePower(2) + kx.PointwisePower(2)).PointwisePower(0.5);
            kx *= Complex.ImaginaryOne;
            ky *= Complex.ImaginaryOne;
            kj *= -1;
            x_trn = B_trn.PointwiseMultiply(ky);
            ky = null;
            y_trn = B_trn.PointwiseMultiply(kx);
            kx = null;
            z_trn = B_trn.PointwiseMultiply(kj);
            kj = null;
            Trace($"{ImageNo++})fft * kx");
            Trace(x_trn);
            Trace($"{ImageNo++})fft * ky");
            Trace(y_trn);
            Trace($"{ImageNo++})fft * kz");
            Trace(z_trn);
            ThrowIfCancelled();
        }
        /// <summary>
        /// Divides each real part by blockSize, turning per-cell wavenumbers into per-unit-distance
        /// ones. Example: real parts 3, 4 and 0 with blockSize 2 give sqrt(2.25 + 4) = 2.5. The
        /// output is width by width, taken from RowCount.
        /// </summary>
        Matrix<double> RealMagnitude(Matrix<Complex> x_trn, Matrix<Complex> y_trn, Matrix<Complex> z_trn, double blockSize)
        {
            int width = x_trn.RowCount;
            Matrix<double> dstM = Matrix<double>.Build.Dense(width, width, 0d);
            dstM.MapIndexedInplace((i, j, val) => Math.Sqrt(Math.Pow(x_trn[i, j].Real / blockSize, 2) + Math.Pow(y_trn[i, j].Real / blockSize, 2) + Math.Pow(z_trn[i, j].Real / blockSize, 2)), Zeros.AllowSkip);
            
            ThrowIfCancelled();
            return dstM;
        }

        // !!!!!!!!!!!!!!!!!! This tweak isn't used !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!
        void SetFirstNanToZero(Matrix<Complex> m)
        {
            CountNans(m, "fft transform", true);
            var zeroPoint = m.Find(e => Double.IsNaN(e.Real), Zeros.AllowSkip); // This will set a NaN to zero in the Fourier Transform
            if (zeroPoint != null)
            {
                m[zeroPoint.Item1, zeroPoint.Item2] = 0;
            }
        }

        /// <summary>
        /// Counts cells whose real part is NaN, scanning a copied array, and traces the count when
        /// isVerbose is set.
        /// </summary>
        int CountNans(Matrix<Complex> m, string matrixName, bool isVerbose = true)
        {
            int numNans = 0;
            Complex[,] per = m.ToArray(); // per will include boundary rows/cols containing NaN
            int rows = per.GetUpperBound(0);
            int cols = per.GetUpperBound(1);
            for (int r = per.GetLowerBound(0); r <= rows; r++)
            {
                for (int c = per.GetLowerBound(1); c <= cols; c++)
                {
                    Complex dblVal = per[r, c];
                    if (Double.IsNaN(dblVal.Real))
                    {
                        numNans++;
                    }
                }
            }
            if (isVerbose)
            {
                Trace($"{numNans} NaNs in {matrixName}");
            }
            return numNans;
        }
        /// <summary>
        /// Moves the zero frequency from index 0 to floor(n/2). For n = 7 that is 3, which equals
        /// gridext, so it lines up with the k = 0 row and column of the wavenumber grids.
        /// </summary>
        protected Matrix<Complex> fftShift(Matrix<Complex> input)
        {
            Matrix<Complex> result = Matrix<Complex>.Build.Dense(input.RowCount, input.ColumnCount); ;
            int rowSteps = (int)Math.Floor(input.RowCount / 2.0);
            int colSteps = (int)Math.Floor(input.ColumnCount / 2.0);
            Rotate(input, result, rowSteps, colSteps);
            ThrowIfCancelled();
            return result;
        }
        /// <summary>
        /// Rotates by ceil(n/2). For odd n, floor plus ceil equals n, so this undoes fftShift:
        /// index 3 goes to (3 + 4) % 7 = 0. axis only labels the trace.
        /// </summary>
        Matrix<Complex> ifftShift(Matrix<Complex> input, string axis)
        {
            Matrix<Complex> result = Matrix<Complex>.Build.Dense(input.RowCount, input.ColumnCount);
            int rowSteps = (int)Math.Ceiling(input.RowCount / 2.0);
            int colSteps = (int)Math.Ceiling(input.ColumnCount / 2.0);
            Rotate(input, result, rowSteps, colSteps);
            Trace($"{ImageNo++}) {axis} transformed after Inverse fftshift:");
            Trace(result);
            ThrowIfCancelled();
            return result;
        }
        /// <summary>
        /// A circular shift. Taking each index modulo the size sends every input cell to its own
        /// distinct output cell, so result is fully overwritten.
        /// </summary>
        static void Rotate(Matrix<Complex> input, Matrix<Complex> result, int rowSteps, int colSteps)
        {
            for (int col = 0; col < input.ColumnCount; col++)
            {
                for (int row = 0; row < input.RowCount; row++)
                {
                    int quadrant_row = ((row + rowSteps) % input.RowCount);
                    int quadrant_col = (col + colSteps) % input.ColumnCount;
                    result[quadrant_row, quadrant_col] = input[row, col];
                }
            }
        }

        /// <summary>
        /// Called between long steps and inside loops, so cancellation takes effect at the next
        /// check, not at once.
        /// </summary>
        void ThrowIfCancelled()
        {
            if(Canceller?.IsCancellationRequested == true)
            {
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// Maps a z value before LoadXyzToMatrix stores it.
        /// </summary>
        public delegate double ZTransformDelegate(double x);
    }



}
