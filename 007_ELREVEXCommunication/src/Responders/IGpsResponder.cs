namespace ELREVEX.Communication.Responders;

/// <summary>
/// The responder that the GPS proxy's reader hands the parsed GPS sentences to.
/// </summary>
public interface IGpsResponder : IDeviceResponder
{
}
