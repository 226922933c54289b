using System.Diagnostics;

using ELREVEX.Infrastructure.Mag;
using ELREVEX.Model.Export.Base;
using ELREVEX.Model.Analysis;

namespace ELREVEX.Model.Export.Survey
	{
	[DebuggerDisplay("Header = {Header}")]
	public class SurveyExportColumn : ExportColumnBase
		{
		public Sensor Sensor { get; set; }

		/// <summary>
		/// Historically - error flags were assumed to occur on channels A and B.  The IsErrorsFlag is
		/// true for those channels, and allows the writer to know this when it prepares to nominally report both channels A
		/// and B, and then when flagged, report only channels C and D.  NOTE that Slot on the export column can also be used.
		/// </summary>
		public Sensor Sensor2 { get; set; }

		/// <summary>
		/// When set to  true, decorates the plot with the option to turn off/on
		/// the correction.  If the column is not Adjustable, then the field reported
		/// is on the radio buttons.  If Adjustable, then the radio button is decorated
		/// with the desired adjustments (%, Raw etc) and the grid displays the column header
		/// quantity as selected.
		/// </summary>
		public bool AllowCorrection { get; set; }

		/// <summary>
		/// Derived columns are built from already corrected fields, so they should go through
		/// AdjustDerived rather than Adjust.
		/// </summary>
		public bool IsDerived { get; set; }

		/// <summary>
		/// When set to true, indicates that the reading is a Sensor readingError flag.  This
		/// has special handling in the export routines due to the vagaries of the PRE (Y2K)
		/// format of the export.  If this flag is set, that indicates the SlotId does NOT refer to the
		/// arrays -- it represents instead the SlotId for the Node that generated the Y2K error.
		/// </summary>
		public bool IsErrorFlag { get; set; }

		public AnalysisSeries Series { get; set; }

		public string GroupName { get; set; }

		public SurveyExportColumn()
			{
			}

		public SurveyExportColumn(SurveyExportColumn column)
			{
			Copy(column);
			}

		/// <summary>
		/// Sensor2, IsDerived, Series and GroupName are not copied. Pass copyDelegate false to keep
		/// this column's own GetValue.
		/// </summary>
		public SurveyExportColumn Copy(SurveyExportColumn column, bool copyDelegate = true)
			{
			ColumnId            = column.ColumnId;
			Header              = column.Header;
			Width               = column.Width;
			Format              = column.Format;
			Sensor              = column.Sensor;
			AllowCorrection     = column.AllowCorrection;
			IsErrorFlag = column.IsErrorFlag;
			if (copyDelegate)
				{
				GetValue = column.GetValue;
				}
			return this;
			}
		}
	}
