namespace ELREVEX.Communication.Import;

#pragma warning disable
using System.Collections.Generic;

/// <summary>
/// Imports CSV rows as T objects. It tracks the current line for Reporter and reports any items
/// left unsaved.
/// </summary>
public interface ICsvImporter<T>
{
    IImportReporter Reporter { get; set; }
    string ReportHeading { get; set; }
    string ObjectName { get; set; }
    int CurrentLineNumber { get; set; }
    void Import(string filePath);
    void ReportUnsaved(List<T> unsaved);
}
