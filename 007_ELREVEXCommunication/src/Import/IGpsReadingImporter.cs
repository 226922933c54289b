namespace ELREVEX.Communication.Import;

/// <summary>
/// Imports GPS readings from the file named in FileName, with cancellation.
/// </summary>
public interface IGpsReadingImporter
{
    string FileName { get; set; }

    void Import();
    void Cancel();
}
