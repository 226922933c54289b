namespace ELREVEX.Communication.Import;

/// <summary>
/// Imports guide lines from a named file, with cancellation.
/// </summary>
public interface IGuideLineImporter
{
    void Cancel();
    void Import(string fileName);
}
