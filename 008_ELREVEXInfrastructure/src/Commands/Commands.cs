/*
 * Declares shared Prism CompositeCommand instances that decouple UI triggers from handlers:
 * modules register child commands into these static fields, and any caller that executes one runs
 * every registered child with the same parameter. Nearly all are LoggedCompositeCommand instances
 * built with their own field name as the string argument, while two are plain CompositeCommand.
 * The file also defines argument classes that callers can pass as those untyped parameters,
 * covering object export, survey line joining and splitting, and serial port selection.
 */
using System;
using System.Collections.Generic;
using Prism.Commands;

namespace ELREVEX.Infrastructure.Commands
{
    /// <summary>
    /// Registry of view-level commands. Each field is a distinct instance, so a handler registered
    /// on one never fires for another, even where names are close, such as ShowSurveyDialogCommand
    /// and ShowEditSurveyDialogCommand.
    /// </summary>
    public static class ViewCommands
    {
        //Show Main Window Command
        public static CompositeCommand ShowMainWindowCommand = new LoggedCompositeCommand("ShowMainWindowCommand");
        /// <summary>
        /// The fields are public, static and not readonly, and registrations live on the instance,
        /// so assigning a new object to any field drops every child already registered on the old
        /// one.
        /// </summary>
        public static CompositeCommand ShowMainAndTerminalCommand = new LoggedCompositeCommand("ShowMainAndTerminalCommand");
        
        /// <summary>
        /// Prism's CompositeCommand reports CanExecute as false while it has no registered
        /// children, so a control bound to such a command stays disabled until some module
        /// registers a handler.
        /// </summary>
        public static CompositeCommand ShowHelp = new LoggedCompositeCommand("ShowHelp");
        //Edit Help
        public static CompositeCommand EditHelp = new LoggedCompositeCommand("EditHelp");
        /// <summary>
        /// EditHelpSource is its own instance, so executing EditHelp does not reach handlers
        /// registered here.
        /// </summary>
        public static CompositeCommand EditHelpSource = new LoggedCompositeCommand("EditHelpSource");
        
        public static CompositeCommand ShowMagArrayConfigurator = new LoggedCompositeCommand("ShowMagArrayConfigurator");
        public static CompositeCommand ShowMultiPortConfigurator = new LoggedCompositeCommand("ShowMultiPortConfigurator");
        
        /// <summary>
        /// Once children are registered, CanExecute is true only while every active child can
        /// execute, so a single refusing handler blocks RerenderImages for all callers.
        /// </summary>
        public static CompositeCommand RerenderImages = new LoggedCompositeCommand("RerenderImages");
        
        /// <summary>
        /// Execute hands its parameter unchanged to every child; the parameter is an untyped
        /// object, so handlers and callers must agree on what is passed.
        /// </summary>
        public static CompositeCommand MagPlotZeroSelectedYOffsets = new LoggedCompositeCommand("MagPlotZeroSelectedYOffsets");
        
        /// <summary>
        /// Error and diagnostics view commands; each string argument repeats the field name, giving
        /// each LoggedCompositeCommand a distinct string.
        /// </summary>
        public static CompositeCommand ShowOutOfSequenceErrorDialogCommand = new LoggedCompositeCommand("ShowOutOfSequenceErrorDialogCommand");
        public static CompositeCommand ShowErrorMonitorCommand = new LoggedCompositeCommand("ShowErrorMonitorCommand");
        public static CompositeCommand ShowSendDiagnosticsViewCommand = new LoggedCompositeCommand("ShowSendDiagnosticsViewCommand");

        public static CompositeCommand ShowAttitudeWindowCommand = new LoggedCompositeCommand("ShowAttitudeWindowCommand");
        public static CompositeCommand ShowBaseStationReviewCommand = new LoggedCompositeCommand("ShowBaseStationReviewCommand");

        /// <summary>
        /// Create, show, edit and select survey dialogs are separate instances, as is sensor
        /// selection, so each needs its own handler registration.
        /// </summary>
        public static CompositeCommand ShowCreateNewSurveyDialogCommand = new LoggedCompositeCommand("ShowCreateNewSurveyDialogCommand");
        public static CompositeCommand ShowSurveyDialogCommand = new LoggedCompositeCommand("ShowSurveyDialogCommand");
        public static CompositeCommand ShowEditSurveyDialogCommand = new LoggedCompositeCommand("ShowEditSurveyDialogCommand");
        public static CompositeCommand ShowSelectSurveyDialogCommand = new LoggedCompositeCommand("ShowSelectSurveyDialogCommand");
        public static CompositeCommand ShowSelectSensorDialogCommand = new LoggedCompositeCommand("ShowSelectSensorDialogCommand");

        public static CompositeCommand ShowSetupViewCommand = new LoggedCompositeCommand("ShowSetupViewCommand");
        /// <summary>
        /// The GPS status view command is separate from ShowGPSWindowCommand further down; handlers
        /// on one do not run for the other.
        /// </summary>
        public static CompositeCommand ShowGPSStatusViewCommand = new LoggedCompositeCommand("ShowGPSStatusViewCommand");
        //Status View
        public static CompositeCommand ShowStatusViewCommand = new LoggedCompositeCommand("ShowStatusViewCommand");
        //Vector Mag Status view.
        public static CompositeCommand ShowVectorMagStatusViewCommand = new LoggedCompositeCommand("ShowVectorMagStatusViewCommand");
        public static CompositeCommand ShowMarkerWindowViewCommand = new LoggedCompositeCommand("ShowMarkerWindowViewCommand");
        public static CompositeCommand ShowDiagnosticsViewCommand = new LoggedCompositeCommand("ShowDiagnosticsViewCommand");

        public static CompositeCommand ShowGPSWindowCommand = new LoggedCompositeCommand("ShowGPSWindowCommand");

        /// <summary>
        /// Change dialogs for markers, marker groups, survey lines and targets each get their own
        /// command; the selection commands further down cover the same object kinds.
        /// </summary>
        public static CompositeCommand ShowChangeMarkerDialogCommand = new LoggedCompositeCommand("ShowChangeMarkerDialogCommand");
        
        public static CompositeCommand ShowChangeMarkerGroupDialogCommand = new LoggedCompositeCommand("ShowChangeMarkerGroupDialogCommand");
        
        public static CompositeCommand ShowChangeSurveyLineDialogCommand = new LoggedCompositeCommand("ShowChangeSurveyLineDialogCommand");
        
        public static CompositeCommand ShowChangeTargetDialogCommand = new LoggedCompositeCommand("ShowChangeTargetDialogCommand");
        
        public static CompositeCommand ShowCalibratePressureWindowCommand = new LoggedCompositeCommand("ShowCalibratePressureWindowCommand");
        
        public static CompositeCommand ShowSetTimeWindowCommand = new LoggedCompositeCommand("ShowSetTimeWindowCommand");
        
        /// <summary>
        /// The layback distance and history windows have two separate commands;
        /// LaybackRecalcWithProgress at the end of this class is a third, unrelated instance.
        /// </summary>
        public static CompositeCommand ShowLaybackDistanceWindowCommand = new LoggedCompositeCommand("ShowLaybackDistanceWindowCommand");
        public static CompositeCommand ShowLaybackHistoryWindowCommand = new LoggedCompositeCommand("ShowLaybackHistoryWindowCommand");
        
        public static CompositeCommand ShowManualTuningWindowCommand = new LoggedCompositeCommand("ShowManualTuningWindowCommand");
        
        public static CompositeCommand ShowSyncOptionsWindowCommand = new LoggedCompositeCommand("ShowSyncOptionsWindowCommand");
        
        public static CompositeCommand ShowSyncDetailsWindowCommand = new LoggedCompositeCommand("ShowSyncDetailsWindowCommand");

        public static CompositeCommand ShowDownloadImageDialogCommand = new LoggedCompositeCommand("ShowDownloadImageDialogCommand");
        
        public static CompositeCommand ShowGoToLatLonDialogCommand = new LoggedCompositeCommand("ShowGoToLatLonDialogCommand");

        //Set Marker Visibility
        public static CompositeCommand SetMarkerGroupVisibilityCommand = new LoggedCompositeCommand("SetMarkerGroupVisibilityCommand");

        /// <summary>
        /// Selection commands carry everything through Execute's single parameter, so a marker, a
        /// time, a survey line or a target reaches every registered child as one object.
        /// </summary>
        public static CompositeCommand SelectAroundMarkerCommand = new LoggedCompositeCommand("SelectAroundMarkerCommand");
        public static CompositeCommand SelectAroundTimeCommand = new LoggedCompositeCommand("SelectAroundTimeCommand");
        public static CompositeCommand SelectMarkerCommand = new LoggedCompositeCommand("SelectMarkerCommand");
        public static CompositeCommand SelectMarkerGroupCommand = new LoggedCompositeCommand("SelectMarkerGroupCommand");
        public static CompositeCommand SelectSurveyLineCommand = new LoggedCompositeCommand("SelectSurveyLineCommand");
        public static CompositeCommand SelectTargetCommand = new LoggedCompositeCommand("SelectTargetCommand");
        
        public static CompositeCommand GotoTargetCommand = new LoggedCompositeCommand("GotoTargetCommand");
        
        public static CompositeCommand SetSelectionDurationCommand = new LoggedCompositeCommand("SetSelectionDurationCommand");
        
        public static CompositeCommand SelectGeoImageCommand = new LoggedCompositeCommand("SelectGeoImageCommand");

        /// <summary>
        /// Like every field here, this starts with no children, so executing it before any
        /// registration does nothing.
        /// </summary>
        public static CompositeCommand TogglePlaybackHeadCommand = new LoggedCompositeCommand("TogglePlaybackHeadCommand");

        // Setup wizard commands
        public static CompositeCommand GotoSetupWizardPage = new LoggedCompositeCommand("GotoSetupWizardPage");

        /// <summary>
        /// GotoLatLonCommand is distinct from ShowGoToLatLonDialogCommand above; opening the dialog
        /// does not execute this one unless a handler does so.
        /// </summary>
        public static CompositeCommand GotoLatLonCommand = new LoggedCompositeCommand("GotoLatLonCommand");
        
        public static CompositeCommand ShowAnalysisDialogCommand = new LoggedCompositeCommand("ShowAnalysisDialogCommand");
        
        /// <summary>
        /// CreateSurfacePlot and RegenerateSurfacePlot are separate, so creation handlers do not
        /// run on regeneration unless they are also registered there.
        /// </summary>
        public static CompositeCommand CreateSurfacePlot = new LoggedCompositeCommand("CreateSurfacePlot");
        public static CompositeCommand RegenerateSurfacePlot = new LoggedCompositeCommand("RegenerateSurfacePlot");

        public static CompositeCommand ShowFirmwareFlasherViewCommand = new LoggedCompositeCommand("ShowFirmwareFlasherViewCommand");

        public static CompositeCommand ChangeGeoPlotProjection = new LoggedCompositeCommand("ChangeGeoPlotProjection");
        
        public static CompositeCommand ShowPreferencesDialogCommand = new LoggedCompositeCommand("ShowPreferencesDialogCommand");

        // Guide lines
        public static CompositeCommand SelectGuideLineCommand = new LoggedCompositeCommand("SelectGuideLineCommand");
        public static CompositeCommand ShowGuideLineDialogCommand = new LoggedCompositeCommand("ShowGuideLineDialogCommand");

        // Guide Grids
        public static CompositeCommand ShowGuideGridDialogCommand = new LoggedCompositeCommand("ShowGuideGridDialogCommand");
        public static CompositeCommand SelectGuideGridCommand = new LoggedCompositeCommand("SelectGuideGridCommand");
        public static CompositeCommand ShowGuideGridListWindowCommand = new LoggedCompositeCommand("ShowGuideGridListWindowCommand");
        /// <summary>
        /// Log window and data export commands for IMU, flux gate and vector mag data; each is its
        /// own broadcast point with no shared handler.
        /// </summary>
        public static CompositeCommand ShowExportLogWindowCommand = new LoggedCompositeCommand("ShowExportLogWindowCommand");       
        public static CompositeCommand ExportImuCommand = new LoggedCompositeCommand("ExportImuCommand");
        public static CompositeCommand ExportFluxGateCommand = new LoggedCompositeCommand("ExportFluxGateCommand");
        public static CompositeCommand ExportVectorMagStatusCommand = new LoggedCompositeCommand("ExportVectorMagStatusCommand");
        public static CompositeCommand ExportVectorMagLogCommand = new LoggedCompositeCommand("ExportVectorMagLogCommand");

        public static CompositeCommand SaveImageToFileCommand = new LoggedCompositeCommand("SaveImageToFileCommand");
        public static CompositeCommand SaveImageDataToFileCommand = new LoggedCompositeCommand("SaveImageDataToFileCommand");

        /// <summary>
        /// Import commands; ShowMagGpsImportView and ImportGpsFileCommand below are separate
        /// instances, so showing the view does not import anything by itself.
        /// </summary>
        public static CompositeCommand ShowImportFileCommand = new LoggedCompositeCommand("ShowImportFileCommand");
        public static CompositeCommand ShowImportTargetFileCommand = new LoggedCompositeCommand("ShowImportTargetFileCommand");
        public static CompositeCommand ShowReadingImportView = new LoggedCompositeCommand("ShowReadingImportView");
        public static CompositeCommand ShowGuideLineImportView = new LoggedCompositeCommand("ShowGuideLineImportView");
        /// <summary>
        /// Constructed as a plain CompositeCommand rather than LoggedCompositeCommand, so whatever
        /// the derived class adds does not apply when this one executes.
        /// </summary>
        public static CompositeCommand ShowMagGpsImportView = new CompositeCommand();
        public static CompositeCommand ImportGpsFileCommand = new LoggedCompositeCommand("ImportGpsFileCommand");

        /// <summary>
        /// Guide line import has one command per file kind, and guide grid import and export each
        /// have their own.
        /// </summary>
        public static CompositeCommand SelectGuideLineImportOasisFileCommand = new LoggedCompositeCommand("SelectGuideLineImportOasisFileCommand");
        public static CompositeCommand SelectGuideLineImportCsvFileCommand = new LoggedCompositeCommand("SelectGuideLineImportCsvFileCommand");
        public static CompositeCommand SelectGuideGridImportFileCommand = new LoggedCompositeCommand("SelectGuideGridImportFileCommand");
        public static CompositeCommand SelectGuideGridExportFileCommand = new LoggedCompositeCommand("SelectGuideGridExportFileCommand");

        public static CompositeCommand ShowSettingsWindowCommand = new LoggedCompositeCommand("ShowSettingsWindowCommand");
        public static CompositeCommand ResetSuppressedDialogsCommand = new LoggedCompositeCommand("ResetSuppressedDialogsCommand");

        /// <summary>
        /// These marker export commands are different instances from
        /// ExportCommands.ExportMarkersCommand in the Export namespace.
        /// </summary>
        public static CompositeCommand ShowExportMarkersDialog = new LoggedCompositeCommand("ShowExportMarkersDialog");
        public static CompositeCommand ExportMarkerGroupCommand = new LoggedCompositeCommand("ExportMarkerGroupCommand");
        public static CompositeCommand ExportMarkerGroupsCommand = new LoggedCompositeCommand("ExportMarkerGroupsCommand");

        public static CompositeCommand ShowExportTargetDialog = new LoggedCompositeCommand("ShowExportTargetDialog");

        public static CompositeCommand ShowExportGuideLinesDialog = new LoggedCompositeCommand("ShowExportGuideLinesDialog");
        
        /// <summary>
        /// The backup dialog with and without a cancel option are two commands, so handlers must
        /// register on whichever variant they serve.
        /// </summary>
        public static CompositeCommand ShowBackupDatabaseDialogCommand = new LoggedCompositeCommand("ShowBackupDatabaseDialogCommand");
        public static CompositeCommand ShowBackupDatabaseDialogWithCancelCommand = new LoggedCompositeCommand("ShowBackupDatabaseDialogWithCancelCommand");
        public static CompositeCommand ShowDatabaseRestoreDialogCommand = new LoggedCompositeCommand("ShowDatabaseRestoreDialogCommand");
        public static CompositeCommand ShowDatabaseCreateDialogCommand = new LoggedCompositeCommand("ShowDatabaseCreateDialogCommand");
        
        public static CompositeCommand ShowDatabaseProgressDialogCommand = new LoggedCompositeCommand("ShowDatabaseProgressDialogCommand");

        public static CompositeCommand ShowProgressReportDialogCommand = new LoggedCompositeCommand("ShowProgressReportDialogCommand");
        /// <summary>
        /// ReportProgress is also a plain CompositeCommand, so it skips the logged derived class;
        /// each Execute still reaches every registered child.
        /// </summary>
        public static CompositeCommand ReportProgress = new CompositeCommand();
        
        public static CompositeCommand ShowSetMainSensorsDialogCommand = new LoggedCompositeCommand("ShowSetMainSensorsDialogCommand");
        
        public static CompositeCommand LaybackRecalcWithProgress = new LoggedCompositeCommand("LaybackRecalcWithProgress");
    }

    /// <summary>
    /// Start and stop commands kept apart from ViewCommands; handlers register on these directly.
    /// </summary>
    public static class WebServerCommands
    {
        public static CompositeCommand StartCommand = new LoggedCompositeCommand("StartCommand");
        public static CompositeCommand StopCommand = new LoggedCompositeCommand("StopCommand");
    }

    //Commands to/from the main app
    public class ExportObjectsArgs<T>
    {
        /// <summary>
        /// Objects and FilePath are public fields with no initializer, so both are null until a
        /// caller sets them.
        /// </summary>
        public List<T> Objects;
        public string FilePath;
        /// <summary>
        /// Format defaults to Csv; CsvDetailLevel has no initializer and so starts at its type's
        /// default value.
        /// </summary>
        public Infrastructure.Export.ExportFormat Format { get; set; } = Infrastructure.Export.ExportFormat.Csv;
        public CsvDetailLevel CsvDetailLevel { get; set; }
    }
}

/// <summary>
/// Arguments for survey line editing commands
/// </summary>
namespace ELREVEX.Infrastructure.Commands.Survey
{
    public class JoinSurveyLinesArgs
    {
        /// <summary>
        /// LinesToJoin starts null, and Start and End are DateTime.MinValue unless the caller sets
        /// them.
        /// </summary>
        public List<VO.SurveyLineVO> LinesToJoin { get; set; } //Make this a collection to maintain naming consistency
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }

    public class SplitSurveyLineArgs
    {
        /// <summary>
        /// Line has no default and starts null; the fields below keep their initial values whenever
        /// a caller builds these args without overriding them.
        /// </summary>
        public VO.SurveyLineVO Line { get; set; }
        /// <summary>
        /// LineHeading has no initializer, so it is 0 unless set.
        /// </summary>
        public double LineHeading;
        public string LinePrefix = "L";
        public int FirstLineNumber = 1;
        public int WindowSize = 10;
        public double MinLineLength = 75;
        public double TurnMargin = 10;
        public double HeadingTolerance = 20;
    }
}

namespace ELREVEX.Infrastructure.Commands.Export
{
    /// <summary>
    /// Export commands in their own namespace; handlers register here independently of the export
    /// entries in ViewCommands.
    /// </summary>
    public static class ExportCommands
    {
        public static CompositeCommand ExportGuideLines = new LoggedCompositeCommand("ExportGuideLines");
        public static CompositeCommand ExportTargetsCommand = new LoggedCompositeCommand("ExportTargetsCommand");
        public static CompositeCommand ExportMarkersCommand = new LoggedCompositeCommand("ExportMarkersCommand");
    }
}

namespace ELREVEX.Infrastructure.Commands.Connection
{
    public class SetSerialPortArgs
    {
        /// <summary>
        /// Pairs a port type with a device descriptor; DeviceDescriptor has no default and starts
        /// null.
        /// </summary>
        public SerialPortType SelectedPortType { get; set; }

        public IDeviceDescriptor DeviceDescriptor { get; set; }
    }

}
