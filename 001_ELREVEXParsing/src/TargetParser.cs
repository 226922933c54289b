/*
 * Reads a delimited list of targets. ParseHeaderLine maps each heading to its column index, and
 * Parse then uses that map to fill a new TargetVO from each data line, so the header has to be
 * parsed first. The map is a static field, so all instances share the header parsed most recently
 * by any of them.
 */
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ELREVEX.Parsing
{
    public class TargetParser
    {
        /// <summary>
        /// Used to split both the header line and the data lines, so it has to stay the same
        /// between them.
        /// </summary>
        public char Delimiter { get; set; } = ',';

        public const int OK = -1;

        protected static Dictionary<string, int> ColumnLookup;
        private static string ColKey_Id = "Id";
        private static string ColKey_Name = "Target";
        private static string ColKey_TargetTime = "Target_Time";
        private static string ColKey_StartTime = "Start";
        private static string ColKey_EndTime = "End";
        private static string ColKey_Notes = "Notes";

        private static string ColKey_Latitude = "Latitude";
        private static string ColKey_Longitude = "Longitude";

        public string[] RequiredColumns = {
            ColKey_Name,
            ColKey_TargetTime,
            ColKey_StartTime,
            ColKey_EndTime,
        };

        public bool ParseHeaderLine(string line)
        {
            string[] allHeadings = line.Split(Delimiter);

            // The map ignores case, so the upper-cased headings still match mixed-case keys such
            // as "Target_Time".
            ColumnLookup = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < allHeadings.Count(); i++)
            {
                // Blank headings are skipped, and a repeated heading keeps its first index; for
                // example "Start,start" maps to 0.
                if (!string.IsNullOrWhiteSpace(allHeadings[i]) && !ColumnLookup.ContainsKey(allHeadings[i].ToUpper()))
                {
                    ColumnLookup.Add(allHeadings[i].ToUpper(), i);
                }
            }

            if (RequiredColumns.Any(c => !ColumnLookup.ContainsKey(c)))
            {
                return false;
            }

            if (ColumnLookup.Count < 4) //id, name,targettime, notes, start, end
            {
                return false;
            }

            return true;
        }

        public TargetVO Target { get; set; }

        public virtual int Parse(string line)
        {
            // A new target is created on every call; after a failure it keeps whatever fields were
            // set before the error.
            Target = new TargetVO();
            var columnIdx = 0;
            try
            {
                string[] items = line.Split(Delimiter);

                // Fields are read in a fixed order: name, end, start, target time, notes, id. The
                // first three end the parse when their column is not in the map.
                if (ColumnLookup.ContainsKey(ColKey_Name))
                {
                    columnIdx = ColumnLookup[ColKey_Name];
                    Target.Name = items[columnIdx];
                }
                else { return columnIdx; }

                if (ColumnLookup.ContainsKey(ColKey_EndTime))
                {
                    columnIdx = ColumnLookup[ColKey_EndTime];
                    Target.End = items[columnIdx].ToUtc();
                }
                else { return columnIdx; }

                if (ColumnLookup.ContainsKey(ColKey_StartTime))
                {
                    columnIdx = ColumnLookup[ColKey_StartTime];
                    Target.Start = items[columnIdx].ToUtc();
                }
                else { return columnIdx; }

                // Target time, notes and id are read only when their headings exist, and are left
                // unset otherwise.
                if (ColumnLookup.ContainsKey(ColKey_TargetTime))
                {
                    columnIdx = ColumnLookup[ColKey_TargetTime];
                    Target.TargetTime = items[columnIdx].ToUtc();
                }


                if (ColumnLookup.ContainsKey(ColKey_Notes))
                {
                    columnIdx = ColumnLookup[ColKey_Notes];
                    Target.Notes = items[columnIdx];
                }


                if (ColumnLookup.ContainsKey(ColKey_Id))
                {
                    columnIdx = ColumnLookup[ColKey_Id];
                    // Parsed with the current culture; an empty or non-numeric id throws and is
                    // reported as this column's index.
                    Target.Id = int.Parse(items[columnIdx]);
                }

                return OK;
            }
            catch
            {
                // Short lines, bad dates and bad ids all end here and return the index of the
                // column that was being read.
                Debug.WriteLine($"Target importer failed to parse line at column{columnIdx}: \n     {line}");
                return columnIdx;
            }
        }
    }
}
