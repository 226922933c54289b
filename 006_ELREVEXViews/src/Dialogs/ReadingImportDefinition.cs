/*
 * Holds the fixed settings for a reading-import dialog: captions, file-type label and open-file
 * filter, whether layback is allowed, and the composite commands that start and cancel the import.
 * The private constructor and private setters leave the two static presets as the only instances,
 * each filled by an object initializer.
 */
using ELREVEX.Infrastructure.Commands;
using Prism.Commands;

namespace ELREVEX.Views.Dialogs;

public class ReadingImportDefinition
{
    public string Title { get; private set; }
    public string Header { get; private set; }
    public string SubHeader { get; private set; }
    public string FileType { get; private set; }
    /// <summary>
    /// Standard file-dialog filter syntax: description and pattern pairs separated by bars, with
    /// patterns inside a pair separated by semicolons; the mag preset keeps this default.
    /// </summary>
    public string FileTypeFilter { get; private set; } = "Text Files (*.txt, *.log, *.csv)|*.txt;*.log;*.csv|All Files (*.*)|*.*";
    public bool IsLaybackAllowed { get; private set; }

    public CompositeCommand ImportCommand { get; private set; }
    public CompositeCommand CancelImportCommand { get; private set; }

    private ReadingImportDefinition()
    {
    }

    public static ReadingImportDefinition BaseStationImportDefinition = new ReadingImportDefinition()
    {
        Title = "Base Station Import",
        Header = "Import Base Station Data",
        SubHeader = "Sentinel or IAGA-2002 File Formats",
        FileType = "Base Station",
        IsLaybackAllowed = false,
        ImportCommand = SurveyCommands.ImportBaseStationDataCommand,
        CancelImportCommand = SurveyCommands.CancelImportBaseStationDataCommand,
        FileTypeFilter = "Log Files(*.mag, *.min, *.sec, *.txt, *.log, *.csv)|*.mag;*.min;*.sec;*.txt;*.log;*.csv|Intermag Files Only (*.min, *.sec)|*.min;*.sec|Text Files Only (*.txt, *.log, *.csv)|*.txt;*.log;*.csv|All Files (*.*)|*.*"
    };


    /// <summary>
    /// SubHeader is not set here, so it stays null for mag reading imports.
    /// </summary>
    public static ReadingImportDefinition MagReadingImportDefinition = new ReadingImportDefinition()
    {
        Title = "Mag Reading Import",
        Header = "Import Mag Readings",
        FileType = "Mag Reading",
        IsLaybackAllowed = true,
        ImportCommand = SurveyCommands.ImportMagReading,
        CancelImportCommand = SurveyCommands.CancelImportMagReadingCommand
    };
}
