namespace ELREVEX.Communication.Import;

/// <summary>
/// Builds an import report from a header, free messages, and line and column errors and warnings
/// keyed by line number. A FileImportResult summary is written out or told to the user.
/// ReportLineError defaults the line number to -1.
/// </summary>
public interface IImportReporter
{
    string FileName { get; set; }
    string FilePath { get; set; }
    int ErrorCount { get; }
    string ReportHeader { get; set; }

    void ShowReport();
    void Write(string msg);

    void StartReport(string header);
    void ReportLineError(string errormsg, int currentLineNumber = -1);
    void ReportColumnError(int column, string line, int currentLineNumber);
    void ReportLineWarning(string errormsg, int currentLineNumber);
    void TellUserSummary(FileImportResult result);
    void WriteSummary(FileImportResult result);
    void CreateReport();
}
