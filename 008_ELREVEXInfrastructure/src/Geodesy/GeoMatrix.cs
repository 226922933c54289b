/*
 * Holds a grid of double values laid over a UTM rectangle and keeps the cell size and the
 * MinX..MaxX, MinY..MaxY extent next to the Math.NET matrix. Grids are built from a bounds and
 * cell size, wrapped around an existing matrix, or filled from delimited x,y,z text in which each
 * point goes to its nearest cell and cells with no point hold negative infinity. CalculateStats
 * recomputes min, max, mean, sum, sum of squares and squared spread over finite cells only, and
 * the constructors that take data and the arithmetic methods call it after the data changes. Other
 * methods taper the grid edges with a cosine falloff, stamp 0/1 disk masks around listed points
 * and blank out unmasked cells, get X/Y gradients through AnalyticSignalCalculator, shade
 * gradients toward a light angle, and write finite cells back out as x,y,z text. The XYZ load,
 * save and mask paths put row 0 at MinY.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading;
using System.Windows;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using ELREVEX.Infrastructure.ExtensionMethods;

namespace ELREVEX.Infrastructure.Geodesy
{
    /// <summary>
    /// Pairs one data matrix with its georeferencing; the Min/Max extent and the steps must agree
    /// with the matrix size for the cell-to-coordinate arithmetic below to hold.
    /// </summary>
    [Serializable]
    public class GeoMatrix
    {
        public bool IsValid { get; set; } = true;

        /// <summary>
        /// The matrix is left out of JSON, so an instance built through the parameterless
        /// constructor keeps the 1×1 zero default until data is assigned.
        /// </summary>
        [JsonIgnore]
        public Matrix<double> Matrix { get; set; } = Matrix<double>.Build.Dense( 1 , 1 , 0 );

        public ProjectionTypes Projection { get; set; } = ProjectionTypes.Utm;

        public GeoMatrix() { }

        /// <summary>
        /// Takes the extent from the region corners and sizes the grid as the ceiling of width and
        /// height over the interval; with forFft each count is first made odd and then both take
        /// the larger value. Example: width 1000, height 730, interval 100 gives 10 columns and 8
        /// rows, which become 11 and 9 and then an 11×11 square. MaxX and MaxY stay at the region
        /// corners, so they need not equal MinX plus columns times the step.
        /// </summary>
        public GeoMatrix( GeoBounds region , double gridInterval , bool forFft = false )
        {
            Region = region;
            XStep  = gridInterval;
            YStep  = gridInterval;
            MinX   = region.NorthWest.Easting;
            MaxX   = region.SouthEast.Easting;
            MinY   = region.SouthEast.TrueNorthing;
            MaxY   = region.NorthWest.TrueNorthing;

            var cols = ( int ) Math.Ceiling( region.UtmWidth / gridInterval );
            var rows = ( int ) Math.Ceiling( region.UtmHeight / gridInterval );
            if( forFft ) {
                cols = cols % 2 == 1 ? cols : cols + 1;
                rows = rows % 2 == 1 ? rows : rows + 1;
                rows = Math.Max( cols , rows );
                cols = Math.Max( cols , rows );
            }
            Matrix = Matrix<double>.Build.Dense( rows , cols );
        }

        /// <summary>
        /// Computes an odd, square cell count and returns it through rowCount and colCount, but
        /// allocates no data: the caller is expected to fill Matrix, as CreateFromXyzFile does
        /// through LoadXyz. Example: height 730 and width 1000 at cell 100 give 8 and 10 by
        /// ceiling, 7 and 9 after the odd adjustment, and 7×7 after taking the smaller. MaxX and
        /// MaxY are rebuilt as the minimum plus count times cell, so the grid can cover less than
        /// the region.
        /// </summary>
        public static GeoMatrix Create( string name , double cellSize , GeoBounds region , out int rowCount , out int colCount )
        {
            rowCount = ( int )Math.Ceiling( region.UtmHeight / cellSize );
            colCount = ( int )Math.Ceiling( region.UtmWidth / cellSize );
            // When IsEven holds for a count, that count is lowered by one.
            if( colCount.IsEven() ) {
                colCount -= 1;
            }

            if( rowCount.IsEven() ) {
                rowCount -= 1;
            }

            rowCount = Math.Min( rowCount , colCount );
            colCount = Math.Min( rowCount , colCount );

            var minX = region.NorthWest.Easting;
            var minY = region.SouthEast.TrueNorthing;
            var maxX = minX + colCount * cellSize;
            var maxY = minY + rowCount * cellSize;

            return new GeoMatrix
            {
                Name    = name ,
                Region  = region ,
                XStep   = cellSize ,
                YStep   = cellSize ,
                MinX    = minX ,
                MinY    = minY ,
                MaxX    = maxX ,
                MaxY    = maxY ,
            };
        }

        /// <summary>
        /// A null matrix yields a default instance with its 1×1 zero matrix and no bounds.
        /// Otherwise the given matrix is stored as is, and the extent grows from the region's west
        /// and south edges by the matrix size. Example: 50 columns at cell 20 put MaxX 1000 past
        /// MinX.
        /// </summary>
        public static GeoMatrix CreateFromMatrix( string name , double cellSize , GeoBounds region , Matrix<double> matrix )
        {
            if( matrix == null ) {
                return new GeoMatrix();
            }

            var gm = new GeoMatrix
            {
                Name    = name ,
                Matrix  = matrix ,
                Region  = region ,
                XStep   = cellSize ,
                YStep   = cellSize ,
                MinX    = region.NorthWest.Easting ,
                MinY    = region.SouthEast.TrueNorthing ,
            };

            gm.MaxX = gm.MinX + matrix.ColumnCount * cellSize;
            gm.MaxY = gm.MinY + matrix.RowCount * cellSize;

            // Region is rebuilt from the derived corners, so it matches the matrix extent rather
            // than the bounds that were passed in.
            var nw = new GeoPoint( region.UtmZone , gm.MinX , gm.MaxY );
            var se = new GeoPoint( region.UtmZone , gm.MaxX , gm.MinY );
            gm.Region = new GeoBounds( nw , se );

            gm.CalculateStats();
            return gm;
        }

        public static GeoMatrix CreateFromXyzFile( string name , double cellSize , GeoBounds region , string xyzPath )
        {
            // Create fixes the odd square size, and LoadXyz then allocates the matrix at that size
            // and fills it. Stats are needed afterward because LoadXyz only sets MinZ and MaxZ.
            var gm = Create( name , cellSize , region , out var rows , out var cols ).LoadXyz( xyzPath , rows , cols );
            gm.CalculateStats();
            return gm;
        }

        /// <summary>
        /// Copies steps, extent and region from the input but keeps the given data matrix by
        /// reference; Name and Projection are not copied. Stats are recomputed from the new data.
        /// </summary>
        public GeoMatrix( GeoMatrix inputGeoMatrix , Matrix<double> dataMatrix )
        {
            Matrix  = dataMatrix;
            XStep   = inputGeoMatrix.XStep;
            YStep   = inputGeoMatrix.YStep;
            MinX    = inputGeoMatrix.MinX;
            MinY    = inputGeoMatrix.MinY;
            MaxX    = inputGeoMatrix.MaxX;
            MaxY    = inputGeoMatrix.MaxY;
            Region  = inputGeoMatrix.Region;
            CalculateStats();
        }

        public GeoMatrix( GeoMatrix inputGeoMatrix , Matrix<System.Numerics.Complex> dataMatrix )
        {
            // Keeps only the real part of each complex cell and drops the imaginary part.
            Matrix = Matrix<double>.Build.Dense( dataMatrix.RowCount , dataMatrix.ColumnCount , ( i , j ) => dataMatrix[ i , j ].Real );
            XStep  = inputGeoMatrix.XStep;
            YStep  = inputGeoMatrix.YStep;
            MinX   = inputGeoMatrix.MinX;
            MinY   = inputGeoMatrix.MinY;
            MaxX   = inputGeoMatrix.MaxX;
            MaxY   = inputGeoMatrix.MaxY;
            Region = inputGeoMatrix.Region;
            CalculateStats();
        }

        public string Name { get; set; }
        public double MinX { get; set; }
        public double MaxX { get; set; }
        public double MinY { get; set; }
        public double MaxY { get; set; }
        public double MinZ { get; set; }
        public double MaxZ { get; set; }
        public double MeanZ { get; set; }
        public double Sum { get; set; }
        public double SumOfSquareZ { get; set; }
        public double SumOfDifferencesSquared { get; set; }
        public double XStep { get; set; }
        public double YStep { get; set; }
        /// <summary>
        /// Both counts fall back to 0 when Matrix is null.
        /// </summary>
        public int RowCount => Matrix?.RowCount ?? 0;
        public int ColumnCount => Matrix?.ColumnCount ?? 0;
        /// <summary>
        /// Count holds only the finite cells seen by CalculateStats. The three counters below are
        /// incremented there without being reset first, so their values build up over repeated
        /// calls.
        /// </summary>
        public int Count { get; set; }
        public int NanCount { get; set; }
        public int NegativeInfinityCount { get; set; }
        public int PositiveInfinityCount { get; set; }
        public GeoBounds Region { get; set; }
        public delegate double ZTransformDelegate( double x );

        /// <summary>
        /// A NaN or infinite value is not written, and the cell keeps its previous value.
        /// </summary>
        private void SetCell( int r , int c , double z )
        {
            if( double.IsNaN( z ) || double.IsInfinity( z ) ) {
                return;
            }

            Matrix[ r , c ] = z;
        }

        /// <summary>
        /// Each taper band copies the edge value outward and scales it by CosMap, which runs from 1
        /// at the edge to 0 at the border. Left and right are done first, over rows top to
        /// bottom-1. Top and bottom then run across every column, so the corner blocks fade from
        /// values the side bands have already tapered. Example: with left = 4, column 2 gets the
        /// column-4 value times CosMap(0.5) = 0.5, and column 0 gets 0.
        /// </summary>
        public void CosineTaper( int left , int top , int right , int bottom )
        {
            MinZ = 0;

            //  LEFT
            for( var r = top; r < bottom; ++r ) {
                var f = Matrix[ r , left ];
                for( var c = left; c >= 0; --c ) {
                    // The division by left makes left an input that must be positive.
                    var cosFactor = f * CosMap( ( double )( left - c ) / left );
                    SetCell( r , c , cosFactor );
                }
            }

            // RIGHT
            for( var r = top; r < bottom; ++r ) {
                var   f  = Matrix[ r , right ];
                // The right band starts at column right itself, so that column is also scaled, by
                // CosMap(1/c2), and the last column gets CosMap(1) = 0.
                double c2 = ColumnCount - right;
                for( var i = 0; i < c2; ++i ) {
                    var c = right + i;
                    var cosFactor = f * CosMap( ( i + 1 ) / c2 );
                    SetCell( r , c , cosFactor );
                }
            }

            //  TOP
            for( var c = 0; c < ColumnCount; ++c ) {
                var f = Matrix[ top , c ];
                for( var r = top - 1; r >= 0; --r ) {
                    var cosFactor = f * CosMap( ( double )( top - r ) / top );
                    SetCell( r , c , cosFactor );
                }
            }

            //  BOTTOM
            for( var c = 0; c < ColumnCount; ++c ) {
                // The bottom band takes its source value from row bottom-1 and overwrites rows
                // bottom through the last row.
                var   f        = Matrix[ bottom - 1 , c ];
                double r2 = RowCount - bottom;
                for( var i = 0; i < r2; ++i ) {
                    var r = bottom + i;
                    var cosFactor = f * CosMap( ( i + 1 ) / r2 );
                    SetCell( r , c , cosFactor );
                }
            }
        }

        /// <summary>
        /// Gives a half-cosine falloff: 0 maps to 1, 0.5 to 0.5 and 1 to 0.
        /// </summary>
        private static double CosMap( double x ) => ( Math.Cos( Math.PI * x ) + 1 ) / 2.0;

        /// <summary>
        /// The rect coordinates are truncated to int, and Right and Bottom equal Left+Width and
        /// Top+Height, so all four corners must be inside the matrix.
        /// </summary>
        public void markCorners( Rect rect )
        {
            Matrix[ ( int )rect.Top , ( int )rect.Left ]  = 0;
            Matrix[ ( int )rect.Top , ( int )rect.Right ] = 0;

            Matrix[ ( int )rect.Bottom , ( int )rect.Left ]  = 0;
            Matrix[ ( int )rect.Bottom , ( int )rect.Right ] = 0;
        }

        /// <summary>
        /// Turns a uniform margin into taper bounds. Example: with 101 columns and margin 10, left
        /// is 11 and right is 89, so the left band covers columns 0–11 and the right band covers
        /// columns 89–100.
        /// </summary>
        public void CosineTaper( int margin )
        {
            var left   = margin + 1;
            var top    = margin + 1;
            var right  = Matrix.ColumnCount - left - 1;
            var bottom = Matrix.RowCount - top - 1;
            CosineTaper( left , top , right , bottom );
        }

        /// <summary>
        /// This variant shapes each falloff to the local gradient at the edge. Bounds here are
        /// inclusive, and the left margin sets the band width used in all four directions. The
        /// slope is the inward neighbour minus the edge cell. The left and top loops also visit the
        /// edge cell itself, where the factor is exactly 1.
        /// </summary>
        public void CosineTaperWithSlopeAdjust( int left , int top , int right , int bottom )
        {
            MinZ = 0;

            //  LEFT
            var margin = ( double )left;
            for( var r = top; r <= bottom; ++r ) {
                var   f     = Matrix[ r , left ];
                var slope = Matrix[ r , left + 1 ] - Matrix[ r , left ];
                for( var c = left; c >= 0; --c ) {
                    var cosFactor = f * CosMap( ( left - c ) / margin , slope );
                    SetCell( r , c , cosFactor );
                }
            }

            // RIGHT
            for( var r = top; r <= bottom; ++r ) {
                var   f     = Matrix[ r , right ];
                var slope = Matrix[ r , right - 1 ] - Matrix[ r , right ];
                for( var i = 0; i < margin; ++i ) {
                    var c         = right + i + 1;
                    var cosFactor = f * CosMap( i / margin , slope );
                    SetCell( r , c , cosFactor );
                }
            }

            //  TOP
            for( var c = 0; c < Matrix.ColumnCount; ++c ) {
                var f     = Matrix[ top , c ];
                var slope = Matrix[ top + 1 , c ] - Matrix[ top , c ];
                for( var r = top; r >= 0; --r ) {
                    var cosFactor = f * CosMap( ( top - r ) / margin , slope );
                    SetCell( r , c , cosFactor );
                }
            }

            //  BOTTOM
            for( var c = 0; c < Matrix.ColumnCount; ++c ) {
                var   f        = Matrix[ bottom , c ];
                var slope = Matrix[ bottom - 1 , c ] - Matrix[ bottom , c ];
                // The bottom band runs to the last row, whatever the margin, with the factor
                // argument (r - bottom) / margin.
                for( var r = bottom + 1; r < Matrix.RowCount; ++r ) {
                    var cosFactor = f * CosMap( ( r - bottom ) / margin , slope );
                    SetCell( r , c , cosFactor );
                }
            }
        }

        /// <summary>
        /// Dividing by the value at z = 0 makes every curve start at 1. Since atan keeps φ within
        /// ±π/2, cos φ &gt; 0 and the divisor stays in (0.5, 1]. Example: slope 0 reproduces
        /// CosMap, while slope 1 gives about 0.36 at z = 0.5 instead of 0.5. Every curve reaches 0
        /// at z = 1.
        /// </summary>
        public static double CosMap( double z , double slope ) => CosMapImpl( z , slope ) / CosMapImpl( 0 , slope );

        private static double CosMapImpl( double z , double slope )
        {
            var φ = Math.Atan( slope );
            // At z = 1 the cosine argument is π, so the result is 0 for any slope.
            return ( Math.Cos( ( Math.PI - φ ) * z + φ ) + 1 ) / 2.0;
        }

        /// <summary>
        /// Maps a northing to a row with row 0 at MaxY. Example: MinY 0, MaxY 1000, 100 rows and y
        /// = 250 give 100 × 0.75 = 75.
        /// </summary>
        private int GetRowAt( double y , bool roundUp )
        {
            var rawRow = RowCount * ( 1.0 - ( y - MinY ) / ( MaxY - MinY ) );

            return ( int )( roundUp ? Math.Ceiling( rawRow ) : Math.Floor( rawRow ) );
        }

        private int GetColumnAt( double x , bool roundUp )
        {
            // Example: x at MinX + 250 in a 1000-wide grid of 100 columns gives 25.
            var rawColumn = ColumnCount * ( x - MinX ) / ( MaxX - MinX );

            return ( int )( roundUp ? Math.Ceiling( rawColumn ) : Math.Floor( rawColumn ) );
        }

        /// <summary>
        /// Uses this grid's origin and steps with a tab delimiter and no transform, replaces Matrix
        /// with a rows×cols result, and returns this so the call can be chained. MinZ and MaxZ
        /// include file points that fell outside the grid.
        /// </summary>
        public GeoMatrix LoadXyz( string filePath , int rowCount , int columnCount )
        {
            Matrix = LoadXyz( filePath , rowCount , columnCount , MinX , MinY , XStep , YStep , out var maxZ , out var minZ , null , '\t' );
            MaxZ   = maxZ;
            MinZ   = minZ;
            return this;
        }

        public System.Collections.Generic.IEnumerable<double> AsEnumerable()
        {
            if( Matrix == null ) {
                // With no matrix, the error goes out through User.Tell and an empty sequence is
                // returned instead of throwing.
                User.Tell( "Missing source data for calculating palette for scale" , Events.Errors.MessageTypes.Error , false );
                return new System.Collections.Generic.List<double>();
            }

            return Matrix.Enumerate();
        }

        /// <summary>
        /// Returns a new grid in which every cell whose mask value is not exactly 1 becomes
        /// negative infinity; the mask must be at least as large as this grid.
        /// </summary>
        public GeoMatrix MergeMask( Matrix<float> mask , int margin = 0 ) // 1.0, where 1 is a hit  ( mask is calculated from mask file)
        {
            if( mask == null ) {
                return this;
            }
            if( Matrix == null ) {
                return new GeoMatrix( this , Matrix<double>.Build.Dense( RowCount , ColumnCount , ( _ , _ ) => double.NegativeInfinity ) );
            }

            // These belong to this instance and are updated inside the builder lambda, so this
            // grid's MinZ and MaxZ end up describing the kept cells. The returned grid computes
            // its own stats in its constructor.
            MinZ = double.MaxValue;
            MaxZ = double.MinValue;

            return new GeoMatrix( this ,


                Matrix<double>.Build.Dense( RowCount , ColumnCount ,
                ( r , c ) => {
                    if( mask[ r , c ] != 1 ) {
                        return double.NegativeInfinity;
                    }

                    var z = Matrix[ r , c ];
                    MinZ = Math.Min( MinZ , z );
                    MaxZ = Math.Max( MaxZ , z );
                    return z;
                } ) );
        }

        public void CalculateXYGradients( out GeoMatrix gradX , out GeoMatrix gradY , CancellationTokenSource canceller = null )
        {
            // Passes this grid's cell steps, its UTM zone and the optional canceller to
            // AnalyticSignalCalculator, which produces both gradient grids.
            var poc = new AnalyticSignalCalculator
            {
                BlockIncY = YStep ,
                BlockIncX = XStep ,
                UtmZone   = Region.NorthWest.Zone ,
                Canceller = canceller,
            };
            poc.CalculateGradientXY( this , out gradX , out gradY );
        }

        /// <summary>
        /// Unlike the forFft constructor, this makes each count even: odd counts go up by one, and
        /// then both take the larger. Example: 730 and 1000 at block 100 give 8 and 10 and then a
        /// 10×10 square. The extent stays at the region corners, and data is loaded and stats
        /// computed only when a path is given.
        /// </summary>
        public static GeoMatrix CreateFromRegion( GeoBounds region , double blockSize , string xyzInPath )
        {
            var rows = ( int )Math.Ceiling( region.UtmHeight / blockSize );
            var cols = ( int )Math.Ceiling( region.UtmWidth / blockSize );
            rows = rows % 2 == 1 ? rows + 1 : rows;
            cols = cols % 2 == 1 ? cols + 1 : cols;
            rows = Math.Max( rows , cols );
            cols = Math.Max( rows , cols );
            var minX = region.NorthWest.Easting;
            var minY = region.SouthEast.TrueNorthing;
            var maxX = region.SouthEast.Easting;
            var maxY = region.NorthWest.TrueNorthing;

            var gm = new GeoMatrix
            {
                Region  = region ,
                XStep   = blockSize ,
                YStep   = blockSize ,
                Matrix  = Matrix<double>.Build.Dense( rows , cols ) ,
                MinX    = minX ,
                MinY    = minY ,
                MaxX    = maxX ,
                MaxY    = maxY ,
            };

            if( !string.IsNullOrWhiteSpace( xyzInPath ) ) {
                gm.LoadXyz( xyzInPath , rows , cols );
                gm.CalculateStats();
            }

            return gm;
        }

        /// <summary>
        /// Each cell is the gradient magnitude times the cosine of the angle between the gradient
        /// direction and the light direction φ, which is the gradient projected onto the light. The
        /// two gradient grids must have matching sizes. The extent and steps come from the
        /// gradients, while Name, Region and Projection come from this grid.
        /// </summary>
        public GeoMatrix CreateIlluminationGeoMatrix( double angle , GeoMatrix gradX , GeoMatrix gradY )
        {
            var result = new GeoMatrix
            {
                Name       = Name ,
                MinX      = gradX.MinX ,
                MinY      = gradY.MinY ,
                MaxX      = gradX.MaxX ,
                MaxY      = gradY.MaxY ,
                XStep      = gradX.XStep ,
                YStep      = gradY.YStep ,
                Region     = Region ,
                Projection = this.Projection ,
            };

            // The light direction is -(angle + 90) degrees, wrapped and converted to radians
            // through the WrapAngle and DegToRad extensions. Example: angle 0 gives -90°, so a
            // gradient (0, -2) shades to 2 and a gradient (3, 0) shades to 0.
            var φ = ( ( angle + 90 ) * -1 ).WrapAngle( false ).DegToRad();

            var minZ       = double.MaxValue;
            var maxZ       = double.MinValue;
            var sumOfSquares = 0.0;
            double sum       = 0;

            var gx = gradX.Matrix;
            var gy = gradY.Matrix;
            result.Matrix = Matrix<double>.Build.Dense( gy.RowCount , gx.ColumnCount , ( i , j ) => {
                var φa = Math.Atan2( gy[ i , j ] , gx[ i , j ] );
                var v  = Math.Sqrt( Math.Pow( gx[ i , j ] , 2 ) + Math.Pow( gy[ i , j ] , 2 ) ) * Math.Cos( φa - φ );
                // NaN cells are left out of min, max and the sums, but infinite values are not
                // filtered.
                if( !double.IsNaN( v ) ) {
                    minZ = Math.Min( minZ , v );
                    maxZ = Math.Max( maxZ , v );
                    sumOfSquares += ( v * v );
                    sum          += v;
                }

                return v;
            } );
            // Count includes every cell, NaN ones too, so MeanZ divides the finite sum by the full
            // cell count.
            result.Count      = gy.RowCount * gx.ColumnCount;
            result.MaxZ       = maxZ;
            result.MinZ       = minZ;
            result.MeanZ      = sum / result.Count;
            result.SumOfSquareZ = sumOfSquares;
            result.Sum        = sum;
            // The no-argument overload reads the MeanZ set just above.
            result.CalculateSumOfDifferencesSquared();

            return result;
        }

        /// <summary>
        /// Builds a 0/1 mask the size of this grid by stamping a disk around each file point that
        /// lies in region; the z field is ignored. Each line must split into exactly three fields,
        /// and a line that fails to parse or to stamp is skipped.
        /// </summary>
        public Matrix<float> CreateMaskMatrixFromXyzFile( string filePath , double maskRadius , GeoBounds region , char delimiter = '\t' )
        {
            if( string.IsNullOrWhiteSpace( filePath ) ) {
                return null;
            }

            var result = Matrix<float>.Build.Dense( RowCount , ColumnCount );
            var rows   = RowCount;
            var cols   = ColumnCount;
            var w      = Math.Max( 1 , ( int )( 2 * maskRadius / XStep ) );
            var h      = Math.Max( 1 , ( int )( 2 * maskRadius / YStep ) );
            // An even size is raised by one and an odd size is kept. Example: radius 200 and step
            // 100 give 4, which becomes 5, with centre 2.
            w -= ( w % 2 ) - 1; // make the w,h odd
            h -= ( h % 2 ) - 1;

            var cx       = w >> 1;
            var cy       = h >> 1;
            // With equal steps, hs is the squared radius in cells, so for w = 5 the cells with dx²
            // + dy² ≤ 4 are 1. With unequal steps the product cx·cy is used.
            var hs       = cx * cy;
            var maskCell = Matrix<float>.Build.Dense( h , w , ( row , col ) => ( col - cx ) * ( col - cx ) + ( row - cy ) * ( row - cy ) <= hs ? 1.0f : 0.0f );
            using( var input = new StreamReader( filePath ) ) {
                while( !input.EndOfStream ) {
                    var line = input.ReadLine();
                    if( line == null ) {
                        continue;
                    }

                    var parts = line.Split( delimiter );
                    if( parts.Length != 3 ) {
                        continue;
                    }

                    try {
                        var rawX = double.Parse( parts[ 0 ] , CultureInfo.InvariantCulture );
                        var rawY = double.Parse( parts[ 1 ] , CultureInfo.InvariantCulture );
                        // Indices come from the ceiling of the offset, with rows growing with
                        // northing like LoadXyz.
                        var x    = ( int )Math.Ceiling( ( rawX - MinX ) / XStep );
                        var y    = ( int )Math.Ceiling( ( rawY - MinY ) / YStep );
                        if( !region.Contains( new GeoPoint( region.UtmZone , rawX , rawY ) ) ) {
                            continue;
                        }

                        // px and py are the stamp's top-left corner. A negative corner skips the
                        // disk's first -px columns and shortens it. Example: x = 1 and cx = 2 give
                        // px = -1, sx = 1 and dx = 4, so disk columns 1–4 land on grid columns
                        // 0–3.
                        var px = x - cx;
                        var py = y - cy;
                        var sx = px < 0 ? -px : 0;
                        var sy = py < 0 ? -py : 0;
                        var dx = px < 0 ? w + px : Math.Min( w , cols - px );
                        var dy = py < 0 ? h + py : Math.Min( h , rows - py );

                        px = Math.Max( 0 , px );
                        py = Math.Max( 0 , py );

                        if( sy < 0 || dy < 0 || sx < 0 || dx < 0 ) {
                            continue;
                        }

                        var sm = maskCell.SubMatrix( sy , dy , sx , dx );
                        SetSubMatrix( result , px , py , sm );
                    }
                    catch( Exception ) {
                        continue;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Same stamping as the overload above, but a point is kept only when IsBetween accepts its
        /// coordinates against bounds pulled in by two radii from this grid's own extent on every
        /// side.
        /// </summary>
        public Matrix<float> CreateMaskMatrixFromXyzFile( string filePath , double maskRadius , char delimiter = '\t' )
        {
            if( string.IsNullOrWhiteSpace( filePath ) ) {
                return null;
            }

            var result = Matrix<float>.Build.Dense( RowCount , ColumnCount );
            var rows   = RowCount;
            var cols   = ColumnCount;
            var w      = Math.Max( 1 , ( int )( 2 * maskRadius / XStep ) );
            var h      = Math.Max( 1 , ( int )( 2 * maskRadius / YStep ) );
            w -= ( w % 2 ) - 1;
            h -= ( h % 2 ) - 1;

            var cx  = w >> 1;
            var cy  = h >> 1;
            var hs  = cx * cy;
            var msk = Matrix<float>.Build.Dense( h , w , ( row , col ) => ( col - cx ) * ( col - cx ) + ( row - cy ) * ( row - cy ) <= hs ? 1 : 0 );
            using( var input = new StreamReader( filePath ) ) {
                while( !input.EndOfStream ) {
                    var line = input.ReadLine();
                    if( line == null ) {
                        continue;
                    }

                    var parts = line.Split( delimiter );
                    if( parts.Length != 3 ) {
                        continue;
                    }

                    try {
                        var rawX = double.Parse( parts[ 0 ] , CultureInfo.InvariantCulture );
                        var rawY = double.Parse( parts[ 1 ] , CultureInfo.InvariantCulture );
                        var x    = ( int )Math.Ceiling( ( rawX - MinX ) / XStep );
                        var y    = ( int )Math.Ceiling( ( rawY - MinY ) / YStep );
                        if( !rawX.IsBetween( MinX + maskRadius * 2 , MaxX - maskRadius * 2 ) ) {
                            continue;
                        }

                        if( !rawY.IsBetween( MinY + maskRadius * 2 , MaxY - maskRadius * 2 ) ) {
                            continue;
                        }

                        var px = x - cx;
                        var py = y - cy;
                        var sx = px < 0 ? -px : 0;
                        var sy = py < 0 ? -py : 0;
                        var dx = px < 0 ? w + px : Math.Min( w , cols - px );
                        var dy = py < 0 ? h + py : Math.Min( h , rows - py );
                        px = Math.Max( 0 , px );
                        py = Math.Max( 0 , py );
                        if( sy < 0 || dy < 0 || sx < 0 || dx < 0 ) {
                            continue;
                        }

                        var sm = msk.SubMatrix( sy , dy , sx , dx );
                        SetSubMatrix( result , px , py , sm );
                    }
                    catch( Exception ) {
                        continue;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// px is a column offset and py a row offset. Only source cells equal to 1 are written, so
        /// overlapping disks combine and existing 1s are never cleared; the caller must keep the
        /// block inside mtx.
        /// </summary>
        private static void SetSubMatrix( Matrix<float> mtx , int px , int py , Matrix<float> cnvMtx )
        {
            var cols = cnvMtx.ColumnCount;
            var rows = cnvMtx.RowCount;
            for( var x = 0; x < cols; ++x ) {
                for( var y = 0; y < rows; ++y ) {
                    if( cnvMtx[ y , x ] == 1 ) {
                        mtx[ py + y , px + x ] = 1.0f;
                    }
                }
            }
        }

        public void Add( double z )
        {
            // Infinite cells stay infinite, and stats are recomputed from the shifted values.
            Matrix += z;
            CalculateStats();
        }

        public void Subtract( double z )
        {
            Matrix -= z;
            CalculateStats();
        }

        /// <summary>
        /// Sets val wherever r &lt; margin or r &gt; RowCount - margin, and the same for columns.
        /// Example: 10 rows with margin 2 set rows 0, 1 and 9.
        /// </summary>
        public static void SetMargin( Matrix<float> mtx , int margin , float val )
        {
            for( var r = 0; r < mtx.RowCount; ++r ) {
                for( var c = 0; c < mtx.ColumnCount; ++c ) {
                    if( r >= margin && r <= mtx.RowCount - margin && c >= margin && c <= mtx.ColumnCount - margin ) {
                        continue; // leave them alone
                    }

                    mtx[ r , c ] = val;
                }
            }
        }

        /// <summary>
        /// Replaces the data with a zero-filled square whose side is the larger of the counts made
        /// odd, while the bounds are left as they were. Example: 10 columns and 7 rows give 11×11.
        /// </summary>
        public void InitSquareOddMatrix()
        {
            var w = ColumnCount % 2 == 1 ? ColumnCount : ColumnCount + 1;
            var h = RowCount % 2 == 1 ? RowCount : RowCount + 1;
            var size = Math.Max( w , h );
            Matrix = Matrix<double>.Build.Dense( size , size );
        }

        public void CalculateStats()
        {
            Sum   = 0;
            Count = 0;
            SumOfSquareZ = 0;

            // If no cell is finite, MaxZ and MinZ keep these sentinels and MeanZ becomes 0.
            MaxZ = double.MinValue;
            MinZ = double.MaxValue;

            for( var r = 0; r < Matrix.RowCount; ++r ) {
                for( var c = 0; c < Matrix.ColumnCount; ++c ) {
                    var f = Matrix[ r , c ];
                    if( double.IsNegativeInfinity( f ) ) {
                        ++NegativeInfinityCount;
                        continue;
                    }

                    if( double.IsPositiveInfinity( f ) ) {
                        ++PositiveInfinityCount;
                        continue;
                    }

                    if( double.IsNaN( f ) ) {
                        ++NanCount;
                        continue;
                    }

                    MaxZ          =  Math.Max( MaxZ , f );
                    MinZ          =  Math.Min( MinZ , f );
                    SumOfSquareZ += f * f;
                    Sum          += f;
                    ++Count;
                }
            }

            MeanZ = Count == 0 ? 0 : Sum / Count;
            // A second pass is needed because the squared deviations depend on the mean from the
            // first pass.
            SumOfDifferencesSquared = CalculateSumOfDifferencesSquared( MeanZ );
        }

        /// <summary>
        /// Relies on MeanZ already being set, either by CalculateStats or by the caller.
        /// </summary>
        public double CalculateSumOfDifferencesSquared()
        {
            SumOfDifferencesSquared = CalculateSumOfDifferencesSquared( MeanZ );
            return SumOfDifferencesSquared;
        }

        /// <summary>
        /// Only finite cells count, and an all-infinite grid gives 0.
        /// </summary>
        public double CalculateSumOfDifferencesSquared( double mean ) => Matrix.Enumerate().Where( double.IsFinite ).Sum( el => Math.Pow( el - mean , 2 ) );

        /// <summary>
        /// Every cell starts at negative infinity to mark it as having no data. Each point goes to
        /// its nearest cell by rounding half up, and offsets below the minimum clamp to 0. Example:
        /// minX 1000, step 100 and x = 1260 give floor(3.1) = 3, while x = 1240 gives 2. A later
        /// point in the same cell overwrites an earlier one. zTransform changes only the stored
        /// value, while minZ and maxZ track the raw z of every parsed line, including lines that
        /// fall outside the grid.
        /// </summary>
        public Matrix<double> LoadXyz( string filePath , int rows , int cols , double minX , double minY , double stepX , double stepY , out double maxZ , out double minZ , ZTransformDelegate zTransform = null , char delimiter = '\t' )
        {
            minZ = double.MaxValue;
            maxZ = double.MinValue;
            var result = Matrix<double>.Build.Dense( rows , cols , ( x , y ) => double.NegativeInfinity );
            using( var sr = new StreamReader( filePath ) ) {
                while( !sr.EndOfStream ) {
                    var parts = sr.ReadLine()?.Split( delimiter );
                    if( parts == null || parts.Length != 3 ) {
                        continue;
                    }

                    try {
                        var x = double.Parse( parts[ 0 ] , CultureInfo.InvariantCulture );
                        var y = double.Parse( parts[ 1 ] , CultureInfo.InvariantCulture );
                        var z = double.Parse( parts[ 2 ] , CultureInfo.InvariantCulture );
                        if( !z.IsNaN() ) {
                            minZ = Math.Min( minZ , z );
                            maxZ = Math.Max( maxZ , z );
                        }
                        var _x = Math.Max( 0 , x - minX );
                        var r = ( int )Math.Floor( Math.Max( 0 , y - minY ) / stepY + 0.5 );
                        var c = ( int )Math.Floor( _x / stepX + 0.5 );
                        if( r < rows && c < cols && r >= 0 && c >= 0 ) {
                            result[ r , c ] = zTransform != null ? zTransform( z ) : z;
                        }
                    }
                    catch( Exception ) {
                        // ignored
                    }
                }
            }
            result.Exists( e => e.IsNaN() , Zeros.Include );
            return result;
        }

        /// <summary>
        /// Writes one line per finite cell, using MinX + column·XStep and MinY + row·YStep, so row
        /// 0 is MinY as in LoadXyz. The default delimiter is a comma, so reading the file back with
        /// LoadXyz needs ',' passed. The numbers are formatted by string interpolation, which
        /// follows the current culture.
        /// </summary>
        public void SaveToXyzFile( string filePath , string delimiter = "," )
        {
            using( var writer = new StreamWriter( filePath ) ) {
                for( var i = 0; i < Matrix.RowCount; ++i ) {
                    for( var j = 0; j < Matrix.ColumnCount; ++j ) {
                        var x = MinX + j * XStep;
                        var y = MinY + i * YStep;
                        var z = Matrix[ i , j ];

                        if( z.IsNaN() || double.IsInfinity( z ) ) {
                            continue;
                        }

                        writer.Write( $"{x}{delimiter}{y}{delimiter}{z}\n" );
                    }
                }
                writer.Close();
            }
        }
    }
}
