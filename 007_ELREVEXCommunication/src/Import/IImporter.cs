namespace ELREVEX.Communication.Import;

/// <summary>
/// Imports a named file whose type is held in ImportFileType, with cancellation.
/// </summary>
public interface IImporter
{
    void Import(string fileName);
    string ImportFileType { get; set; }
    void Cancel();
}
