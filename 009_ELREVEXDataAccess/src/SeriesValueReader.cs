/*
 * Presents a sequence of SeriesValueVO objects as the rows of an IDataReader, so a consumer such
 * as SqlBulkCopy can pull them one at a time without a table being built first. Read moves the one
 * enumerator taken in the constructor, and every getter reads that enumerator's current element,
 * so values are meaningful only after Read has returned true. The typed getters unbox what
 * GetValue returns, and members that these three columns don't need throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.DataAccess
{
    /// <summary>
    /// Forward-only reader over series values for SqlBulkCopy, with the columns DevReadingId,
    /// SeriesId and Value at ordinals 0, 1 and 2. A NaN value is read as DBNull.
    /// </summary>
    public class SeriesValueReader : IDataReader
    {
        private static readonly string[] _names = { "DevReadingId", "SeriesId", "Value" };
        private static readonly Type[] _types = { typeof(int), typeof(int), typeof(double) };
        private readonly IEnumerator<SeriesValueVO> _values;

        public SeriesValueReader(IEnumerable<SeriesValueVO> values)
        {
            // The enumerator is taken once here, so the sequence is walked a single time, forward
            // only, and never reset.
            _values = values.GetEnumerator();
        }

        public int FieldCount => _names.Length;
        public bool IsClosed { get; private set; }
        public int Depth => 0;
        public int RecordsAffected => -1;

        /// <summary>
        /// After Close this returns false without calling MoveNext, so the enumerator is not
        /// advanced any further.
        /// </summary>
        public bool Read() => !IsClosed && _values.MoveNext();

        public object GetValue(int i)
        {
            var value = _values.Current;
            return i switch
            {
                0 => value.DevReadingId,
                1 => value.SeriesId,
                2 => SQLUtils.DoubleOrDBNull(value.Value),
                _ => throw new IndexOutOfRangeException(nameof(i))
            };
        }

        public int GetValues(object[] values)
        {
            // Fills at most FieldCount slots: a 5-slot array gets 3 values and 3 is returned,
            // while a 2-slot array gets only DevReadingId and SeriesId.
            var count = Math.Min(values.Length, FieldCount);
            for (var i = 0; i < count; i++)
            {
                values[i] = GetValue(i);
            }

            return count;
        }

        public bool IsDBNull(int i) => GetValue(i) == DBNull.Value;
        public string GetName(int i) => _names[i];
        /// <summary>
        /// Gives -1 for an unknown or differently cased name, and the string indexer passes that to
        /// GetValue, where it reaches the throwing default arm.
        /// </summary>
        public int GetOrdinal(string name) => Array.IndexOf(_names, name);
        public Type GetFieldType(int i) => _types[i];
        public string GetDataTypeName(int i) => _types[i].Name;
        public object this[int i] => GetValue(i);
        public object this[string name] => GetValue(GetOrdinal(name));
        public int GetInt32(int i) => (int)GetValue(i);
        /// <summary>
        /// Column 2 holds a boxed double or DBNull.Value, so unboxing here throws
        /// InvalidCastException for a DBNull value, and also for the int columns.
        /// </summary>
        public double GetDouble(int i) => (double)GetValue(i);
        public bool NextResult() => false;

        public void Close()
        {
            IsClosed = true;
        }

        public void Dispose()
        {
            // Closing first makes a later Read return false instead of calling MoveNext on the
            // disposed enumerator.
            Close();
            _values.Dispose();
        }

        public DataTable GetSchemaTable() => throw new NotSupportedException();
        public bool GetBoolean(int i) => throw new NotSupportedException();
        public byte GetByte(int i) => throw new NotSupportedException();
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => throw new NotSupportedException();
        public char GetChar(int i) => throw new NotSupportedException();
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => throw new NotSupportedException();
        public IDataReader GetData(int i) => throw new NotSupportedException();
        public DateTime GetDateTime(int i) => throw new NotSupportedException();
        public decimal GetDecimal(int i) => throw new NotSupportedException();
        public float GetFloat(int i) => throw new NotSupportedException();
        public Guid GetGuid(int i) => throw new NotSupportedException();
        public short GetInt16(int i) => throw new NotSupportedException();
        public long GetInt64(int i) => (int)GetValue(i);
        public string GetString(int i) => throw new NotSupportedException();
    }
}
