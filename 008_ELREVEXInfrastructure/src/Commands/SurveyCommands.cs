/*
 * Holds the survey command hub as static fields, one LoggedCompositeCommand per action, each named
 * after its own field through nameof so that its logged name follows a rename. Because the fields
 * are static, every caller in the process sees the same instances: handlers register on a field
 * and senders execute through that same field, which is the only link between them. The fields are
 * created when the class is first used, in declaration order. None is readonly, so reassigning a
 * field replaces the instance for later callers, while handlers registered on the old instance
 * stay with it.
 */
using System.Windows.Input;
using Prism.Commands;

namespace ELREVEX.Infrastructure.Commands
{
    /// <summary>
    /// A Command is a loosely-coupled control for messaging UI elements using MVVM.
    /// An EventArgument is only sent when needed.
    /// CleanArchitecture Commands are LoggedCompositeCommands (subclass of CompositeCommand), which means that you can
    /// Subscribe and Unsubscribe message handlers by thread.
    /// public interface ICompositeCommand: ICommand
    /// https://github.com/PrismLibrary/Prism/blob/master/src/Wpf/Prism.Wpf/ICommand/CompositeCommand.cs
    /// </summary>
    public static class SurveyCommands
    {
        /// <summary>
        /// Undo and redo are separate instances. A handler that serves both must register with
        /// each, and executing one never reaches handlers registered only on the other.
        /// </summary>
        public static CompositeCommand UndoLastCommand = new LoggedCompositeCommand(nameof(UndoLastCommand));
        public static CompositeCommand RedoLastCommand = new LoggedCompositeCommand(nameof(RedoLastCommand));
        public static CompositeCommand DeleteSurveyCommand = new LoggedCompositeCommand(nameof(DeleteSurveyCommand));
        public static CompositeCommand UpdateSurveyCommand = new LoggedCompositeCommand(nameof(UpdateSurveyCommand));
        /// <summary>
        /// Any payload travels as the untyped object parameter of Execute and CanExecute. Nothing
        /// here ties a type to a command, so the sender and its handlers must agree on the type
        /// themselves.
        /// </summary>
        public static CompositeCommand DeleteAllReadingsAfterTimeCommand = new LoggedCompositeCommand(nameof(DeleteAllReadingsAfterTimeCommand));
        /// <summary>
        /// Target, survey line, marker and marker group commands each come as separate delete, add
        /// and update instances rather than one command with a mode. A handler chooses which
        /// operations it hears by the fields it registers on.
        /// </summary>
        public static CompositeCommand DeleteTargetCommand = new LoggedCompositeCommand(nameof(DeleteTargetCommand));
        public static CompositeCommand AddTargetCommand = new LoggedCompositeCommand(nameof(AddTargetCommand));
        public static CompositeCommand UpdateTargetCommand = new LoggedCompositeCommand(nameof(UpdateTargetCommand));
        public static CompositeCommand ImportTargetListCommand = new LoggedCompositeCommand(nameof(ImportTargetListCommand));
        public static CompositeCommand DeleteSurveyLineCommand = new LoggedCompositeCommand(nameof(DeleteSurveyLineCommand));
        public static CompositeCommand AddSurveyLineCommand = new LoggedCompositeCommand(nameof(AddSurveyLineCommand));
        public static CompositeCommand UpdateSurveyLineCommand = new LoggedCompositeCommand(nameof(UpdateSurveyLineCommand));
        public static CompositeCommand SplitSurveyLineCommand = new LoggedCompositeCommand(nameof(SplitSurveyLineCommand));
        public static CompositeCommand JoinSurveyLinesCommand = new LoggedCompositeCommand(nameof(JoinSurveyLinesCommand));
        public static CompositeCommand ImportSurveyLineListCommand = new LoggedCompositeCommand(nameof(ImportSurveyLineListCommand));
        public static CompositeCommand ExportSurveyLineListCommand = new LoggedCompositeCommand(nameof(ExportSurveyLineListCommand));
        public static CompositeCommand DeleteMarkerCommand = new LoggedCompositeCommand(nameof(DeleteMarkerCommand));
        public static CompositeCommand AddMarkerCommand = new LoggedCompositeCommand(nameof(AddMarkerCommand));
        public static CompositeCommand UpdateMarkerCommand = new LoggedCompositeCommand(nameof(UpdateMarkerCommand));
        /// <summary>
        /// UpdateAddMarkerCommand is its own instance, distinct from both UpdateMarkerCommand and
        /// AddMarkerCommand, so executing it does not reach handlers registered only on those two.
        /// </summary>
        public static CompositeCommand UpdateAddMarkerCommand = new LoggedCompositeCommand(nameof(UpdateAddMarkerCommand));
        public static CompositeCommand DeleteMarkerGroupCommand = new LoggedCompositeCommand(nameof(DeleteMarkerGroupCommand));
        public static CompositeCommand AddMarkerGroupCommand = new LoggedCompositeCommand(nameof(AddMarkerGroupCommand));
        public static CompositeCommand UpdateMarkerGroupCommand = new LoggedCompositeCommand(nameof(UpdateMarkerGroupCommand));
        public static CompositeCommand ImportMarkerListCommand = new LoggedCompositeCommand(nameof(ImportMarkerListCommand));
        /// <summary>
        /// Import commands are paired with their Cancel fields only by name. The cancel instance is
        /// independent, so whatever handles an import must also register on the matching cancel
        /// command to receive it.
        /// </summary>
        public static CompositeCommand ImportBaseStationDataCommand = new LoggedCompositeCommand(nameof(ImportBaseStationDataCommand));
        public static CompositeCommand CancelImportBaseStationDataCommand = new LoggedCompositeCommand(nameof(CancelImportBaseStationDataCommand));
        /// <summary>
        /// These two fields lack the Command suffix used elsewhere. Since nameof takes the field
        /// name as written, their logged names lack it too, and renaming either field changes its
        /// logged name.
        /// </summary>
        public static CompositeCommand ImportMagReading = new LoggedCompositeCommand(nameof(ImportMagReading));
        public static CompositeCommand ImportMagReadingCsvHelper = new LoggedCompositeCommand(nameof(ImportMagReadingCsvHelper));
        public static CompositeCommand CancelImportMagReadingCommand = new LoggedCompositeCommand(nameof(CancelImportMagReadingCommand));
        public static CompositeCommand ImportGpsReadingCommand = new LoggedCompositeCommand(nameof(ImportGpsReadingCommand));
        public static CompositeCommand CancelImportGpsReadingCommand = new LoggedCompositeCommand(nameof(CancelImportGpsReadingCommand));
        /// <summary>
        /// Guide line import is spread over four independent instances:
        /// OasisGuideLineImportCommand, CSVGuideLineImportCommand, GuideLineImportCommand and the
        /// cancel. A handler on GuideLineImportCommand does not receive executions sent through the
        /// other two import fields.
        /// </summary>
        public static CompositeCommand OasisGuideLineImportCommand = new LoggedCompositeCommand(nameof(OasisGuideLineImportCommand));
        public static CompositeCommand CSVGuideLineImportCommand = new LoggedCompositeCommand(nameof(CSVGuideLineImportCommand));
        public static CompositeCommand CancelGuideLineImportCommand = new LoggedCompositeCommand(nameof(CancelGuideLineImportCommand));
        public static CompositeCommand GuideLineImportCommand = new LoggedCompositeCommand(nameof(GuideLineImportCommand));
        public static CompositeCommand GuideGridImportCommand = new LoggedCompositeCommand(nameof(GuideGridImportCommand));
        public static CompositeCommand CancelGuideGridImportCommand = new LoggedCompositeCommand(nameof(CancelGuideGridImportCommand));
        public static CompositeCommand AddGuideGridCommand = new LoggedCompositeCommand(nameof(AddGuideGridCommand));
        public static CompositeCommand AddGuideLineCommand = new LoggedCompositeCommand(nameof(AddGuideLineCommand));
        public static CompositeCommand ChangeGuideLineCommand = new LoggedCompositeCommand(nameof(ChangeGuideLineCommand));
        public static CompositeCommand DeleteGuideLineCommand = new LoggedCompositeCommand(nameof(DeleteGuideLineCommand));
        /// <summary>
        /// Deleting one, several or all guide lines uses three separate instances, so a handler
        /// that deletes guide lines must register on each variant it supports.
        /// </summary>
        public static CompositeCommand DeleteAllGuideLinesCommand = new LoggedCompositeCommand(nameof(DeleteAllGuideLinesCommand));
        public static CompositeCommand DeleteMultipleGuideLinesCommand = new LoggedCompositeCommand(nameof(DeleteMultipleGuideLinesCommand));
        public static CompositeCommand DeleteGuideGridCommand = new LoggedCompositeCommand(nameof(DeleteGuideGridCommand));
        /// <summary>
        /// The three log export commands are kept apart, so each can have its own handlers and its
        /// own CanExecute result.
        /// </summary>
        public static CompositeCommand ExportLogCommand = new LoggedCompositeCommand(nameof(ExportLogCommand));
        public static CompositeCommand ExportVectorMagLogCommand = new LoggedCompositeCommand(nameof(ExportVectorMagLogCommand));
        public static CompositeCommand ExportVectorMagStatusLogCommand = new LoggedCompositeCommand(nameof(ExportVectorMagStatusLogCommand));
        public static CompositeCommand UpdateLaybackChangeCommand = new LoggedCompositeCommand(nameof(UpdateLaybackChangeCommand));
        public static CompositeCommand AddLaybackChangeCommand = new LoggedCompositeCommand(nameof(AddLaybackChangeCommand));
        public static CompositeCommand DeleteLaybackChangeCommand = new LoggedCompositeCommand(nameof(DeleteLaybackChangeCommand));
        public static CompositeCommand DownloadBackgroundImageCommand = new LoggedCompositeCommand(nameof(DownloadBackgroundImageCommand));
        public static CompositeCommand DeleteGeoImagesCommand = new LoggedCompositeCommand(nameof(DeleteGeoImagesCommand));
        public static CompositeCommand ImportImageCommand = new LoggedCompositeCommand(nameof(ImportImageCommand));
        /// <summary>
        /// The four surface plot export commands are separate instances, each with its own set of
        /// registered handlers.
        /// </summary>
        public static CompositeCommand ExportSurfacePlotInput = new LoggedCompositeCommand(nameof(ExportSurfacePlotInput));
        public static CompositeCommand ExportSurfacePlotDataOutput = new LoggedCompositeCommand(nameof(ExportSurfacePlotDataOutput));
        public static CompositeCommand ExportSurfacePlotImage = new LoggedCompositeCommand(nameof(ExportSurfacePlotImage));
        public static CompositeCommand ExportAllSurfacePlotDataOutput = new LoggedCompositeCommand(nameof(ExportAllSurfacePlotDataOutput));
        /// <summary>
        /// No initializer reads another field, so the order of the fields has no effect on
        /// behaviour, and new commands can be added anywhere in the list.
        /// </summary>
        public static CompositeCommand UseSurveyCommand = new LoggedCompositeCommand(nameof(UseSurveyCommand));
        public static CompositeCommand GetSurveyListCommand = new LoggedCompositeCommand(nameof(GetSurveyListCommand));
        public static CompositeCommand RecalcLaybackCommand = new LoggedCompositeCommand(nameof(RecalcLaybackCommand));
        /// <summary>
        /// The reversible layback update is a separate instance from UpdateLaybackChangeCommand
        /// above, so the two kinds of update reach different handlers.
        /// </summary>
        public static CompositeCommand ReversibleUpdateLaybackChangeCommand = new LoggedCompositeCommand(nameof(ReversibleUpdateLaybackChangeCommand));
        /// <summary>
        /// New commands follow the same pattern: a public static field constructed with nameof of
        /// itself, so that its log name matches the field.
        /// </summary>
        public static CompositeCommand ReversibleUpdateGuideGridCommand = new LoggedCompositeCommand(nameof(ReversibleUpdateGuideGridCommand));
    }
}
