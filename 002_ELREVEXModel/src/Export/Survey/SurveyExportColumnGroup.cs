/*
 * Pairs a group name with its survey export columns, which start as an empty list.
 */
using System.Collections.Generic;

namespace ELREVEX.Model.Export.Survey
	{
	public class SurveyExportColumnGroup
		{
		public string GroupName { get; set; }

		public List<SurveyExportColumn> Columns { get; set; } = new List<SurveyExportColumn>();
		}
	}
