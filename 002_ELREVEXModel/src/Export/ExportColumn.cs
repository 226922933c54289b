/*
 * Describes one column of a tabular export: its header, format and width, the source table it
 * reads from, and whether it is queried, calculated or treated as an error flag. The two delegate
 * properties are marked XmlIgnore, so a serialized column keeps only its plain settings.
 * ExportColumnList matches saved columns to freshly built ones by Header and overlays the saved
 * settings through Copy. UniqueColumnName falls back to ColumnName whenever no explicit name has
 * been set.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Model.Export
{
    [Serializable, DebuggerDisplay("Header = {" + nameof(Header) + "}")]
    public class ExportColumn
    {
        /// <summary>
        /// Backing field for UniqueColumnName; null or empty means the getter returns ColumnName
        /// instead.
        /// </summary>
        private string _uniqueColumnName;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances before it
        /// fills in the public properties.
        /// </summary>
        public ExportColumn()
        {
        }

        public ExportColumn(int columnId, string header, string format, int width = 0, bool isShown = true,
                            bool allowCorrection = false, string sourceTable = SourceTables.MagReading,
                            bool isCalculated = false, string uniqueColumnName = "", bool forceInQuery = false, bool isErrorFlag = false)
        {
            ColumnId = columnId;
            // ColumnName is the header with its spaces removed, e.g. "Reading Date" becomes
            // "ReadingDate".
            ColumnName = header.Replace(" ", "");
            UniqueColumnName = uniqueColumnName;
            SourceTable = sourceTable;
            Header = header;
            // A column is never narrower than its header: "Total Gradient" is 14 characters, so a
            // requested width of 13 becomes 14.
            Width = Math.Max(width, Header.Length);
            IsInStructure = (s => true);
            IsShown = isShown;
            ForceInQuery = forceInQuery;
            IsErrorFlag = isErrorFlag;
            Format = format;
            AllowCorrection = allowCorrection;
            IsCalculated = isCalculated;
        }
        
        /// <summary>
        /// A column is queried if it is forced, or if it is shown and not calculated; a hidden
        /// column is left out unless ForceInQuery is set.
        /// </summary>
        [XmlIgnore]
        public bool IsInQuery => ForceInQuery || (IsShown && !IsCalculated);
        public string SourceTable { get; set; } = SourceTables.MagReading;
        public bool ForceInQuery { get; set; }
        public bool IsErrorFlag { get; set; } 
        [XmlIgnore] public MagStructureFilterDelegate IsInStructure { get; set; } = s => true;
        public Sensor Sensor { get; set; }
        public string ColumnName { get; set; }
        public ExportColumn SourceColumn { get; set; }
        public int ColumnId { get; set; } = -1;
        /// <summary>
        /// Setting this to null or "" restores the fallback to ColumnName, so reading it back may
        /// not return the value just assigned.
        /// </summary>
        public string UniqueColumnName
        {
            get
            {
                if (!string.IsNullOrEmpty(_uniqueColumnName))
                {
                    return _uniqueColumnName;
                }
                       
                return ColumnName;
            }
            set
            {
                _uniqueColumnName = value;
            }
        }

        public bool HasEmbeddedTableAlias { get; set; }

        public string Header { get; set; }
        public int Width { get; set; }
        public string Format { get; set; } = "";
        public bool IsShown { get; set; } = true;
        public bool AllowCorrection { get; set; }
        public bool IsCalculated { get; set; }

        [XmlIgnore]
        public ColumnCalculationDelegate ColumnCalculator { get; set; }

        /// <summary>
        /// Overwrites this column's settings with those of col and returns this. Header is never
        /// copied. The delegates are copied only when copyDelegates is true, so a column read from
        /// XML, which has no calculator, does not wipe out the delegates set on this column.
        /// </summary>
        public ExportColumn Copy(ExportColumn col, bool copyDelegates)
        {
            ColumnId = col.ColumnId;
            ColumnName = col.ColumnName;
            UniqueColumnName = col.UniqueColumnName;
            SourceColumn = col.SourceColumn;
            SourceTable = col.SourceTable;
            // The width is clamped against this column's own Header, not col's, so Header must
            // already be set.
            Width = Math.Max(col.Width, Header.Length);
            if (copyDelegates)
            {
                IsInStructure = col.IsInStructure;
                ColumnCalculator = col.ColumnCalculator;
            }
            IsShown = col.IsShown;
            Format = col.Format;
            AllowCorrection = col.AllowCorrection;
            SourceTable = col.SourceTable;
            IsCalculated = col.IsCalculated;
            ForceInQuery = col.ForceInQuery;
            IsErrorFlag = col.IsErrorFlag;
            Sensor = col.Sensor;
            return this;
        }
    }
}
