/*
 * Builds, saves and loads the ordered list of export columns for a MagStructure. InitColumnList
 * clears the list and appends groups in a fixed order: reading date and time, gradients,
 * per-sensor columns grouped by sensor type, and finally metadata. One counter is passed by ref
 * through every group, so ColumnIds run 0, 1, 2, … in list order. Load first rebuilds that default
 * list and then overlays settings from the XML file by matching headers. As a result, saved
 * columns the structure no longer has are dropped, and new columns keep their defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Mag;

namespace ELREVEX.Model.Export
{
    [Serializable]
    public class ExportColumnList : List<ExportColumn>
    {
        /// <summary>
        /// Used as the UniqueColumnName of the Reading Time column.
        /// </summary>
        public const string MagReadingTimeColumnName = "ReadingTime";

        /// <summary>
        /// File name used by both Save and Load; because it is relative, it resolves against the
        /// current working directory.
        /// </summary>
        [XmlAttribute]
        public string ExportColumnListFileName = "ExportColumnList.version.1.2.xml";

        public ExportColumnList()
        {
        }

        public ExportColumnList(IEnumerable<ExportColumn> columnList)
        {
            Clear();
            AddRange(columnList);
        }

        /// <summary>
        /// Returns this so calls can be chained. Example: a structure with only a total gradient
        /// and one Mag sensor at SlotId 1 that is not a VectorMag gives ids 0–1 for reading date
        /// and time, 2 for the total gradient, 3–6 for the sensor's four columns and 7–14 for the
        /// eight metadata columns.
        /// </summary>
        public ExportColumnList InitColumnList(MagStructure struc)
        {
            Clear();
            var columnId = 0;
            AddReadingColumns(ref columnId);
            AddGradientColumns(struc, ref columnId);

            // Sensor groups follow this order of types; within a type, sensors keep their order in
            // SensorList.
            foreach (var sensor in struc.SensorList.Where(s => s.Type == SensorType.Mag)) AddMagSensorColumns(struc.MagType, sensor, ref columnId);
            foreach (var sensor in struc.SensorList.Where(s => s.Type == SensorType.Altimeter)) AddAltimeterColumns(sensor, ref columnId);
            foreach (var sensor in struc.SensorList.Where(s => s.Type == SensorType.Pressure)) AddPressureColumns(sensor, ref columnId);
            foreach (var sensor in struc.SensorList.Where(s => s.Type == SensorType.FluxGateMag)) AddFluxGateColumns(sensor, ref columnId);
            foreach (var sensor in struc.SensorList.Where(s => s.Type == SensorType.FluxGateMag)) { }
            foreach (var sensor in struc.SensorList.Where(s => s.Type == SensorType.Imu)) AddImuColumns(sensor, ref columnId);
            foreach (var sensor in struc.SensorList.Where(s => s.Type == SensorType.Tilt)) AddTiltColumns(sensor, ref columnId);
            AddMetaDataColumns(ref columnId);

            return this;
        }

        /// <summary>
        /// Adds at most one column per gradient flag, always in the order total, horizontal,
        /// vertical, longitudinal, and only for flags the structure sets.
        /// </summary>
        private void AddGradientColumns(MagStructure struc, ref int colNum)
        {
            if (struc.HasTotalGradient)
                Add(new ExportColumn(colNum++, "Total Gradient", "F4", 13, true, false, SourceTables.MagReading, isCalculated: false));
            if (struc.HasHorizontalGradient)
                Add(new ExportColumn(colNum++, "Horizontal Gradient", "F4", 13, true, false, SourceTables.MagReading, isCalculated: false));
            if (struc.HasVerticalGradient)
                Add(new ExportColumn(colNum++, "Vertical Gradient", "F4", 13, true, false, SourceTables.MagReading, isCalculated: false));
            if (struc.HasLongitudinalGradient)
                Add(new ExportColumn(colNum++, "Longitudinal Gradient", "F4", 13, true, false, SourceTables.MagReading, isCalculated: false));
        }

        /// <summary>
        /// Reading ID and Error pass width 0, so their width becomes the header length. Line Name
        /// and the marker columns name "SL" and "ELLEDEX" as their source tables instead of a
        /// SourceTables constant.
        /// </summary>
        private void AddMetaDataColumns(ref int columnId)
        {
            Add(new ExportColumn(columnId++, "Reading ID", "F0", 0, true));
            Add(new ExportColumn(columnId++, "System Date", "dd-MMM-yyyy", 14, true, false, SourceTables.MagReading, false, "SystemDate"));
            Add(new ExportColumn(columnId++, "System Time", "HH:mm:ss.fff", 15, true, false, SourceTables.MagReading, false, "SystemTime"));
            Add(new ExportColumn(columnId++, "Line Name", "ESCAPE", 35, true, false, "SL", false) );
            Add(new ExportColumn(columnId++, "Marker", "ESCAPE", 55, true, false, "ELLEDEX", false));
            Add(new ExportColumn(columnId++, "Marker Date", "dd-MMM-yyyy", 14, true, false, "ELLEDEX", false, "MarkerDate"));
            Add(new ExportColumn(columnId++, "Marker Time", "HH:mm:ss.fff", 15, true, false, "ELLEDEX", false, "MarkerTime"));
            Add(new ExportColumn(columnId++, "Error", "ERR", 0, true));
        }

        /// <summary>
        /// Each column carries its Sensor, so columns from two tilt sensors can be told apart even
        /// though their headers are identical.
        /// </summary>
        private void AddTiltColumns(Sensor sensor, ref int columnId)
        {
            Add(new ExportColumn(columnId++, "Pitch", "F2", 7) { Sensor = sensor });
            Add(new ExportColumn(columnId++, "Roll", "F2", 7) { Sensor = sensor });
            Add(new ExportColumn(columnId++, "Heading", "F2", 0) { Sensor = sensor });
           
        }

        private void AddImuColumns(Sensor sensor, ref int colNum)
        {
        }

        private void AddFluxGateColumns(Sensor sensor, ref int i)
        {
            Add(new ExportColumn(i++, "Flux Gate X", "F2", 10) { Sensor = sensor });
            Add(new ExportColumn(i++, "Flux Gate Y", "F2", 10) { Sensor = sensor });
            Add(new ExportColumn(i++, "Flux Gate Z", "F2", 10) { Sensor = sensor });
            Add(new ExportColumn(i++, "Flux Gate Total", "F2", 10) { Sensor = sensor });
        }

        private void AddPressureColumns(Sensor sensor, ref int columnId)
        {
            // Trim drops the leading space when SlotString is empty: "" gives " Depth", which
            // becomes "Depth". Two sensors with the same SlotString give the same header, and Copy
            // then matches both to the same saved column.
            var header = $"{sensor.SlotString} Depth".Trim();
            Add(new ExportColumn(columnId++, header, "F1", 8) { Sensor = sensor });
        }

        private void AddAltimeterColumns(Sensor sensor, ref int columnId)
        {
            string header = $"{sensor.SlotString} Altitude".Trim();
            Add(new ExportColumn(columnId++, header, "F1", 0) { Sensor = sensor });
        }

        private void AddReadingColumns(ref int columnId)
        {
            Add(new ExportColumn(columnId++, "Reading Date", "dd-MMM-yyyy", 14, true, false, SourceTables.MagReading, false, "ReadingDate"));
            // Reading Time is the only column here built with forceInQuery true, so it stays in
            // the query even if the user hides it.
            Add(new ExportColumn(columnId++, "Reading Time", "HH:mm:ss.fff", 15, true, false, SourceTables.MagReading, false, MagReadingTimeColumnName, true));
        }

        /// <summary>
        /// Returns a new list that holds the same column instances, not copies. Columns whose
        /// IsInStructure is null are left out.
        /// </summary>
        public ExportColumnList WhereIsInStructure(MagStructure stru)
        {
            return
                new ExportColumnList(
                    this.Where(c => (c.IsInStructure != null) && c.IsInStructure(stru)));
        }

        protected void AddFluxGateMagSensorColumns(Sensor sensor, ref int i)
        {
            Add(new ExportColumn(i++, "Flux Gate X", "F2", 10) {Sensor = sensor});
            Add(new ExportColumn(i++, "Flux Gate Y", "F2", 10) {Sensor = sensor});
            Add(new ExportColumn(i++, "Flux Gate Z", "F2", 10) {Sensor = sensor});
            Add(new ExportColumn(i++, "Flux Gate Total", "F2", 10) {Sensor = sensor});
        }

        /// <summary>
        /// A VectorMag sensor gets 2 columns: Field, which allows correction, and Measurement Time.
        /// Other types also get Signal Strength and the Gradient Condition error flag, for 4
        /// columns. A gradiometer's slot-0 sensor adds three error-flag columns plus Leak, for 8.
        /// </summary>
        protected void AddMagSensorColumns(MagType magType, Sensor sensor, ref int i)
        {
            var label = sensor.SlotString;

            Add(new ExportColumn(i++, $"{label} Field",  "F3", 13, true, true) { Sensor = sensor });
            Add(new ExportColumn(i++, $"{label} Measurement Time", "F0", 0) { Sensor = sensor });
            if (magType != MagType.VectorMag)
            {
                Add(new ExportColumn(i++, $"{label} Signal Strength",  "F0", 0) { Sensor = sensor });
                // Positional arguments: shown, no correction, MagReading table, not calculated,
                // empty unique name (so ColumnName is used), not forced, and marked as an error
                // flag.
                Add(new ExportColumn(i++, $"{label} Gradient Condition",  "X",  0, true, false, SourceTables.MagReading, false, "", false, true) { Sensor = sensor });
                
            }
            if (sensor.SlotId == 0 && magType == MagType.Gradiometer)
            {
                Add(new ExportColumn(i++, "Weak Signal", "X", 0, true, false, SourceTables.MagReading, false, "", false, true) { Sensor = sensor });
                Add(new ExportColumn(i++, "Poor Reading", "X", 0, true, false, SourceTables.MagReading, false, "", false, true) { Sensor = sensor });
                Add(new ExportColumn(i++, "Instrument Mistuned", "X", 0, true, false, SourceTables.MagReading, false, "", false, true) { Sensor = sensor });
                Add(new ExportColumn(i++, "Leak", "", 0, isErrorFlag: false) { Sensor = sensor });
            }
        }

        /// <summary>
        /// Any existing file is deleted first, because FileMode.OpenOrCreate on a longer existing
        /// file would leave its old trailing bytes after the new XML.
        /// </summary>
        public void Save()
        {
            var filename = ExportColumnListFileName;
            try
            {
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                using (var fs = new FileStream(filename, FileMode.OpenOrCreate))
                {
                    var xs = new XmlSerializer(GetType());
                    xs.Serialize(fs, this);
                    fs.Flush();
                }
            }
            catch
            {
                // Every failure, whether in the delete, the open or the serialization, is caught
                // here and reported only through this message box.
                MessageBox.Show("Could not save export column list to" + filename, "Error saving settings");
            }
        }

        /// <summary>
        /// Falls back to the default columns when the file is missing and also when any exception
        /// occurs, such as an I/O error or malformed XML.
        /// </summary>
        public void Load(MagStructure struc)
        {
            try
            {
                if (!File.Exists(ExportColumnListFileName))
                {
                    InitColumnList(struc);
                    return;
                }

                using (var fs = new FileStream(ExportColumnListFileName, FileMode.Open))
                {
                    var xs = new XmlSerializer(typeof (ExportColumnList));
                    var list = (ExportColumnList)xs.Deserialize(fs);

                    Clear();
                    InitColumnList(struc);
                    // Delegates are not copied, so the IsInStructure and ColumnCalculator
                    // delegates built by InitColumnList are kept rather than replaced by
                    // deserialized defaults.
                    Copy(list, false);
                }
            }
            catch
            {
                InitColumnList(struc);
            }
        }
        /// <summary>
        /// For each current column, looks up the first passed-in column with an equal Header, using
        /// a case-sensitive string comparison. Passed-in columns with no match are ignored, and
        /// current columns with no match keep their settings.
        /// </summary>
        public void Copy(List<ExportColumn> theColumns, bool copyDelegates)
        {
            foreach (var col in this)
            {
                var savedColumn = theColumns.FirstOrDefault(c => c.Header == col.Header);
                if (savedColumn != null)
                {
                    col.Copy(savedColumn, copyDelegates);
                }
            }
            return;
        }
    }
}
