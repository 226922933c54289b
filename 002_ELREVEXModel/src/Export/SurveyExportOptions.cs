using System.IO;
using System.Xml;
using System.Xml.Serialization;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Commands;
using ELREVEX.Infrastructure.Events.Errors;
using ELREVEX.Infrastructure.Export;
using ELREVEX.Infrastructure.Logging;
using ELREVEX.Infrastructure.VO;
using Microsoft.VisualBasic.Logging;
using ELREVEX.Model.Export.Survey;
using System.Text.Json;

namespace ELREVEX.Model.Export;

/// <summary>
/// A set of values and instructions required to export
/// data from BOB to a file
///
/// Editing of the class can cause deserialization errors
/// during load as this is forward and backward compatible through xml serialization
///
/// Increment the Version when Adding and Removing Properties
/// </summary>
[Serializable]
public class SurveyExportOptions : BackgroundCommandArgs, IHeadingBiasOptions
{
    /// <summary>
    /// Increment the OptionsFileVersion when editing the number or names of properties in the class
    /// Version set at assignment point in constructor
    /// </summary>
    public static string Version { get; set; } = "1.02";
    /// <summary>
    /// Name of the default options file, kept in the export options folder.
    /// </summary>
    public const string ExportOptionsFileName = "ExportSurveyOptions.xml";               // Used for Default Export
    public static string SeeTrackExportOptionsFileName = @"ExportPresets\SeeTrackExportOptions"; // Used for SeeTrack "quick export"

    public string OptionsFileVersion { get; set; }
    public ReadingFilter ReadingFilter { get; set; }

    /// <summary>
    /// Load saved export options, either from Preset or Default
    /// </summary>
    public static SurveyExportOptions Load(MagStructure struc, ISeriesController seriesController)
    {
        // Load from the saved preset settings (saved by user from the dropdown menu)
        var optionsPath = Path.Combine(AppPath.GetExportOptionsFolder(), ExportOptionsFileName);

        // A missing file gives the defaults, with their column list built, from the same Load.
        // Any file whose version differs from the current Version is dropped in favour of new
        // defaults.
        var options = Load(struc, seriesController, optionsPath, Version);
        return options.OptionsFileVersion == Version ? options : new();
    }

    /// <summary>
    /// Set export options parameters from XML
    /// </summary>
    public static SurveyExportOptions Load(MagStructure struc, ISeriesController seriesController, string filePath, string optionsVersion)
    {
        // Starts from defaults so that every failure path below still returns a usable object.
        var newExportOptions = new SurveyExportOptions(true);
        try
        {
            // Try to Load
            if (File.Exists(filePath))
            {
                using var fileStream = new FileStream(filePath, FileMode.Open);

                var serializer = new XmlSerializer(typeof(SurveyExportOptions));
                var loadedOptions = (SurveyExportOptions)serializer.Deserialize(fileStream);

                // Check if Preset is null - this occurs when the constructor has added or removed fields, making the Xml incompatible
                if (loadedOptions == null)
                {
                    User.Tell("Could not load last export settings. Check your export options.", false);
                }
                else if (loadedOptions.OptionsFileVersion == optionsVersion)
                {
                    // The loaded file is used only when its version matches exactly; any other
                    // version keeps the defaults.
                    newExportOptions = loadedOptions;
                }
                // Handle case wherethe options file has been saved with a different Version/Constructor
                else
                {
                    User.Tell($"Last export settings were from a different version. Got v{loadedOptions.OptionsFileVersion} expected v{optionsVersion}" +
                                     "\nCheck export options and save as a new preset.", false);
                }
            }

            // Initialise the Columns from the saved preset
            newExportOptions.ColumnList = new SurveyExportColumnList().InitColumnList(struc, seriesController);

            // ColumnList is XmlIgnore, so it is rebuilt from the structure on every load,
            // including on defaults.
            return newExportOptions;
        }
        catch (Exception e)
        {
            User.Tell("Could not load preset. It may be an old version.", false);
            Logger.WriteLine("An error occurred loading export options.\n " + e.Message, LogCategory.Error);

            // On an exception the defaults are returned without ColumnList being rebuilt.
            return newExportOptions;
        }
    }

    /// <summary>
    /// Parameterless constructor for XmlSerializer; it leaves OptionsFileVersion null, so an XML
    /// file lacking the version element fails the version check.
    /// </summary>
    protected SurveyExportOptions()
    { }

    public SurveyExportOptions(bool isNewestVersion = true)
    {
        OptionsFileVersion = Version;
        // The isNewestVersion argument is not read; the constructor always stamps the current
        // Version.
        Datum = "WGS-84"; // Default to world to match legacy code behaviour.
    }

    /// <summary>
    /// Survey lines are not saved in the options XML; only their names are kept in
    /// SelectedSurveyLineNames.
    /// </summary>
    [XmlIgnore]    // SurveyVo are serialized in the CsvIO Class as its own properties
    public List<SurveyLineVO> SurveyLines { get; set; } = new();

    // Persisted names of the lines to help when restoring survey/analysis from previous session 
    public List<string> SelectedSurveyLineNames { get; set; } = new();

    public string Delimiter { get; set; } = ",";

    /// <summary>
    /// Prefix name of the file to export to
    /// may contain additional information for each part i.e. latitude longitude
    /// </summary>
    public string Filename { get; set; } = "Export";

    /// <summary>
    /// The name of the survey being exported
    /// </summary>
    [XmlIgnore]
    public string SurveyName { get; set; }

    /// <summary>
    /// Export Easting and Northing
    /// </summary>
    public bool ShowUTM { get; set; }

    /// <summary>
    /// Export latitude and longitude
    /// </summary>
    public bool ShowLatLong { get; set; }

    /// <summary>
    /// Autolaunch file after export
    /// </summary>
    public bool AutoLaunchFile { get; set; } = true;

    /// <summary>
    /// Export gps quality information with other data
    /// </summary>
    public bool ShowPositionDelta { get; set; }

    /// <summary>
    /// The selected region to export
    /// </summary>
    public GeoBounds SelectedRegion { get; set; }

    /// <summary>
    /// The datum used for the export
    /// </summary>
    public string Datum { get; set; }

    /// <summary>
    /// Include any data flagged as erroneous that falls between line start and end time
    /// </summary>
    public bool ShowErrors { get; set; }

    /// <summary>
    /// If Correction file has been provided/imported
    /// set via Survey Export Options View Model
    /// </summary>
    public bool IsBaseStationCorrectionWanted { get; set; }
    /// <summary>
    /// Set when correction data has been applied; correction is used only when this and the Wanted
    /// flag are both true.
    /// </summary>
    public bool IsBaseStationCorrectionApplied { get; set; }

    /// <summary>
    /// Is the Base Station Correction Data available and also wanted by the user
    /// </summary>
    public bool ApplyBaseStationCorrection
    {
        get { return IsBaseStationCorrectionApplied && IsBaseStationCorrectionWanted; }
    }

    /// <summary>
    /// Is mag line levelling wanted by the user
    /// </summary>
    public bool IsMagLineLevellingWanted { get; set; }

    /// <summary>
    /// Is line heading bias wanted by the user
    /// </summary>
    public bool IsHeadingBiasWanted { get; set; }

    /// <summary>
    /// The option for variable heading tolerance
    /// </summary>
    public double HeadingTolerance { get; set; } = 30;

    /// <summary>
    /// The mag line heading bias determined by magline
    /// </summary>
    public double LineBearing { get; set; }

    /// <summary>
    /// The line heading bias determined by magline
    /// </summary>
    public double LineHeadingBias { get; set; }

    /// <summary>
    /// The tie line heading bias determined by magline
    /// </summary>
    public double TieHeadingBias { get; set; }

    /// <summary>
    /// The columns selected in the ui - only headers are presisted
    /// We use these to restore the ColumnList to the last saved Selected State
    /// </summary>
    public List<string> SelectedColumnsHeaders { get; set; } = new();

    /// <summary>
    /// Columns available for export to csv are captured in the Sensor Group VO
    /// Set automatically when user views SurveyExportOptions view
    /// </summary>
    [XmlIgnore]
    public SurveyExportColumnList ColumnList { get; set; } = new SurveyExportColumnList();

    /// <summary>
    /// Targets are not persisted with the options.
    /// </summary>
    [XmlIgnore]
    public List<TargetVO> Targets { get; set; } = new();

    public bool ShowHeader { get; set; } = true;

    /// <summary>
    /// Export location columns, either latitude and longitude or Easting and Northing
    /// </summary>
    public bool ShowLocation => ShowLatLong || ShowUTM;

    /// <summary>
    /// The selected slots to export
    /// </summary>
    public int[] GradientSlotIds { get; set; }

    /// <summary>
    /// Loads export options from the provided filePath.
    /// </summary>
    /// 
    public static SurveyExportOptions Load(MagStructure struc, ISeriesController seriesController, string path)
    {
        // The four-argument Load never returns null, so the fallback here never runs.
        return Load(struc, seriesController, path, Version) ?? new SurveyExportOptions();
    }

    public void Save()
    {
        var filePath = Path.Combine(AppPath.GetExportOptionsFolder(), ExportOptionsFileName);
        Save(filePath);
    }

    public void Save(string filePath)
    {
        try
        {
            // Store the enabled Column Names to be used on loading
            SelectedColumnsHeaders = ColumnList?.Select(col => col.Header).ToList();

            // Storet the Selected Survey Line Names 
            SelectedSurveyLineNames = SurveyLines?.Select(sl => sl.LineName).ToList();


            // We're only interested in the most recent Export Options, therefore we overwrite
            if (File.Exists(filePath))
                File.Delete(filePath);
  
            // The old file is deleted first; with OpenOrCreate alone a shorter new XML would leave
            // trailing bytes from the old one.
            using var fileStream = new FileStream(
                filePath, FileMode.OpenOrCreate);

            var serializer = new XmlSerializer(typeof(SurveyExportOptions));
            serializer.Serialize(fileStream, this);
            fileStream.Flush();
        }
        catch (Exception e)
        {
            var txt = "Could not save export options to " + filePath;
            User.Tell(txt, MessageTypes.Error, false);
            Logger.WriteLine(txt + "\n" + e.Message + "\nSource:" + e.Source, LogCategory.Error);
        }
    }

}
