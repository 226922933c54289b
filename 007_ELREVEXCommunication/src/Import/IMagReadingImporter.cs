namespace ELREVEX.Communication.Import;

/// <summary>
/// Imports mag readings from an untyped argument, with cancellation.
/// </summary>
public interface IMagReadingImporter
{
    void Import(object args);
    void Cancel();
}
