namespace ELREVEX.Communication.Import;

/// <summary>
/// Imports a survey line list file; the import can be cancelled.
/// </summary>
public interface ISurveyLineImporter : IImporter
{
}
