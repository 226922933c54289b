/*
 * Collects import messages in memory and writes them to a log file in the application's log
 * folder. Line errors and warnings get a "Line N:" prefix, and only errors raise ErrorCount.
 * StartReport resets the messages, count and path for a new import. CreateReport writes the header
 * followed by the messages, and ShowReport writes the file and then opens it. The summary methods
 * format a FileImportResult as counts of imported, read, excluded and skipped lines.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.Import;

namespace ELREVEX.Communication.Import
{
	public class ImportReporter : IImportReporter
	{
		#region IImportReporter implementation

        public ImportReporter()
        {
            FileName = "ImportLog.txt";
            ErrorCount = 0;
            // The path is rebuilt in StartReport as well, so a changed FileName takes effect at
            // the start of each import.
            FilePath = AppPath.GetLogFolder() + @"\" + FileName;
        }

	    public void StartReport(string header)
	    {
	        ReportHeader = header;
            Messages.Clear();
            ErrorCount = 0;
	        FilePath = AppPath.GetLogFolder() + @"\" + FileName;
	    }

        protected List<string> Messages = new List<string>();
        
		public string FileName { get; set; }
		public string FilePath { get; set; }
		public string ReportHeader { get; set; }

		public void Write(string msg)
		{
			Messages.Add(msg);
		}

		public void ReportColumnError(int column, string line, int currentLineNumber)
		{
			// Columns arrive zero-based and are reported one-based, for example column 0 reads
			// "column 1".
			ReportLineError($" See column {column + 1} in {line}", currentLineNumber);
		}

		public void ReportLineError(string errormsg, int currentLineNumber)
		{
			var linenum = ("Line " + currentLineNumber + ": ").PadRight(11);
			// A negative line number drops the prefix, for messages that belong to no particular
			// line.
			if (currentLineNumber < 0)
			{
				linenum = "";
			}
			var outputLine = linenum + errormsg;
			Write(outputLine);
			ErrorCount++;
		}

		/// <summary>
		/// Same formatting as ReportLineError, but ErrorCount is left unchanged.
		/// </summary>
		public void ReportLineWarning(string errormsg, int currentLineNumber)
		{
			var linenum = ("Line " + currentLineNumber + ": ").PadRight(11);
			if (currentLineNumber < 0)
			{
				linenum = "";
			}
			var outputLine = linenum + errormsg;
			Write(outputLine);
		}

		public int ErrorCount { get; set; }

		public void CreateReport()
		{
			// The file is overwritten each time and written as ASCII, so characters outside ASCII
			// are not kept as written.
			using (var sw = new System.IO.StreamWriter(FilePath, false, Encoding.ASCII))
			{
				sw.WriteLine(ReportHeader);
				foreach (var s in Messages)
				{
					sw.WriteLine(s);
				}
				sw.Close();
			}
		}

		public void ShowReport()
		{
			CreateReport();
			// The log is opened through the shell, so whichever program is associated with the
			// file type shows it.
			System.Diagnostics.Process.Start(new ProcessStartInfo(FilePath) { ErrorDialog = true, UseShellExecute = true });
		}

		public virtual string CreateSummary(FileImportResult result)
		{

            string lines = "line";
			// For example, 3 imported out of 5 read produces "Imported 3 lines." and "Read 5
			// lines." The excluded and skipped lines appear only when their counts are above zero.
			var outputLine = $"\r\nImported {result.ImportedLineCount} {lines.Pluralize(result.ImportedLineCount)}" +
				$".\r\n\r\nRead     {result.LineCount} {lines.Pluralize(result.LineCount)}.\r\n";
			if (result.ExcludedLineCount > 0)
			{
				outputLine += $"Excluded {result.ExcludedLineCount} {lines.Pluralize(result.ExcludedLineCount)}.\n";
			}
			if (result.ErrorCount > 0)
            {
                outputLine += $"Skipped   {result.ErrorCount} {lines.Pluralize(result.ErrorCount)}.\n";
            }
            
			return outputLine;
		}

		public virtual void WriteSummary(FileImportResult result)
		{
			Write(CreateSummary(result));
		}

		public virtual void TellUserSummary(FileImportResult result)
		{
			        
			var readingCount = CreateSummary(result);
			// The question defaults to No, and the dialog is shown as a service notification; the
			// log opens only on Yes.
			if (MessageBoxResult.Yes == MessageBox.Show("Open import log?", "Import Completed", MessageBoxButton.YesNo,
				MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.ServiceNotification))
			{
				ShowReport();
			}
		}

		#endregion
	}
}
