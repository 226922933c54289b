namespace ELREVEX.Communication.Import;

/// <summary>
/// Imports a base station file from an untyped argument, with cancellation.
/// </summary>
public interface IBaseStationFileImporter
{
    void Import(object args);
    void Cancel();
}
