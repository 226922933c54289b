namespace ELREVEX.Communication.Import;

/// <summary>
/// Imports a marker list file; the import can be cancelled.
/// </summary>
public interface IMarkerImporter : IImporter
{
}
