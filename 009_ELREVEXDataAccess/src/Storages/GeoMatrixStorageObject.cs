/*
 * Turns a GeoMatrix into compact JSON and back, storing its matrix cells as one base64 string of
 * doubles in row-major order instead of as JSON arrays. GeoMatrixToJson fills this instance's
 * properties from the given object and clears the matrix on that object just long enough to
 * serialize this whole instance. GeoMatrixFromJson deserializes such an instance, decodes the
 * bytes into a new dense matrix sized by the stored row and column counts, and attaches it to the
 * embedded GeoMatrix. Any failure there is logged and yields null.
 */
using MathNet.Numerics.LinearAlgebra;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Geodesy;
using ELREVEX.Infrastructure.Logging;
using Newtonsoft.Json;
using System;

namespace ELREVEX.DataAccess.Storages
{
    public class GeoMatrixStorageObject
    {
        public GeoMatrixStorageObject()
        {
        }

        public GeoMatrix? GeoMatrix { get; set; }

        public string? B64Matrix { get; set; }

        public int RowCount { get; set; }

        public int ColumnCount { get; set; }

        /// <summary>
        /// A null input gives an empty string. Otherwise this instance keeps a reference to the
        /// given object, so each call overwrites the state left by the one before.
        /// </summary>
        public string GeoMatrixToJson(GeoMatrix? gm)
        {
            if (gm is null)
            {
                return "";
            }
            GeoMatrix = gm;
            var matrix = GeoMatrix.Matrix;
            if (GeoMatrix.Matrix is not null)
            {
                var columns = GeoMatrix.Matrix.ColumnCount;
                // Each cell takes eight bytes: a 2 x 3 matrix needs 48 bytes, which encode to 64
                // base64 characters.
                var bytes = new Span<byte>(new byte[GeoMatrix.Matrix.RowCount * columns * sizeof(double)]);
                for (var i = 0; i < GeoMatrix.Matrix.RowCount; i++)
                {
                    for (var j = 0; j < columns; j++)
                    {
                        // Cell (i, j) lands at offset (i * columns + j) * 8, so in the 2 x 3 case
                        // cell (1, 2) starts at byte 40. Bytes are written in this machine's
                        // order, and the reader must use the same order.
                        BitConverter.TryWriteBytes(bytes.Slice((i * columns + j) * sizeof(double)), GeoMatrix.Matrix[i, j]);
                    }
                }
                var b64Matrix = Convert.ToBase64String(bytes);
                b64Matrix.IsNullOrEmpty();

                RowCount = GeoMatrix.RowCount;
                ColumnCount = GeoMatrix.ColumnCount;
                // Clearing the matrix keeps the serializer from writing it out cell by cell; it is
                // put back on the caller's object once the text has been written.
                GeoMatrix.Matrix = null;
                B64Matrix = b64Matrix;
            }
            B64Matrix.IsNullOrEmpty();

            var json = JsonConvert.SerializeObject(this, Formatting.None);
            GeoMatrix.Matrix = matrix;
            return json;
        }

        public static GeoMatrix? GeoMatrixFromJson(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            try
            {
                var storageObject = JsonConvert.DeserializeObject<GeoMatrixStorageObject>(json);
                var jGm = storageObject.GeoMatrix;
                var columns = storageObject.ColumnCount;

                if (storageObject.B64Matrix.IsNullOrEmpty())
                {
                    storageObject.B64Matrix = "";
                }
                var bytes = Convert.FromBase64String(storageObject.B64Matrix);
                var newMatrix =
                    Matrix<double>.Build
                        .Dense(storageObject.RowCount, columns);
                // Loop bounds come from the stored counts, as the embedded object's matrix was
                // cleared when written; a mismatch with the byte length throws and ends up in the
                // catch.
                for (var i = 0; i < storageObject.RowCount; i++)
                {
                    for (var j = 0; j < columns; j++)
                    {
                        var value = BitConverter.ToDouble(bytes, (i * columns + j) * sizeof(double));
                        newMatrix[i, j] = value;
                    }
                }
                jGm.Matrix = newMatrix;
                return jGm;
            }
            catch (Exception e)
            {
                Logger.WriteLine("Exception: " + e.StackTrace + " - " + e.Message, LogCategory.Critical);
            }
            return default;
        }
    }
}
