namespace ELREVEX.Communication.Import;

/// <summary>
/// Imports a target list file; the import can be cancelled.
/// </summary>
public interface ITargetImporter : IImporter
{
}
